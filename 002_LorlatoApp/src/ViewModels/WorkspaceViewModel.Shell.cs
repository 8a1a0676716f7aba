using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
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
        ITextEditApplier textEditApplier)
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
        DesignTargetFramework = DesignerAdapters.DefaultFramework;
        FilteredWidgets = [];
        WidgetGroups = [];
        DesignPropertyRows = [];
        DesignLayers = [];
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
    }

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

        OpenTabs.Clear();
        foreach (var tab in await _workspaceService.GetOpenTabsAsync(workspace.Id))
        {
            OpenTabs.Add(tab);
        }

        SelectedTab = OpenTabs.FirstOrDefault(t => t.IsSelected) ?? OpenTabs.FirstOrDefault();

        var mode = await _workspaceService.LoadWorkspaceUiModeAsync(workspace.Id);
        if (Enum.TryParse<AppMode>(mode, ignoreCase: true, out var savedMode))
        {
            CurrentMode = savedMode;
        }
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

    /// <summary>The editor shows in Developer and Design mode, when a tab is open and the chat tab is not in front.</summary>
    public bool IsEditorPaneVisible => CurrentMode != AppMode.Assistant && SelectedTab is not null && !IsChatTabActive;

    /// <summary>The chat shows in Assistant mode, and in the others while its tab is in front or no file is open.</summary>
    public bool IsChatPaneVisible => CurrentMode == AppMode.Assistant || IsChatTabActive || SelectedTab is null;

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

    public bool ShowNavLabels => IsNavStripHovered;
    public double NavStripWidth => IsNavStripHovered ? 200 : 48;
    public bool ShowWorkGroup => IsNavStripHovered;
    public bool ShowAiGroup => IsNavStripHovered;
    public bool ShowBuildGroup => IsNavStripHovered;
    public bool ShowExtendGroup => IsNavStripHovered;
    public bool ShowRepoGroup => IsNavStripHovered;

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
    public string ProblemCountText => Problems.Count == 1 ? "1 problem" : $"{Problems.Count} problems";
    public bool HasCompletions => CompletionItems.Count > 0;
    public bool HasReferences => References.Count > 0;
    public string ReferenceCountText => References.Count == 1 ? "1 reference" : $"{References.Count} references";
    public bool HasRenamePreview => RenamePreview is not null;
    public bool HasSignatureHelp => SignatureHelp is not null;
    public bool HasCodeActions => CodeActions.Count > 0;

    // ---- Debug, build, run, tests ----------------------------------------------------------------

    public string BreakpointCountText => DebugBreakpoints.Count == 1 ? "1 breakpoint" : $"{DebugBreakpoints.Count} breakpoints";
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
}
