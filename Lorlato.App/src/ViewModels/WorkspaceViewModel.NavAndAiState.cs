using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private bool _isNavStripExpanded;
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Hovering changes the strip's layout, so every property derived from it is re-announced here;
    /// a new group visibility flag needs its own NotifyPropertyChangedFor line, or bindings to it
    /// will go stale.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowNavLabels))]
    [NotifyPropertyChangedFor(nameof(NavStripWidth))]
    [NotifyPropertyChangedFor(nameof(ShowWorkGroup))]
    [NotifyPropertyChangedFor(nameof(ShowAiGroup))]
    [NotifyPropertyChangedFor(nameof(ShowBuildGroup))]
    [NotifyPropertyChangedFor(nameof(ShowExtendGroup))]
    [NotifyPropertyChangedFor(nameof(ShowRepoGroup))]
    private bool _isNavStripHovered;
#endif

    [ObservableProperty] private string _navSectionStatusText = string.Empty;

    /// <summary>
    /// ActiveAcceleratorSuffix depends on both the provider and the model name, so both fields
    /// notify it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActiveAcceleratorSuffix))]
    private string _activeProviderName = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActiveAcceleratorSuffix))]
    private string _activeModelName = string.Empty;

    [ObservableProperty] private string _activePlanGoal = string.Empty;
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private bool _hasActivePlan;
#endif

    [ObservableProperty] private string _todoSummaryText = string.Empty;
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private bool _isScanningTodos;
#endif
    [ObservableProperty] private string _diagnosticSummaryText = string.Empty;
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private bool _diagnosticsHadFailures;
#endif
    [ObservableProperty] private string _quickSearchText = string.Empty;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private bool _isCompactingContextNow;
#endif
    [ObservableProperty] private string _lastCompactionSummary = string.Empty;

    /// <summary>
    /// Replacing this collection raises a property change, but adding or removing items raises only
    /// CollectionChanged on the existing instance.
    /// </summary>
    [ObservableProperty] private ObservableCollection<QueuedMessage> _queuedMessages = [];

    [ObservableProperty] private ObservableCollection<ActivityRecord> _modelActivity = [];

    [ObservableProperty] private ObservableCollection<ActivityRecord> _autoContinueActivity = [];

    [ObservableProperty] private string _usageSearch = string.Empty;
    /// <summary>
    /// The usage list starts sorted by tokens.
    /// </summary>
    [ObservableProperty] private string _usageSortMode = "Tokens";
    [ObservableProperty] private string _newCreditProvider = string.Empty;
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// A new credit amount starts at zero until the user enters one.
    /// </summary>
    [ObservableProperty] private decimal _newCreditAmount;
#endif
    [ObservableProperty] private string _newCreditNote = string.Empty;

    [ObservableProperty] private AutoContinueConfiguration _autoContinueConfig = new();

    [ObservableProperty] private ObservableCollection<FallbackTierItem> _fallbackTiers = [];
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private FallbackTierItem? _selectedFallbackTier;
#endif
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private FallbackProviderPreset _selectedFallbackPreset = FallbackProviderPreset.None;
#endif

    [ObservableProperty] private ObservableCollection<CustomPipelineDefinition> _customPipelines = [];

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Selecting a pipeline, including clearing it to null, re-announces ActivePipelineDisplayName.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActivePipelineDisplayName))]
    private CustomPipelineDefinition? _selectedCustomPipeline;
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private bool _isCustomPipelineEditorOpen;
#endif
}
