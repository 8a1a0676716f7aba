using System.Text.Json;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TextMateSharp.Grammars;
using Iciclecreek.Avalonia.Terminal;
using System.Collections.ObjectModel;
using Lorlato.McpServer;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
    // --- Code Runner ---

    [ObservableProperty]
    private ObservableCollection<string> _runOutput;

    [ObservableProperty]
    private string _runStatusText;

    [ObservableProperty]
    private string _runArguments;

    [ObservableProperty]
    private ObservableCollection<TestCaseResult> _testResults;

    [ObservableProperty]
    private TestRunSummary _testSummary;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Replacing the detected framework also raises change notifications for
    /// DetectedTestFrameworkText and CanRunTests, so bindings to those dependent properties re-read
    /// them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DetectedTestFrameworkText))]
    [NotifyPropertyChangedFor(nameof(CanRunTests))]
    private TestFrameworkDefinition _detectedTestFramework;
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private bool _isRunningTests;
#endif

    [ObservableProperty]
    private string _testStatusText;

    [ObservableProperty] private ObservableCollection<ContainerRuntime> _containerRuntimes;
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Assigning a new definition also notifies HasDevContainer and DevContainerStatusText, so
    /// views bound to either refresh.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDevContainer))]
    [NotifyPropertyChangedFor(nameof(DevContainerStatusText))]
    private DevContainerDefinition _devContainer;
#endif
    [ObservableProperty] private string _devContainerStatusText;
    [ObservableProperty] private string _devContainerLogText;
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private bool _isContainerBusy;
#endif
    [ObservableProperty] private string _containerExecCommand;
    [ObservableProperty] private string _containerExecOutput;
    /// <summary>
    /// The dependent notifications for HasLiveContainers and LiveContainerSummaryText fire only
    /// when the collection instance is replaced. Adding or removing items in place does not raise
    /// them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasLiveContainers))]
    [NotifyPropertyChangedFor(nameof(LiveContainerSummaryText))]
    private ObservableCollection<LiveContainer> _liveContainers;
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private bool _isLoadingContainers;
#endif
    [ObservableProperty] private string _newContainerImage;
    [ObservableProperty] private string _newContainerName;
    [ObservableProperty] private string _newContainerPorts;
    [ObservableProperty] private string _newContainerCommand;
    [ObservableProperty] private string _containerActionStatus;
    [ObservableProperty] private bool _autoRefreshContainers;
    /// <summary>
    /// The auto-refresh interval is in seconds, as the name states.
    /// </summary>
    [ObservableProperty] private int _containerRefreshSeconds;
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Changing the selection notifies HasContainerDetail and ContainerDetailTitle. Setting it to
    /// null is allowed, for when no container is selected.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasContainerDetail))]
    [NotifyPropertyChangedFor(nameof(ContainerDetailTitle))]
    private LiveContainer? _selectedContainer;
#endif
    /// <summary>
    /// The mode string feeds both ContainerDetailTitle and IsContainerShellMode, so switching modes
    /// updates both.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ContainerDetailTitle))]
    [NotifyPropertyChangedFor(nameof(IsContainerShellMode))]
    private string _containerDetailMode;
    [ObservableProperty] private string _containerDetailText;
    [ObservableProperty] private string _containerShellCommand;
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty] private bool _isContainerDetailBusy;
#endif
    [ObservableProperty] private ObservableCollection<WidgetPackage> _widgetPackages;
}
