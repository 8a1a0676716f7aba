using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
    [ObservableProperty]
    private string _newCustomPipelineName = string.Empty;

    [ObservableProperty]
    private string _newCustomPipelineDesc = string.Empty;

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private bool _isInstallMcpPanelOpen;
#endif

    [ObservableProperty]
    private string _newMcpName = string.Empty;

    [ObservableProperty]
    private string _newMcpTransport = "Stdio";

    [ObservableProperty]
    private string _newMcpCommand = string.Empty;

    [ObservableProperty]
    private string _newMcpDescription = string.Empty;

    [ObservableProperty]
    private ObservableCollection<McpMarketEntry> _mcpMarketCatalog = new();

    [ObservableProperty]
    private string _mcpMarketSearch = string.Empty;

    partial void OnMcpMarketSearchChanged(string value) => ApplyMcpMarketFilter();

    [ObservableProperty]
    private string _newMcpGitHubUrl = string.Empty;

    // Pending model picker state (which agent slot the modal is editing)
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPendingModelPick))]
    private AgentModelAssignment? _pendingModelAssignment;
#endif

    [ObservableProperty]
    private string _modelPickerSearch = string.Empty;

    partial void OnModelPickerSearchChanged(string value) => ApplyModelPickerFilter();

    [ObservableProperty]
    private string _newFallbackPresetName = string.Empty;

    // Server-owned git: provider accounts
    [ObservableProperty]
    private string _selectedGitProvider = "github.com";

    [ObservableProperty]
    private string _newGitProviderHost = string.Empty;

    [ObservableProperty]
    private string _newGitUsername = string.Empty;

    [ObservableProperty]
    private string _newGitToken = string.Empty;

    // Workflows state
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    private WorkflowDefinition? _selectedWorkflow;
#endif

    /// <summary>
    /// Keeps the IsSelected flag on at most one workflow, turning it off on the old one before
    /// setting it on the new one. Either value may be null, for example when the selection is
    /// cleared.
    /// </summary>
    partial void OnSelectedWorkflowChanged(WorkflowDefinition? oldValue, WorkflowDefinition? newValue)
    {
        if (oldValue != null)
        {
            oldValue.IsSelected = false;
        }

        if (newValue != null)
        {
            newValue.IsSelected = true;
        }
    }

    [ObservableProperty]
    private string _newWorkflowName = string.Empty;

    // --- Active Autonomous Workflow Tracking ---
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasActiveWorkflow))]
    [NotifyPropertyChangedFor(nameof(ActiveWorkflowText))]
    private WorkflowDefinition? _activeWorkflow;
#endif

    // --- Context Budgeting and Target Filter Configurations ---
    [ObservableProperty]
    private ContextBudgetConfiguration _contextBudgetConfig = new();

    /// <summary>
    /// These properties are computed from Workspace, so each must be raised here or its binding
    /// keeps the old value.
    /// </summary>
    partial void OnWorkspaceChanged(Workspace? value)
    {
        OnPropertyChanged(nameof(HasWorkingDirectory));
        OnPropertyChanged(nameof(NeedsWorkingDirectory));
        OnPropertyChanged(nameof(SessionTargetSummary));
        OnPropertyChanged(nameof(SessionStatusLine));
        OnPropertyChanged(nameof(WorkingFolderLabel));
        OnPropertyChanged(nameof(SessionTargetLabel));
        OnPropertyChanged(nameof(IsSessionReady));
        OnPropertyChanged(nameof(SessionReadinessHint));
        OnPropertyChanged(nameof(SessionReadyDotColor));
    }

    /// <summary>
    /// Keeps IsSelected true on exactly the selected editor tab. A null tab clears the old flag,
    /// sets no new one and leaves IsChatTabActive unchanged.
    /// </summary>
    partial void OnSelectedTabChanged(EditorTab? oldValue, EditorTab? newValue)
    {
        if (oldValue != null)
        {
            oldValue.IsSelected = false;
        }

        if (newValue != null)
        {
            newValue.IsSelected = true;

            // When the Editor tab is selected, hide the chat overlay layer so the
            // source editor reads clearly on screen.
            IsChatTabActive = false;
        }

        OnPropertyChanged(nameof(IsEditorPaneVisible));
        OnPropertyChanged(nameof(IsChatPaneVisible));
        // These refreshes are started without being awaited, so a later tab change can begin
        // before the earlier refresh has finished.
        _ = RefreshDocumentSymbolsAsync();
        _ = RefreshFoldingRangesAsync();
    }

    partial void OnSelectedRouterProfileChanged(AiRouterProfile value)
    {
        // Re-derive the model name shown in the identity tile whenever the user picks
        // a different operational profile.
        _ = InitializeActiveModelAsync();
        OnPropertyChanged(nameof(ActiveRouterPreset));
        PersistRouterSetting();
    }

    partial void OnSelectedThinkingModeChanged(ThinkingMode value)
    {
        _ = PersistReasoningDialAsync();
    }

    partial void OnSelectedReasoningEffortChanged(ReasoningEffort value)
    {
        _ = PersistReasoningDialAsync();
    }

    /// <summary>
    /// Listeners are wired only on the new root. The included-files list is rebuilt at once, so it
    /// matches the new tree even before any item changes.
    /// </summary>
    partial void OnProjectRootChanged(ProjectFileItem? value)
    {
        value?.WireContextListeners((_, _) => RefreshIncludedContextFiles());
        RefreshIncludedContextFiles();
    }

    partial void OnMarketplaceSearchQueryChanged(string value) => ApplyMarketplaceFilter();

    partial void OnSelectedMarketplaceCategoryFilterChanged(MarketplaceCategory? value) => ApplyMarketplaceFilter();

    partial void OnCommandPaletteQueryChanged(string value) => FilterCommandPalette();

    /// <summary>
    /// The auto-refresh timer runs only while the Containers view is shown. Setting it to null on
    /// leave lets the next visit start a new timer.
    /// </summary>
    partial void OnActiveMainViewChanged(MainViewMode value)
    {
        if (value == MainViewMode.Containers)
        {
            // The workspace's dev container definition is read as Detect reads it; a file that
            // does not parse is reported as Detect reports it.
            try { DevContainer ??= _devContainers.FindDefinition(Workspace?.RootPath ?? Directory.GetCurrentDirectory()); }
            catch (Exception ex) { StatusMessage = $"Container detection failed: {ex.Message}"; }
            StartContainerAutoRefresh();
        }
        else
        {
            _containerRefreshTimer?.Stop();
            _containerRefreshTimer = null;
        }
    }

    partial void OnZoomLevelChanged(double value) => Lorlato.App.Themes.FontSizeScaler.Apply(value);

    /// <summary>
    /// The editor is recoloured as well, so the code view follows the new theme.
    /// </summary>
    partial void OnCurrentThemeNameChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedThemeChoice));
        OnPropertyChanged(nameof(ThemeDescription));
        OnPropertyChanged(nameof(IsLightThemeSelected));
        RequestEditorRecolour();
    }

    /// <summary>Re-applies the editor pair when the explicit code-editor theme
    /// override changes, and persists the preference for the next launch.</summary>
    partial void OnEditorThemeChoiceChanged(string value)
    {
        RequestEditorRecolour();
        PersistAppearance();
    }

    /// <summary>Applies the newly chosen UI font to the running app and persists it.</summary>
    partial void OnUiFontNameChanged(string value)
    {
        Lorlato.App.Themes.AppFontManager.Apply(value, CodeFontName);
        _ = PersistNavStripStateAsync();
    }

    /// <summary>Applies the newly chosen code font to the running app and persists it.</summary>
    partial void OnCodeFontNameChanged(string value)
    {
        Lorlato.App.Themes.AppFontManager.Apply(UiFontName, value);
        _ = PersistNavStripStateAsync();
    }

    /// <summary>
    /// Assistant (chat only) and Developer (editor first) both keep the main view on the chat and
    /// editor view and differ only in which pane is active. Design leaves ActiveMainView as it is
    /// but still raises the visibility notifications below.
    /// </summary>
    partial void OnCurrentModeChanged(AppMode value)
    {
        switch (value)
        {
            case AppMode.Assistant:
                ActiveMainView = MainViewMode.EditorAndChat;
                SelectChatTab();
                break;
            case AppMode.Developer:
                ActiveMainView = MainViewMode.EditorAndChat;
                IsChatTabActive = false;
                // Falls back to the first open tab. With no tabs open it opens the right sidebar
                // so the IDE layout is not empty.
                SelectedTab ??= OpenTabs.FirstOrDefault();
                if (SelectedTab == null)
                {
                    IsRightSidebarVisible = true;
                }
                break;
        }
        OnPropertyChanged(nameof(IsEditorPaneVisible));
        OnPropertyChanged(nameof(IsChatPaneVisible));
        OnPropertyChanged(nameof(IsEditorAndChatViewActive));
        RaiseNavVisibilityChanged();
        RefreshNavToggleRows();

        // Persist UI mode to DB within workspace
        if (Workspace != null)
        {
            _ = _workspaceService.SaveWorkspaceUiModeAsync(Workspace.Id, value.ToString());
        }
    }

    partial void OnEditingProfileChanged(UserProfile value)
    {
        OnPropertyChanged(nameof(ProfileInitials));
        OnPropertyChanged(nameof(CopyrightPreview));
        OnPropertyChanged(nameof(HasProfilePhoto));
    }

    partial void OnDesignTargetFrameworkChanged(string value)
    {
        RefreshWidgetPalette();
        RefreshDesignPreview();
    }

    partial void OnWidgetSearchQueryChanged(string value) => RefreshWidgetPalette();

    /// <summary>
    /// Run arguments are saved under the workspace root on every change. With no root path the
    /// change stays in memory only. A null value is saved as an empty string.
    /// </summary>
    partial void OnRunArgumentsChanged(string value)
    {
        if (string.IsNullOrWhiteSpace(Workspace?.RootPath)) return;
        new RunConfiguration { Arguments = value ?? string.Empty }.Save(Workspace.RootPath);
    }

    /// <summary>
    /// Restarts the timer only if one was already running, so the new interval takes effect right
    /// away. With no running timer, only the setting is saved.
    /// </summary>
    partial void OnContainerRefreshSecondsChanged(int value)
    {
        if (_containerRefreshTimer != null)
        {
            _containerRefreshTimer.Stop();
            _containerRefreshTimer = null;
            // The timer is recreated only while the Containers view is active. This matches the
            // start/stop rule in OnActiveMainViewChanged.
            if (IsContainersViewActive) StartContainerAutoRefresh();
        }
        _ = PersistContainerRefreshSettingAsync();
    }

    /// <summary>
    /// The label, width and group visibility all depend on the expanded state, so each must be
    /// raised here.
    /// </summary>
    partial void OnIsNavStripExpandedChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowNavLabels));
        OnPropertyChanged(nameof(NavStripWidth));
        OnPropertyChanged(nameof(ShowWorkGroup));
        OnPropertyChanged(nameof(ShowAiGroup));
        OnPropertyChanged(nameof(ShowBuildGroup));
        OnPropertyChanged(nameof(ShowExtendGroup));
        OnPropertyChanged(nameof(ShowRepoGroup));
    }

    partial void OnUsageSearchChanged(string value) => RebuildUsageSummaries();

    partial void OnUsageSortModeChanged(string value) => RebuildUsageSummaries();
}
