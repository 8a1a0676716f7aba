using System.Collections.ObjectModel;
using System.Text.Json;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Client.Sessions;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Debugging;
using Lorlato.Infrastructure.Design;
using Lorlato.Infrastructure.Lsp;
using Lorlato.Infrastructure.Marketplace;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The workspace shell: the services the container hands in, opening a workspace, and the
/// computed state the state files name in their change notifications.
/// </summary>
public partial class WorkspaceViewModel
{
    /// <summary>
    /// The renderers are registered as their concrete types, so each arrives under its own
    /// parameter and goes into the field of its own format.
    /// </summary>
    public WorkspaceViewModel(
        IWorkspaceService workspaceService,
        IAiRouter aiRouter,
        ICompactorPipeline compactorPipeline,
        ITransactionalGitService gitService,
        IPromptOptimizerService promptOptimizer,
        ITokenizerService tokenizer,
        ISubAgentOrchestrator subAgentOrchestrator,
        ISemanticSearchService semanticSearchService,
        IDiffApplierService diffApplier,
        IAutoContinueCoordinator autoContinueCoordinator,
        ICommandPaletteService commandPaletteService,
        IActivityLogService activityLog,
        IExternalMarketplaceService externalMarketplace,
        ExternalExtensionInstaller externalInstaller,
        IWidgetCatalog widgetCatalog,
        IDesignLibraryService designLibrary,
        AvaloniaXamlRenderer xamlRenderer,
        HtmlRenderer htmlRenderer,
        ReactRenderer reactRenderer,
        TerminalGuiRenderer terminalRenderer,
        ILorlatoProjectStore projectStore,
        IContainerInspector containerInspector,
        AvaloniaXamlParser xamlParser,
        HtmlParser htmlParser,
        ReactParser reactParser,
        TerminalGuiParser terminalGuiParser,
        LspManager lspManager,
        IMcpServerBridge mcpBridge,
        DebugManager debugManager,
        ITestRunner testRunner,
        DebugAdapterRegistry debugAdapterRegistry,
        LspServerRegistry lspServerRegistry,
        IDevContainerService devContainers,
        IWidgetSdkService widgetSdk,
        IDesignTreeEditor designTreeEditor,
        ICompletionFilter completionFilter,
        ITextEditApplier textEditApplier,
        IDatabaseService databaseService,
        Lorlato.Infrastructure.Databases.DatabaseDiscoveryService databaseDiscovery,
        Services.TerminalBridge terminalBridge,
        IPluginHost pluginHost)
    {
        _workspaceService = workspaceService;
        _aiRouter = aiRouter;
        _compactorPipeline = compactorPipeline;
        _gitService = gitService;
        _promptOptimizer = promptOptimizer;
        _tokenizer = tokenizer;
        _subAgentOrchestrator = subAgentOrchestrator;
        _semanticSearchService = semanticSearchService;
        _diffApplier = diffApplier;
        _autoContinueCoordinator = autoContinueCoordinator;
        _commandPaletteService = commandPaletteService;
        _activityLog = activityLog;
        _externalMarketplace = externalMarketplace;
        _externalInstaller = externalInstaller;
        _widgetCatalog = widgetCatalog;
        _designLibrary = designLibrary;
        _xamlRenderer = xamlRenderer;
        _htmlRenderer = htmlRenderer;
        _reactRenderer = reactRenderer;
        _terminalRenderer = terminalRenderer;
        _projectStore = projectStore;
        _containerInspector = containerInspector;
        _xamlParser = xamlParser;
        _htmlParser = htmlParser;
        _reactParser = reactParser;
        _terminalGuiParser = terminalGuiParser;
        _lspManager = lspManager;
        _mcpBridge = mcpBridge;
        _debugManager = debugManager;
        _testRunner = testRunner;
        _debugAdapterRegistry = debugAdapterRegistry;
        _lspServerRegistry = lspServerRegistry;
        _devContainers = devContainers;
        _widgetSdk = widgetSdk;
        _designTreeEditor = designTreeEditor;
        _completionFilter = completionFilter;
        _textEditApplier = textEditApplier;
        _databaseService = databaseService;
        _databaseDiscovery = databaseDiscovery;
        _terminalBridge = terminalBridge;
        _pluginHost = pluginHost;

        // The state files declare these without initialisers.
        ZoomLevel = FontScale.DefaultZoom;
        BaseEditorFontSize = 14;
        BaseChatFontSize = 13;
        ServerStatusText = NewServerUrl = NewServerToken = NewServerName = string.Empty;
        TerminalOutput = TerminalInput = CurrentBranch = GitCommitMessage = string.Empty;
        McpSearchQuery = McpTestToolName = McpTestArguments = McpTestResult = string.Empty;
        TokenBudget = new TokenBreakdown();
        StagedChanges = [];
        UnstagedChanges = [];
        ConversationHistory = [];
        McpServers = [];
        EditingProfile = new UserProfile();
        ProfileStatusText = ExternalMarketplaceQuery = ExternalMarketplaceStatus = string.Empty;
        ExternalMarketplaceItems = [];
        CurrentDesign = new DesignDocument();
        DesignPreviewCode = WidgetSearchQuery = DesignStatusText = string.Empty;
        FilteredWidgets = [];
        WidgetGroups = [];
        DesignPropertyRows = [];
        DesignLayers = [];
        DesignTargetFramework = DesignerAdapters.DefaultFramework;
        DesignGridCellSize = 8;
        Problems = [];
        LspServerStatuses = [];
        CompletionItems = [];
        RunOutput = [];
        RunStatusText = RunArguments = TestStatusText = string.Empty;
        TestResults = [];
        TestSummary = new TestRunSummary();
        ContainerRuntimes = [];
        DevContainerStatusText = DevContainerLogText = ContainerExecCommand = ContainerExecOutput = string.Empty;
        LiveContainers = [];
        NewContainerImage = NewContainerName = NewContainerPorts = NewContainerCommand = string.Empty;
        ContainerActionStatus = ContainerDetailText = ContainerShellCommand = string.Empty;
        ContainerDetailMode = "Logs";
        ContainerRefreshSeconds = 5;
        WidgetPackages = [];
        WidgetValidation = new WidgetValidationResult();
        WidgetSdkStatusText = RenameNewName = RenameStatusText = CodeActionsStatusText = string.Empty;
        FormatStatusText = SymbolsStatusText = WorkspaceSymbolQuery = WorkspaceSymbolsStatusText = string.Empty;
        FoldingStatusText = SelectionRangeStatusText = SemanticTokensStatusText = string.Empty;
        InlayHintsStatusText = CallHierarchyStatusText = PathRepairStatus = string.Empty;
        CodeActions = [];

        foreach (var section in Enum.GetValues<NavSection>())
        {
            NavToggleRows.Add(new NavSectionToggleViewModel(section, this));
        }

        RegisterPaletteCommands();
        FilterCommandPalette();
        _autoContinueConfigService = _fallbackConfigService = new ConfigStore(this);
        HookSubAgentOrchestrator();
        // The debug adapter's output, the program's and its own, goes to the Debug view's console.
        var onUi = OnCallingThread();
        _debugManager.OutputReceived += text => onUi(() => DebugConsoleText += text);
    }

    private readonly Services.TerminalBridge _terminalBridge;

    /// <summary>The open workspace; null until one is opened.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    private Workspace? _workspace;

    /// <summary>The files of the open workspace, as tabs in the editor.</summary>
    public ObservableCollection<EditorTab> OpenTabs { get; } = [];

    public string Title => Workspace is null ? "Lorlato" : $"{Workspace.Name} — Lorlato";

    /// <summary>
    /// Opens the folder as the current workspace: records it as the most recent one, scans its
    /// file tree, reopens the tabs saved with it and restores its UI mode.
    /// </summary>
    public async Task InitializeWorkspaceAsync(string folderPath)
    {
        var workspace = await _workspaceService.OpenWorkspaceAsync(folderPath);
        Workspace = workspace;
        ProjectRoot = await _workspaceService.ScanProjectTreeAsync(workspace.RootPath);
        // The folder's own build, program and dev container are found for it (the dev container at
        // once when the Containers view is in front); no other folder's problems, references, output,
        // selection or conversation stay, and the folder starts a new conversation.
        LoadRunProfiles();
        DevContainer = null;
        OnActiveMainViewChanged(ActiveMainView);
        Problems = [];
        (References, ReferencesStatusText) = ([], string.Empty);
        BuildOutput.Clear();
        RunOutput.Clear();
        SetProjectSelection([]);
        ChatMessages.Clear();
        (_currentConversation, SelectedConversationSession, ActiveCheckpointStashId, ChatTabTitle) = (null, null, null, "Chat");
        SetActivity(AgentActivity.Idle);

        OpenTabs.Clear();
        // The store keeps the tabs without their text: each is read again from its file, and a
        // file deleted since is left out.
        foreach (var tab in await _workspaceService.GetOpenTabsAsync(workspace.Id))
        {
            if (!File.Exists(tab.FilePath)) continue;
            tab.Content = await File.ReadAllTextAsync(tab.FilePath);
            tab.IsDirty = false;
            OpenTabs.Add(tab);
        }

        SelectedTab = OpenTabs.FirstOrDefault(t => t.IsSelected) ?? OpenTabs.FirstOrDefault();

        var mode = await _workspaceService.LoadWorkspaceUiModeAsync(workspace.Id);
        if (Enum.TryParse<AppMode>(mode, ignoreCase: true, out var savedMode))
        {
            CurrentMode = savedMode;
        }

        await LoadShellSettingsAsync();
        await LoadPairedServersAsync();
        await RefreshConversationHistoryAsync();
        await FetchLiveBalanceCoreAsync();
        await LoadModelAssignmentsAsync();
        await LoadExtensionsAsync();
        await RestoreDesignAsync();
        await LoadGitProviderAccountsAsync();
        await LoadRoutingSettingsAsync();
        await LoadAgentSettingsAsync();
        UpdateTokenGauge();
    }

    // ---- Modes and views ----------------------------------------------------------------

    public string ModeButtonText => CurrentMode switch
    {
        AppMode.Developer => "Developer",
        AppMode.Design => "Design",
        _ => "Assistant",
    };

    public bool IsAssistantMode => CurrentMode == AppMode.Assistant;
    public bool IsDeveloperMode => CurrentMode == AppMode.Developer;
    public bool IsDesignMode => CurrentMode == AppMode.Design;

    /// <summary>The editor shows while a file tab is in front, that is a tab is selected and the chat tab is not.</summary>
    public bool IsEditorPaneVisible => SelectedTab is not null && !IsChatTabActive;

    /// <summary>The chat shows while its tab is in front or no file is open.</summary>
    public bool IsChatPaneVisible => IsChatTabActive || SelectedTab is null;

    public bool IsEditorAndChatViewActive => ActiveMainView == MainViewMode.EditorAndChat;
    public bool IsHistoryViewActive => ActiveMainView == MainViewMode.History;
    public bool IsMcpViewActive => ActiveMainView == MainViewMode.Mcp;
    public bool IsDagPipelineViewActive => ActiveMainView == MainViewMode.SubAgentPipeline;
    public bool IsContextViewActive => ActiveMainView == MainViewMode.Context;
    public bool IsAutoRouterViewActive => ActiveMainView == MainViewMode.AutoRouter;
    public bool IsFallbackViewActive => ActiveMainView == MainViewMode.Fallback;
    public bool IsMarketplaceViewActive => ActiveMainView == MainViewMode.Marketplace;
    public bool IsUsageViewActive => ActiveMainView == MainViewMode.Usage;
    public bool IsSourceControlViewActive => ActiveMainView == MainViewMode.SourceControl;
    public bool IsGlobalSearchViewActive => ActiveMainView == MainViewMode.GlobalSearch;
    public bool IsSystemLogsViewActive => ActiveMainView == MainViewMode.SystemLogs;
    public bool IsAutoContinueViewActive => ActiveMainView == MainViewMode.AutoContinue;
    public bool IsDesignViewActive => ActiveMainView == MainViewMode.Design;
    public bool IsToolsViewActive => ActiveMainView == MainViewMode.Tools;
    public bool IsWorkflowsViewActive => ActiveMainView == MainViewMode.Workflows;
    public bool IsDebugViewActive => ActiveMainView == MainViewMode.Debug;
    public bool IsTestsViewActive => ActiveMainView == MainViewMode.Tests;
    public bool IsBuildViewActive => ActiveMainView == MainViewMode.Build;
    public bool IsContainersViewActive => ActiveMainView == MainViewMode.Containers;
    public bool IsTerminalViewActive => ActiveMainView == MainViewMode.Terminal;
    public bool IsDatabasesViewActive => ActiveMainView == MainViewMode.Databases;
    public bool IsProfileViewActive => ActiveMainView == MainViewMode.Profile;

    /// <summary>The design surface shows the live preview when the canvas is not in front.</summary>
    public bool IsPreviewViewActive => !IsCanvasViewActive;

    // ---- Nav strip ------------------------------------------------------------------------
    // The strip opens while hovered; the labels and groups follow the hover flag only.

    // Pinning the strip open (IsNavStripExpanded) keeps it open without the pointer; .ChangeHooks's hook
    // raises the same properties for that flag.

    public bool ShowNavLabels => IsNavStripHovered || IsNavStripExpanded;
    public double NavStripWidth => ShowNavLabels ? 200 : 48;
    public bool ShowWorkGroup => ShowNavLabels;
    public bool ShowAiGroup => ShowNavLabels;
    public bool ShowBuildGroup => ShowNavLabels;
    public bool ShowExtendGroup => ShowNavLabels;
    public bool ShowRepoGroup => ShowNavLabels;

    // ---- Zoom and fonts ---------------------------------------------------------------------

    public string ZoomText => FontScale.Describe(ZoomLevel);
    public double EditorFontSize => Math.Round(BaseEditorFontSize * FontScale.ClampZoom(ZoomLevel) / 100.0, 1);
    public double ChatFontSize => Math.Round(BaseChatFontSize * FontScale.ClampZoom(ZoomLevel) / 100.0, 1);
    public double ChatCodeFontSize => FontScale.Scaled(12, ZoomLevel);
    public bool CanZoomIn => !FontScale.IsAtMaximum(ZoomLevel);
    public bool CanZoomOut => !FontScale.IsAtMinimum(ZoomLevel);

    public int SelectedUiFontIndex
    {
        get => IndexOf(Themes.AppFontManager.UiFontNames, UiFontName);
        set
        {
            if (value >= 0 && value < Themes.AppFontManager.UiFontNames.Count) UiFontName = Themes.AppFontManager.UiFontNames[value];
        }
    }

    public int SelectedCodeFontIndex
    {
        get => IndexOf(Themes.AppFontManager.CodeFontNames, CodeFontName);
        set
        {
            if (value >= 0 && value < Themes.AppFontManager.CodeFontNames.Count) CodeFontName = Themes.AppFontManager.CodeFontNames[value];
        }
    }

    private static int IndexOf(IReadOnlyList<string> names, string name)
    {
        for (var i = 0; i < names.Count; i++)
        {
            if (string.Equals(names[i], name, StringComparison.OrdinalIgnoreCase)) return i;
        }

        return -1;
    }

    // ---- Session target ---------------------------------------------------------------------

    private SessionTarget CurrentSessionTarget =>
        SessionTarget.From(Workspace?.RootPath, UseServerPlacement, ActiveServer, ShareSessionRemotely);

    /// <summary>Where the next session runs, from the placement choice and the paired server.</summary>
    public string PlacementLabel => (UseServerPlacement && ActiveServer is not null
        ? SessionPlacementChoice.On(ActiveServer)
        : SessionPlacementChoice.Local()).Label;

    /// <summary>Reads the placement flag alone: only that flag notifies it.</summary>
    public string PlacementBadge => UseServerPlacement ? "SERVER" : "LOCAL";

    public bool IsServerPlacement => UseServerPlacement && ActiveServer is not null;
    public string SessionTargetSummary => $"{CurrentSessionTarget.TargetLabel} · {CurrentSessionTarget.FolderLabel}";
    public string SessionStatusLine => CurrentSessionTarget.StatusLine;
    public string SessionTargetLabel => CurrentSessionTarget.TargetLabel;

    /// <summary>Reads the sharing flag alone: only that flag notifies it.</summary>
    public bool CanShareRemotely => ShareSessionRemotely;

    // Notified by Workspace (.ChangeHooks's hook); the readiness three also by the server and sharing flags.
    public bool HasWorkingDirectory => CurrentSessionTarget.HasWorkingDirectory;
    public bool NeedsWorkingDirectory => !HasWorkingDirectory;
    public string WorkingFolderLabel => CurrentSessionTarget.FolderLabel;
    public bool IsSessionReady => CurrentSessionTarget.IsReady;
    public string SessionReadinessHint => CurrentSessionTarget.MissingRequirement;
    public string SessionReadyDotColor => IsSessionReady ? "#23D18B" : "#F0A030";

    // ---- Profile ----------------------------------------------------------------------------

    public string ProfileInitials => EditingProfile.Initials;
    public string CopyrightPreview => EditingProfile.BuildCopyrightLine();
    public bool HasProfilePhoto => !string.IsNullOrWhiteSpace(EditingProfile.PhotoPath) && File.Exists(EditingProfile.PhotoPath);

    // ---- Activity, agents, routing ------------------------------------------------------------

    public bool IsAiBusy => IsThinking;
    public bool ActivityIsBusy => ChatStatusAnimator.IsBusy(CurrentActivity);
    public string ActivityShortLabel => ChatStatusAnimator.ShortLabel(CurrentActivity);
    public string ActivityColourKey => ChatStatusAnimator.ColourKey(CurrentActivity);
    public string ActivityText => ChatStatusAnimator.Describe(CurrentActivity, ActivityStep);
    public string ActivityDots => ChatStatusAnimator.Dots(ActivityStep);

    public int PermissionModeIndex
    {
        get => (int)PermissionMode;
        set => PermissionMode = (PermissionMode)value;
    }

    public int RouterProfileIndex
    {
        get => (int)SelectedRouterProfile;
        set => SelectedRouterProfile = (AiRouterProfile)value;
    }

    public string ActiveAcceleratorSuffix => LocalAccelerator.SuffixFor(ActiveProviderName, ActiveModelName);
    public string PrimaryAgentName => PrimaryAgent.Name;
    public string PrimaryAgentSummary => PrimaryAgent.Description;
    public string CompactorTypeDisplay => SelectedCompactorType.ToString();

    /// <summary>A chosen custom pipeline names itself; otherwise the built-in mode does.</summary>
    public string ActivePipelineDisplayName => SelectedCustomPipeline?.Name ?? SelectedPipelineMode.ToString();

    public bool HasActiveWorkflow => ActiveWorkflow is not null;
    public string ActiveWorkflowText => ActiveWorkflow is null ? "No workflow running" : $"Workflow: {ActiveWorkflow.Name}";
    public bool HasPendingModelPick => PendingModelAssignment is not null;

    public string ContextUsageSummary => $"{TokenBudget.TotalTokens:N0} / {TokenBudget.Limit:N0} tokens";
    public string ContextHeadroomSummary => $"{TokenBudget.RemainingTokens:N0} tokens left";

    // ---- Git, MCP ---------------------------------------------------------------------------------

    public bool CanCommitGitChanges => !IsCommittingGitChanges && !string.IsNullOrWhiteSpace(GitCommitMessage);

    public IEnumerable<McpServerCard> FilteredMcpServers => string.IsNullOrWhiteSpace(McpSearchQuery)
        ? McpServers
        : McpServers.Where(s => s.ServerName.Contains(McpSearchQuery, StringComparison.OrdinalIgnoreCase)
                                || s.Description.Contains(McpSearchQuery, StringComparison.OrdinalIgnoreCase));

    // ---- Design -----------------------------------------------------------------------------------

    public bool HasSelectedDesignNode => SelectedDesignNode is not null;
    public string SelectedDesignNodeTitle => SelectedDesignNode is null ? "Nothing selected" : $"{SelectedDesignNode.Name} ({SelectedDesignNode.Type})";
    public bool HasSelectedDesignColourRow => SelectedDesignColourRow is not null;
    public string SelectedDesignColourSwatchHex => SelectedDesignColourRow?.SwatchHex ?? string.Empty;
    public string DesignWidgetCountText => CurrentDesign is null ? "0 widgets" : $"{CurrentDesign.WidgetCount} widgets";

    // ---- Language features ------------------------------------------------------------------------

    public bool HasProblems => Problems.Count > 0;
    public string ProblemCountText => ProblemSummary.Describe(Problems);
    public bool HasCompletions => CompletionItems.Count > 0;
    public bool HasReferences => References.Count > 0;
    public string ReferenceCountText => WorkspaceHelpers.CountedText(References.Count, "reference", "references");
    public bool HasRenamePreview => RenamePreview is not null;
    public bool HasSignatureHelp => SignatureHelp is not null;
    public bool HasCodeActions => CodeActions.Count > 0;

    // ---- Debug, build, run, tests ----------------------------------------------------------------

    public string BreakpointCountText => WorkspaceHelpers.CountedText(DebugBreakpoints.Count, "breakpoint", "breakpoints");
    public bool IsDebugPaused => DebugState == DebugSessionState.Paused;
    public bool IsDebugActive => DebugState is DebugSessionState.Starting or DebugSessionState.Running or DebugSessionState.Paused;
    public string DebugStateText => DebugState switch
    {
        DebugSessionState.NotStarted => "Not started",
        _ => DebugState.ToString(),
    };

    public bool HasBuildProfile => DetectedBuildProfile is not null;
    public string BuildProfileText => DetectedBuildProfile is null ? "No build system detected" : DetectedBuildProfile.Name;
    public bool CanBuild => DetectedBuildProfile is not null && !IsBuilding;
    public string RunTargetText => DetectedRunProfile is null ? "Nothing to run" : DetectedRunProfile.DisplayCommand;
    public bool CanRun => DetectedRunProfile is not null && !IsProgramRunning;
    public string DetectedTestFrameworkText => DetectedTestFramework?.Name ?? "No test framework detected";
    public bool CanRunTests => DetectedTestFramework is not null;

    // ---- Containers -------------------------------------------------------------------------------

    public bool HasDevContainer => DevContainer is not null;
    public bool HasLiveContainers => LiveContainers.Count > 0;
    public string LiveContainerSummaryText => $"{LiveContainers.Count(c => c.IsRunning)} running of {LiveContainers.Count}";
    public bool HasContainerDetail => SelectedContainer is not null;
    public string ContainerDetailTitle => SelectedContainer is null ? string.Empty : $"{ContainerDetailMode}: {SelectedContainer.Name}";
    public bool IsContainerShellMode => string.Equals(ContainerDetailMode, "Shell", StringComparison.OrdinalIgnoreCase);

    // ---- Files and tabs ---------------------------------------------------------------------

    /// <summary>The files picked in the project tree, in the order the tree reports them.</summary>
    public IReadOnlyList<ProjectFileItem> SelectedProjectItems { get; private set; } = [];

    public string ProjectSelectionLabel => ProjectSelection.Label(SelectedProjectItems);

    /// <summary>Unsaved edits after which the next edit saves without waiting for the timer.</summary>
    public const int AutoSaveEditThreshold = 10;

    /// <summary>Opens a file from the project tree as a tab; a folder only becomes the selection.</summary>
    public void SelectProjectFile(ProjectFileItem item)
    {
        if (!item.IsDirectory)
        {
            OpenTab(item.FullPath);
        }
    }

    public void SetProjectSelection(IReadOnlyList<ProjectFileItem> items)
    {
        SelectedProjectItems = items;
        OnPropertyChanged(nameof(SelectedProjectItems));
        OnPropertyChanged(nameof(ProjectSelectionLabel));
    }

    /// <summary>
    /// Brings the file's tab to the front, reading the file into a new tab when none shows it yet.
    /// The open tabs are saved with the workspace, so they come back on the next start.
    /// </summary>
    public EditorTab OpenTab(string filePath)
    {
        var tab = OpenTabs.FirstOrDefault(t => string.Equals(t.FilePath, filePath, StringComparison.Ordinal));
        if (tab is null)
        {
            tab = new EditorTab
            {
                WorkspaceId = Workspace?.Id ?? string.Empty,
                FilePath = filePath,
                Content = File.ReadAllText(filePath),
                TabOrder = OpenTabs.Count,
            };
            OpenTabs.Add(tab);
        }

        SelectFileTab(tab);
        return tab;
    }

    public void SelectFileTab(EditorTab tab)
    {
        SelectedTab = tab;
        IsChatTabActive = false;
        _ = SaveOpenTabsAsync();
    }

    [RelayCommand]
    private async Task SaveActiveTabAsync()
    {
        if (SelectedTab is not null) await SaveTabAsync(SelectedTab);
    }

    /// <summary>Writes the tab's text to its file and clears its unsaved mark.</summary>
    public async Task SaveTabAsync(EditorTab tab)
    {
        await File.WriteAllTextAsync(tab.FilePath, tab.Content ?? string.Empty);
        tab.IsDirty = false;
    }

    /// <summary>Records the open tabs, their order and the one in front with the workspace.</summary>
    public async Task SaveOpenTabsAsync()
    {
        if (Workspace is null) return;
        for (var i = 0; i < OpenTabs.Count; i++)
        {
            OpenTabs[i].TabOrder = i;
            OpenTabs[i].WorkspaceId = Workspace.Id;
        }

        await _workspaceService.SaveWorkspaceStateAsync(Workspace, OpenTabs.ToList());
    }

    /// <summary>
    /// Counts an edit in the editor (the editor marks its tab unsaved itself); enough edits save at
    /// once, the rest wait for the window's auto-save timer.
    /// </summary>
    public void RegisterEditorChange()
    {
        if (++_unsavedEditCount >= AutoSaveEditThreshold)
        {
            _ = AutoSaveByScheduleAsync();
        }
    }

    /// <summary>Saves every unsaved tab; a save still running makes this call return at once.</summary>
    public async Task AutoSaveByScheduleAsync()
    {
        if (_isAutoSaving) return;
        _isAutoSaving = true;
        try
        {
            _unsavedEditCount = 0;
            foreach (var tab in OpenTabs.Where(t => t.IsDirty).ToList())
            {
                try
                {
                    await SaveTabAsync(tab);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [IO ERROR] Auto-save of {tab.Title} failed: {ex.Message}\n";
                }
            }
        }
        finally
        {
            _isAutoSaving = false;
        }
    }

    /// <summary>
    /// Deletes the file or folder once the user confirms, closes the tabs under it and rescans the
    /// tree; a failure goes to the system log.
    /// </summary>
    [RelayCommand]
    private async Task DeleteProjectItemAsync(ProjectFileItem? item)
    {
        if (item is null || !await Services.DialogService.Instance.ConfirmDeleteAsync($"Delete {item.Name}?")) return;
        try
        {
            if (item.IsDirectory) Directory.Delete(item.FullPath, recursive: true);
            else File.Delete(item.FullPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [IO ERROR] Failed to delete {item.Name}: {ex.Message}\n";
            return;
        }

        foreach (var tab in OpenTabs.Where(t => t.FilePath == item.FullPath
                     || t.FilePath.StartsWith(item.FullPath + Path.DirectorySeparatorChar, StringComparison.Ordinal)).ToList())
        {
            tab.IsDirty = false;
            CloseTab(tab);
        }

        if (Workspace is not null) ProjectRoot = await _workspaceService.ScanProjectTreeAsync(Workspace.RootPath);
    }

    // ---- The explorer row's menu: the selection's files, or the row's own item ----

    [RelayCommand]
    private void OpenSelectedProjectFiles()
    {
        foreach (var file in ProjectSelection.FilesToOpen(SelectedProjectItems)) OpenTab(file.FullPath);
    }

    [RelayCommand]
    private void AddSelectionToContext()
    {
        foreach (var item in SelectedProjectItems) item.SetContextInclusionRecursive(true);
    }

    [RelayCommand]
    private void RemoveSelectionFromContext()
    {
        foreach (var item in SelectedProjectItems) item.SetContextInclusionRecursive(false);
    }

    /// <summary>Shows the folder (a file's own folder) in the system's file manager.</summary>
    [RelayCommand]
    private async Task RevealInExplorerAsync(ProjectFileItem? item)
    {
        var folder = item is null ? null : item.IsDirectory ? item.FullPath : Path.GetDirectoryName(item.FullPath);
        if (folder is not null && ShowingWindow is { } window && await window.StorageProvider.TryGetFolderFromPathAsync(folder) is { } storageFolder)
        {
            await window.Launcher.LaunchFileAsync(storageFolder);
        }
    }

    [RelayCommand]
    private async Task CopyItemPathAsync(ProjectFileItem? item)
    {
        if (item is not null && ShowingWindow?.Clipboard is { } clipboard) await clipboard.SetTextAsync(item.FullPath);
    }

    /// <summary>The window showing this view model, for its clipboard and launcher.</summary>
    private Avalonia.Controls.Window? ShowingWindow =>
        (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?
            .Windows.FirstOrDefault(w => w.DataContext == this);

    /// <summary>Brings the chat to the front over the editor.</summary>
    public void SelectChatTab() => IsChatTabActive = true;

    // ---- View switching ---------------------------------------------------------------------

    public void SwitchToAutoRouter() => ActiveMainView = MainViewMode.AutoRouter;
    public void SwitchToAutoContinue() => ActiveMainView = MainViewMode.AutoContinue;
    public void SwitchToUsage() => ActiveMainView = MainViewMode.Usage;
    public void SwitchToTools() => ActiveMainView = MainViewMode.Tools;
    public void SwitchToMcp() => ActiveMainView = MainViewMode.Mcp;
    public void SwitchToContainers() => ActiveMainView = MainViewMode.Containers;
    public void SwitchToMarketplace() => ActiveMainView = MainViewMode.Marketplace;
    public void SwitchToSystemLogs() => ActiveMainView = MainViewMode.SystemLogs;
    public void SwitchToDesign() => ActiveMainView = MainViewMode.Design;

    /// <summary>
    /// Shows the named view; the nav strip and the View menu pass the MainViewMode name. Source
    /// control reads the repository as it shows, as its nav-strip button does.
    /// </summary>
    [RelayCommand]
    private void SwitchView(string viewName)
    {
        if (!Enum.TryParse<MainViewMode>(viewName, out var view)) return;
        ActiveMainView = view;
        if (view == MainViewMode.SourceControl) _ = RefreshGitStatusAsync();
    }

    [RelayCommand]
    private void SetMode(string modeName)
    {
        if (Enum.TryParse<AppMode>(modeName, out var mode)) CurrentMode = mode;
    }

    // ---- Zoom -------------------------------------------------------------------------------

    [RelayCommand]
    private void ZoomIn() => ZoomLevel = FontScale.ZoomIn(ZoomLevel);

    [RelayCommand]
    private void ZoomOut() => ZoomLevel = FontScale.ZoomOut(ZoomLevel);

    [RelayCommand]
    private void ResetZoom() => ZoomLevel = FontScale.DefaultZoom;

    // ---- Appearance -------------------------------------------------------------------------

    public ThemeChoiceViewModel SelectedThemeChoice
    {
        get
        {
            var (background, accent) = Themes.ThemeManager.ReadSwatch(CurrentThemeName);
            return new ThemeChoiceViewModel(CurrentThemeName, !IsLightThemeSelected, background, accent);
        }
        set => SwitchTheme(value.ThemeName);
    }

    public string ThemeDescription => Themes.ThemeManager.DescribeTheme(CurrentThemeName);
    public bool IsLightThemeSelected => Themes.ThemeManager.IsLightTheme(CurrentThemeName);

    public IReadOnlyList<string> AvailableThemes => Themes.ThemeManager.AvailableThemes;
    public IReadOnlyList<string> AvailableEditorThemes => Themes.EditorTheme.Available;
    public IReadOnlyList<string> UiFontNames => Themes.AppFontManager.UiFontNames;
    public IReadOnlyList<string> CodeFontNames => Themes.AppFontManager.CodeFontNames;

    [RelayCommand]
    private void SetEditorTheme(string editorTheme) => EditorThemeChoice = editorTheme;

    /// <summary>An editor scheme of its own paints the editor; following the UI theme leaves it to the theme.</summary>
    public bool EditorUsesOwnBackground =>
        !string.IsNullOrWhiteSpace(EditorThemeChoice) && EditorThemeChoice != Themes.EditorTheme.FollowUi;

    public string EditorBackgroundColor => Themes.EditorTheme.IsLight(EditorThemeChoice, CurrentThemeName) ? "#FFFFFF" : "#1E1E1E";
    public string EditorForegroundColor => Themes.EditorTheme.IsLight(EditorThemeChoice, CurrentThemeName) ? "#1F2328" : "#D4D4D4";

    /// <summary>Raised when the editor's colour pair or scheme changed; the window repaints the editor.</summary>
    public event EventHandler? EditorRecolourRequested;

    /// <summary>Raised by the palette's "Show Server"; the window opens Settings at the paired servers.</summary>
    public event EventHandler? PairedServersRequested;

    public void RequestEditorRecolour()
    {
        OnPropertyChanged(nameof(EditorUsesOwnBackground));
        OnPropertyChanged(nameof(EditorBackgroundColor));
        OnPropertyChanged(nameof(EditorForegroundColor));
        EditorRecolourRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Saves theme, editor scheme, fonts and zoom as the app setting App reads at start.</summary>
    public void PersistAppearance()
    {
        if (!_shellSettingsLoaded) return;
        var appearance = new AppearanceSettings
        {
            Theme = CurrentThemeName,
            EditorTheme = EditorThemeChoice,
            UiFont = UiFontName,
            CodeFont = CodeFontName,
            Zoom = ZoomLevel,
        };
        _ = _workspaceService.SaveAppSettingAsync(AppearanceSettings.SettingKey, JsonSerializer.Serialize(appearance));
    }

    /// <summary>False until the saved settings are read, so start-up values never overwrite them.</summary>
    private bool _shellSettingsLoaded;

    /// <summary>Takes the saved appearance and nav strip into the view model without saving them again.</summary>
    private async Task LoadShellSettingsAsync()
    {
        _shellSettingsLoaded = false;
        try
        {
            if (await _workspaceService.LoadAppSettingAsync(AppearanceSettings.SettingKey) is { } json
                && JsonSerializer.Deserialize<AppearanceSettings>(json) is { } appearance)
            {
                CurrentThemeName = appearance.Theme;
                EditorThemeChoice = string.IsNullOrWhiteSpace(appearance.EditorTheme) ? Themes.EditorTheme.FollowUi : appearance.EditorTheme;
                UiFontName = appearance.UiFont;
                CodeFontName = appearance.CodeFont;
                ZoomLevel = FontScale.ClampZoom(appearance.Zoom);
            }
            else
            {
                CurrentThemeName = Themes.ThemeManager.DefaultTheme;
                EditorThemeChoice = Themes.EditorTheme.FollowUi;
                UiFontName = Themes.AppFontManager.DefaultUiFontName;
                CodeFontName = Themes.AppFontManager.DefaultCodeFontName;
            }

            if (await _workspaceService.LoadAppSettingAsync(NavStripSettingKey) is { } navJson
                && JsonSerializer.Deserialize<NavStripState>(navJson) is { } nav)
            {
                IsNavStripExpanded = nav.Expanded;
                _hiddenNavSections.Clear();
                foreach (var name in nav.Hidden)
                {
                    if (Enum.TryParse<NavSection>(name, out var section) && NavVisibility.CanHide(section)) _hiddenNavSections.Add(section);
                }

                RaiseNavVisibilityChanged();
                RefreshNavToggleRows();
            }
        }
        catch (JsonException)
        {
            // An unreadable setting keeps the defaults.
        }
        finally
        {
            _shellSettingsLoaded = true;
        }
    }

    partial void OnZoomLevelChanged(double oldValue, double newValue) => PersistAppearance();

    // ---- Nav sections ---------------------------------------------------------------------

    private const string NavStripSettingKey = "nav-strip";

    private sealed class NavStripState
    {
        public bool Expanded { get; set; }
        public List<string> Hidden { get; set; } = [];
    }

    private readonly HashSet<NavSection> _hiddenNavSections = [];

    /// <summary>One switch row per nav section, for the settings list.</summary>
    public ObservableCollection<NavSectionToggleViewModel> NavToggleRows { get; } = [];

    /// <summary>Each section's visibility by name, for the nav strip's buttons.</summary>
    public IReadOnlyDictionary<string, bool> NavSectionVisible =>
        Enum.GetValues<NavSection>().ToDictionary(s => s.ToString(), IsNavSectionEnabled);

    public bool IsNavSectionEnabled(NavSection section) => !_hiddenNavSections.Contains(section);

    /// <summary>Hides or shows the section; a section that cannot hide stays shown.</summary>
    public void ToggleNavSection(NavSection section)
    {
        if (!_hiddenNavSections.Remove(section))
        {
            if (!NavVisibility.CanHide(section)) return;
            _hiddenNavSections.Add(section);
        }

        NavSectionStatusText = $"{NavVisibility.DisplayName(section)} {(IsNavSectionEnabled(section) ? "shown" : "hidden")}";
        RaiseNavVisibilityChanged();
        _ = PersistNavStripStateAsync();
    }

    public void RaiseNavVisibilityChanged() => OnPropertyChanged(nameof(NavSectionVisible));

    public void RefreshNavToggleRows()
    {
        foreach (var row in NavToggleRows) row.Refresh();
    }

    /// <summary>The phone-sized portrait layout, where the nav strip is shown and hidden as a whole.</summary>
    [ObservableProperty] public partial bool IsMobilePortrait { get; set; }

    [ObservableProperty] public partial bool IsNavStripVisible { get; set; } = true;

    [RelayCommand]
    private void ToggleNavStripPinned()
    {
        IsNavStripExpanded = !IsNavStripExpanded;
        _ = PersistNavStripStateAsync();
    }

    /// <summary>Saves the pinned strip and the hidden sections, and the appearance with its fonts.</summary>
    public async Task PersistNavStripStateAsync()
    {
        if (!_shellSettingsLoaded) return;
        PersistAppearance();
        var state = new NavStripState
        {
            Expanded = IsNavStripExpanded,
            Hidden = _hiddenNavSections.Select(s => s.ToString()).ToList(),
        };
        await _workspaceService.SaveAppSettingAsync(NavStripSettingKey, JsonSerializer.Serialize(state));
    }

    // ---- Command palette ------------------------------------------------------------------------

    /// <summary>The palette rows that match the query, best first.</summary>
    public ObservableCollection<CommandPaletteItem> PaletteItems { get; } = [];

    [ObservableProperty]
    private string _commandPaletteQuery = string.Empty;

    public void FilterCommandPalette()
    {
        PaletteItems.Clear();
        foreach (var item in _commandPaletteService.Filter(CommandPaletteQuery))
        {
            PaletteItems.Add(item);
        }

        SelectedCommandPaletteItem = PaletteItems.FirstOrDefault();
    }

    private void RegisterPaletteCommands()
    {
        void Add(string id, string title, string category, Action action, string shortcut = "") =>
            _commandPaletteService.Register(new CommandPaletteItem
            {
                Id = id, Title = title, Category = category, Description = title, Shortcut = shortcut, ExecuteAction = action,
            });

        foreach (var view in Enum.GetValues<MainViewMode>())
        {
            // The server has no view of its own: pairing lives in the Settings window.
            Add($"view.{view}", $"Show {view}", "View",
                view == MainViewMode.Server ? () => PairedServersRequested?.Invoke(this, EventArgs.Empty) : () => ActiveMainView = view);
        }

        Add("zoom.in", "Zoom in", "Appearance", ZoomIn, "Ctrl++");
        Add("zoom.out", "Zoom out", "Appearance", ZoomOut, "Ctrl+-");
        Add("zoom.reset", "Reset zoom", "Appearance", ResetZoom, "Ctrl+0");
        Add("file.save", "Save file", "File", () => _ = SaveActiveTabAsync(), "Ctrl+S");
        Add("file.close", "Close file", "File", () => CloseTab(SelectedTab), "Ctrl+W");
        Add("nav.pin", "Pin or unpin the navigation strip", "View", ToggleNavStripPinned);
        foreach (var theme in Themes.ThemeManager.AvailableThemes)
        {
            Add($"theme.{theme}", $"Theme: {theme}", "Appearance", () => SwitchTheme(theme));
        }
    }

    // ---- Toolchains and path repair ---------------------------------------------------------------

    /// <summary>The toolchains found on this machine by the last detection.</summary>
    public ObservableCollection<ToolchainInfo> Toolchains { get; } = [];

    [ObservableProperty] public partial bool IsRepairPanelOpen { get; set; }

    [ObservableProperty] public partial bool IsRepairInFlight { get; set; }

    /// <summary>Bumped after a repair, so the file views read again what it may have changed.</summary>
    [ObservableProperty] public partial int FileViewerRefreshNonce { get; set; }

    /// <summary>
    /// Probes each toolchain of the dev-tool catalogue with its version flag, as ToolProbePlan
    /// decides, and returns the ones that answer, with the first line they print as the version.
    /// </summary>
    private static async Task<IReadOnlyList<ToolchainInfo>> ProbeToolchainsAsync()
    {
        var found = new List<ToolchainInfo>();
        foreach (var entry in DevToolsSeed.SeedEntries().Where(entry => entry.Category == "Toolchain"))
        {
            var executable = WorkspaceHelpers.ResolveProbeExecutable(entry.Name, entry.InstallCommand);
            var decision = ToolProbePlan.For(executable, entry.VersionArgs, entry.IsGuiApplication, entry.ProbeWithoutArguments);
            if (!decision.ShouldProbe)
            {
                continue;
            }
            var (ok, version) = await ProbeToolAsync(executable, decision.Arguments);
            if (ok)
            {
                found.Add(new ToolchainInfo
                {
                    Name = entry.Name, Language = entry.Language, Executable = executable, Version = version,
                    IsDetected = true, InstallCommand = entry.InstallCommand, DocsUrl = entry.DownloadPage,
                });
            }
        }
        return found;
    }
}
