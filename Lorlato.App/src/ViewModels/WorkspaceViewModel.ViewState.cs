using System.Collections.ObjectModel;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The central application state. Extends ViewModelBase and holds the shared state
/// of the workspace, including the active main view, search state and appearance settings.
/// </summary>
public partial class WorkspaceViewModel : ViewModelBase
{
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditorAndChatViewActive))]
    [NotifyPropertyChangedFor(nameof(IsHistoryViewActive))]
    [NotifyPropertyChangedFor(nameof(IsMcpViewActive))]
    [NotifyPropertyChangedFor(nameof(IsDagPipelineViewActive))]
    [NotifyPropertyChangedFor(nameof(IsContextViewActive))]
    [NotifyPropertyChangedFor(nameof(IsAutoRouterViewActive))]
    [NotifyPropertyChangedFor(nameof(IsFallbackViewActive))]
    [NotifyPropertyChangedFor(nameof(IsMarketplaceViewActive))]
    [NotifyPropertyChangedFor(nameof(IsUsageViewActive))]
    [NotifyPropertyChangedFor(nameof(IsSourceControlViewActive))]
    [NotifyPropertyChangedFor(nameof(IsGlobalSearchViewActive))]
    [NotifyPropertyChangedFor(nameof(IsSystemLogsViewActive))]
    [NotifyPropertyChangedFor(nameof(IsAutoContinueViewActive))]
    [NotifyPropertyChangedFor(nameof(IsDesignViewActive))]
    [NotifyPropertyChangedFor(nameof(IsToolsViewActive))]
    [NotifyPropertyChangedFor(nameof(IsWorkflowsViewActive))]
    [NotifyPropertyChangedFor(nameof(IsDebugViewActive))]
    [NotifyPropertyChangedFor(nameof(IsTestsViewActive))]
    [NotifyPropertyChangedFor(nameof(IsBuildViewActive))]
    [NotifyPropertyChangedFor(nameof(IsContainersViewActive))]
    [NotifyPropertyChangedFor(nameof(IsTerminalViewActive))]
    [NotifyPropertyChangedFor(nameof(IsDatabasesViewActive))]
    [NotifyPropertyChangedFor(nameof(IsProfileViewActive))]
    private MainViewMode _activeMainView = MainViewMode.EditorAndChat;
#endif

    [ObservableProperty] 
    [NotifyPropertyChangedFor(nameof(ZoomText))]
    [NotifyPropertyChangedFor(nameof(EditorFontSize))]
    [NotifyPropertyChangedFor(nameof(ChatFontSize))]
    [NotifyPropertyChangedFor(nameof(ChatCodeFontSize))]
    [NotifyPropertyChangedFor(nameof(CanZoomIn))]
    [NotifyPropertyChangedFor(nameof(CanZoomOut))]
    private double _zoomLevel;

    [ObservableProperty] 
    [NotifyPropertyChangedFor(nameof(EditorFontSize))]
    private double _baseEditorFontSize;

    [ObservableProperty] 
    [NotifyPropertyChangedFor(nameof(ChatFontSize))]
    private double _baseChatFontSize;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsEditorPaneVisible))]
    [NotifyPropertyChangedFor(nameof(IsChatPaneVisible))]
    private bool _isChatTabActive = true;

    [ObservableProperty]
    private string _chatTabTitle = "Chat";

    [ObservableProperty]
    private string _systemLogsText = string.Empty;
    
    [ObservableProperty]
    private ObservableCollection<AgentTask> _agentTasks = [];

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private bool _isRunningDag;
#endif
    
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActivePipelineDisplayName))]
    private DagPipelineMode _selectedPipelineMode = DagPipelineMode.QualityFocused;
#endif

    [ObservableProperty]
    private string _searchQuery = string.Empty;

    [ObservableProperty]
    private ObservableCollection<CodeChunkMatch> _searchResults = [];

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private bool _isSearching;
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private bool _isIndexingWorkspace;
#endif

    [ObservableProperty]
    private string _indexingProgressText = string.Empty;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private double _searchMinScore = 0.25;
#endif

    [ObservableProperty]
    private int _topKMatches = 10;

    [ObservableProperty]
    private string _currentThemeName = "System";

    /// <summary>
    /// Currently selected code editor theme.
    /// </summary>
    [ObservableProperty]
    private string _editorThemeChoice = "WarmLight";

    /// <summary>
    /// Currently configured application user interface font.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedUiFontIndex))]
    private string _uiFontName = "Segoe UI";

    /// <summary>
    /// Currently configured code editor font.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedCodeFontIndex))]
    private string _codeFontName = "Cascadia Code";
}
