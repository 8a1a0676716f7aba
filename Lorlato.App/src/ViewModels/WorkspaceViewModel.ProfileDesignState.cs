using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Lorlato.Core;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Services;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ModeButtonText))]
    [NotifyPropertyChangedFor(nameof(IsAssistantMode))]
    [NotifyPropertyChangedFor(nameof(IsDeveloperMode))]
    [NotifyPropertyChangedFor(nameof(IsDesignMode))]
    [NotifyPropertyChangedFor(nameof(IsEditorPaneVisible))]
    [NotifyPropertyChangedFor(nameof(IsChatPaneVisible))]
    private AppMode _currentMode = AppMode.Developer;
#endif

    [ObservableProperty]
    private bool _isRightSidebarVisible;

    [ObservableProperty]
    private UserProfile _editingProfile;

    [ObservableProperty]
    private string _profileStatusText;

    [ObservableProperty]
    private ObservableCollection<ExternalMarketplaceItem> _externalMarketplaceItems;

    [ObservableProperty]
    private string _externalMarketplaceQuery;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private bool _isSearchingExternalMarketplace;
#endif

    [ObservableProperty]
    private string _externalMarketplaceStatus;

    [ObservableProperty]
    private bool _externalMarketplaceSupportedOnly;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DesignWidgetCountText))]
    private DesignDocument _currentDesign;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedDesignNode))]
    [NotifyPropertyChangedFor(nameof(SelectedDesignNodeTitle))]
    private DesignNode _selectedDesignNode;
#endif

    [ObservableProperty]
    private string _designPreviewCode;

    [ObservableProperty]
    private string _designTargetFramework;

    [ObservableProperty]
    private string _widgetSearchQuery;

    [ObservableProperty]
    private ObservableCollection<WidgetDefinition> _filteredWidgets;

    [ObservableProperty]
    private ObservableCollection<WidgetCategoryGroup> _widgetGroups;

    [ObservableProperty]
    private string _designStatusText;

    [ObservableProperty]
    private ObservableCollection<DesignPropertyRow> _designPropertyRows;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedDesignColourRow))]
    [NotifyPropertyChangedFor(nameof(SelectedDesignColourSwatchHex))]
    private DesignPropertyRow _selectedDesignColourRow;
#endif

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPreviewViewActive))]
    private bool _isCanvasViewActive;

    [ObservableProperty]
    private double _designGridCellSize;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private bool _isDesignGridVisible;
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private WorkspaceRestoreReport _restoreReport;
#endif

    [ObservableProperty]
    private ObservableCollection<DesignLayerRow> _designLayers;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ProblemCountText))]
    [NotifyPropertyChangedFor(nameof(HasProblems))]
    private ObservableCollection<LspDiagnostic> _problems;

    [ObservableProperty]
    private ObservableCollection<LspServerStatus> _lspServerStatuses;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCompletions))]
    private ObservableCollection<LspCompletionItem> _completionItems;
}
