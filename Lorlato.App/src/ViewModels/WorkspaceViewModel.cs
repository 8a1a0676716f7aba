/*
 * Declares the state of the workspace view model: the services handed to it, the keys it stores
 * settings under, and the bindable values the Avalonia views read. Most fields carry the
 * CommunityToolkit ObservableProperty attribute, so the source generator turns each one into a
 * public property whose setter raises PropertyChanged. Each NotifyPropertyChangedFor attribute
 * adds a notification for a named dependent property, so bindings on derived values refresh when
 * the backing value changes through its generated setter. Assigning a field directly skips every
 * one of these notifications. A few plain private fields, such as the timers and the auto-save
 * counters, hold state that no binding watches.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Client.Pairing;
using Lorlato.Infrastructure.Marketplace;
using Lorlato.Core.Build;
using Lorlato.Infrastructure.Design;
using Lorlato.Infrastructure.Lsp;
using Lorlato.Infrastructure.Debugging;

namespace Lorlato.App.ViewModels
{
    public partial class WorkspaceViewModel : ViewModelBase
    {
        /// <summary>
        /// The services, parsers and registries are readonly and have no initializers, so each is
        /// assigned once in the constructor and keeps the same reference for the life of the view
        /// model.
        /// </summary>
        private readonly IWorkspaceService _workspaceService;
        private readonly IAiRouter _aiRouter;
        private readonly ICompactorPipeline _compactorPipeline;
        private readonly ITransactionalGitService _gitService;
        private readonly IPromptOptimizerService _promptOptimizer;
        private readonly ITokenizerService _tokenizer;
        private readonly ISubAgentOrchestrator _subAgentOrchestrator;
        private readonly ISemanticSearchService _semanticSearchService;
        private readonly IDiffApplierService _diffApplier;
        private readonly IAutoContinueCoordinator _autoContinueCoordinator;
        private readonly ICommandPaletteService _commandPaletteService;
        private readonly IActivityLogService _activityLog;
        private readonly IExternalMarketplaceService _externalMarketplace;
        private readonly ExternalExtensionInstaller _externalInstaller;
        private readonly IWidgetCatalog _widgetCatalog;
        private readonly IDesignLibraryService _designLibrary;
        /// <summary>
        /// All four renderers share the IDesignRenderer interface, so the field a caller reads, not
        /// the type, decides which renderer it gets.
        /// </summary>
        private readonly IDesignRenderer _xamlRenderer;
        private readonly IDesignRenderer _htmlRenderer;
        private readonly IDesignRenderer _reactRenderer;
        private readonly IDesignRenderer _terminalRenderer;
        private readonly ILorlatoProjectStore _projectStore;
        private readonly IContainerInspector _containerInspector;
        private readonly AvaloniaXamlParser _xamlParser;
        private readonly HtmlParser _htmlParser;
        private readonly ReactParser _reactParser;
        private readonly TerminalGuiParser _terminalGuiParser;
        private readonly LspManager _lspManager;
        private readonly IMcpServerBridge _mcpBridge;
        private readonly DebugManager _debugManager;
        private readonly ITestRunner _testRunner;
        private readonly DebugAdapterRegistry _debugAdapterRegistry;
        private readonly LspServerRegistry _lspServerRegistry;
        private readonly IDevContainerService _devContainers;
        private readonly IWidgetSdkService _widgetSdk;
        private readonly IDesignTreeEditor _designTreeEditor;
        private readonly ICompletionFilter _completionFilter;
        private readonly ITextEditApplier _textEditApplier;

        /// <summary>
        /// The generated SelectedTab property is null whenever no editor tab is selected.
        /// </summary>
        [ObservableProperty]
        private EditorTab? _selectedTab;

        /// <summary>
        /// Setting IsThinking through its generated setter also notifies IsAiBusy, so a binding on
        /// IsAiBusy updates when thinking starts or stops.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsAiBusy))]
        private bool _isThinking;

        /// <summary>
        /// The value starts at Idle, and each change notifies the busy flag, short label and colour
        /// key together so the status indicator never shows a mix of old and new values.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ActivityIsBusy))]
        [NotifyPropertyChangedFor(nameof(ActivityShortLabel))]
        [NotifyPropertyChangedFor(nameof(ActivityColourKey))]
        private AgentActivity _currentActivity = AgentActivity.Idle;

        /// <summary>
        /// ActivityText and ActivityDots are notified from this counter rather than from
        /// CurrentActivity, so they refresh on every step change even while the activity itself
        /// stays the same.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ActivityText))]
        [NotifyPropertyChangedFor(nameof(ActivityDots))]
        private int _activityStep;

        /// <summary>
        /// DispatcherTimer raises Tick on the UI thread, so its handler can set bound properties
        /// without marshalling; the field stays null until a timer is created.
        /// </summary>
        private Avalonia.Threading.DispatcherTimer? _activityTimer;

        /// <summary>
        /// The default is manual approval of each change, and PermissionModeIndex tracks this value.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PermissionModeIndex))]
        private PermissionMode _permissionMode = PermissionMode.ManualApproval;

        /// <summary>
        /// Starts at FastestFallback, and each change also notifies RouterProfileIndex so the two
        /// stay in step.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(RouterProfileIndex))]
        private AiRouterProfile _selectedRouterProfile = AiRouterProfile.FastestFallback;

        /// <summary>
        /// Null means no paired device is active. A change notifies eight dependents covering
        /// placement and session readiness, so every binding on the session target, status line or
        /// ready dot re-reads.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PlacementLabel))]
        [NotifyPropertyChangedFor(nameof(IsServerPlacement))]
        [NotifyPropertyChangedFor(nameof(SessionTargetSummary))]
        [NotifyPropertyChangedFor(nameof(SessionStatusLine))]
        [NotifyPropertyChangedFor(nameof(SessionTargetLabel))]
        [NotifyPropertyChangedFor(nameof(IsSessionReady))]
        [NotifyPropertyChangedFor(nameof(SessionReadinessHint))]
        [NotifyPropertyChangedFor(nameof(SessionReadyDotColor))]
        private PairedDevice? _activeServer;

        /// <summary>
        /// Unlike ActiveServer, this flag notifies PlacementBadge but not the three readiness
        /// properties, so toggling it refreshes the placement and target text only.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PlacementLabel))]
        [NotifyPropertyChangedFor(nameof(PlacementBadge))]
        [NotifyPropertyChangedFor(nameof(IsServerPlacement))]
        [NotifyPropertyChangedFor(nameof(SessionTargetSummary))]
        [NotifyPropertyChangedFor(nameof(SessionStatusLine))]
        [NotifyPropertyChangedFor(nameof(SessionTargetLabel))]
        private bool _useServerPlacement;

        /// <summary>
        /// A change notifies CanShareRemotely and the three readiness properties, but none of the
        /// placement properties.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SessionTargetSummary))]
        [NotifyPropertyChangedFor(nameof(SessionStatusLine))]
        [NotifyPropertyChangedFor(nameof(CanShareRemotely))]
        [NotifyPropertyChangedFor(nameof(IsSessionReady))]
        [NotifyPropertyChangedFor(nameof(SessionReadinessHint))]
        [NotifyPropertyChangedFor(nameof(SessionReadyDotColor))]
        private bool _shareSessionRemotely;

        /// <summary>
        /// The index starts at 0.
        /// </summary>
        [ObservableProperty] private int _fallbackModeIndex = 0;

        [ObservableProperty] private ProjectFileItem? _projectRoot;

        [ObservableProperty] private GitChangeItem? _selectedGitChange;

        [ObservableProperty] private UnifiedDiffChunk? _selectedGitChangeDiff;

        [ObservableProperty] private bool _isLoadingGitDiff;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanCommitGitChanges))]
        private bool _isCommittingGitChanges;

        [ObservableProperty] private ConversationSessionItem? _selectedConversationSession;

        [ObservableProperty] private McpServerCard? _selectedMcpServer;

        [ObservableProperty] private bool _offlineLocalModeOnly;

        [ObservableProperty] private string? _activeCheckpointStashId;

        [ObservableProperty] private bool _isCompactedContextDrawerOpen;

        [ObservableProperty] private bool _isPromptOptimizerDrawerOpen;

        [ObservableProperty] private UnifiedDiffChunk? _promptOptimizerDiff;

        [ObservableProperty] private MarketplaceCategory? _selectedMarketplaceCategoryFilter;

        /// <summary>
        /// Starts as the built-in chat agent, so a primary agent is always present until it is
        /// replaced; a change refreshes the name and summary bindings.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(PrimaryAgentName))]
        [NotifyPropertyChangedFor(nameof(PrimaryAgentSummary))]
        private AgentCard _primaryAgent = AgentPersonaManager.BuiltInChatAgent;

        /// <summary>
        /// Starts at None, and CompactorTypeDisplay is refreshed on every change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CompactorTypeDisplay))]
        private CompactorType _selectedCompactorType = CompactorType.None;

        [ObservableProperty] private bool _isCommandPaletteOpen;
        [ObservableProperty] private CommandPaletteItem? _selectedCommandPaletteItem;
        [ObservableProperty] private int _selectedDiagnosticTabIndex = 0;

        /// <summary>
        /// One enum value picks the main view. Every change notifies all 23 IsXViewActive flags,
        /// not only the old and new ones, so each panel's visibility re-evaluates at once. A flag
        /// that is not listed here would not refresh when the view switches.
        /// </summary>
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

        [ObservableProperty]
        private bool _isRunningDag = false;

        /// <summary>
        /// Both this mode and SelectedCustomPipeline notify ActivePipelineDisplayName, so the shown
        /// pipeline name updates whichever of the two changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ActivePipelineDisplayName))]
        private DagPipelineMode _selectedPipelineMode = DagPipelineMode.StandardEngineering;

        [ObservableProperty]
        private bool _isSearching = false;

        [ObservableProperty]
        private bool _isIndexingWorkspace = false;

        /// <summary>
        /// The minimum search score defaults to 0.15 and is a double, so it can bind directly to a
        /// numeric input.
        /// </summary>
        [ObservableProperty] private double _searchMinScore = 0.15;

        [ObservableProperty] private WorkflowDefinition? _selectedWorkflow;

        /// <summary>
        /// Only ActiveWorkflow notifies HasActiveWorkflow and ActiveWorkflowText. Changing
        /// SelectedWorkflow on its own leaves both of those bindings as they were.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasActiveWorkflow))]
        [NotifyPropertyChangedFor(nameof(ActiveWorkflowText))]
        private WorkflowDefinition? _activeWorkflow;

        /// <summary>
        /// These two are plain fields without change notification, so no binding observes the
        /// unsaved edit count or the auto-save flag directly.
        /// </summary>
        private int _unsavedEditCount;
        private bool _isAutoSaving;

        /// <summary>
        /// Starts in Assistant mode. A change refreshes the mode button text, the three mode flags
        /// and both pane-visibility flags together.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ModeButtonText))]
        [NotifyPropertyChangedFor(nameof(IsAssistantMode))]
        [NotifyPropertyChangedFor(nameof(IsDeveloperMode))]
        [NotifyPropertyChangedFor(nameof(IsDesignMode))]
        [NotifyPropertyChangedFor(nameof(IsEditorPaneVisible))]
        [NotifyPropertyChangedFor(nameof(IsChatPaneVisible))]
        private AppMode _currentMode = AppMode.Assistant;

        /// <summary>
        /// These constant strings are the keys for stored settings. Changing a value makes later
        /// reads look under the new key, so values saved under the old key would no longer be
        /// found.
        /// </summary>
        private const string InstalledExtensionsSettingKey = "installed-extensions";
        private const string ProfilesSettingKey = "user-profiles";
        private const string ActiveProfileSettingKey = "active-profile";
        private const string ReasoningSettingKey = "reasoning-dial";
        private const string PairedServersSettingKey = "paired-servers";
        private const string ActiveServerSettingKey = "active-server";
        private const string ShareRemotelySettingKey = "share-session-remotely";

        [ObservableProperty] private bool _isSearchingExternalMarketplace;

        /// <summary>
        /// A change refreshes HasSelectedDesignNode and SelectedDesignNodeTitle, so the property
        /// inspector's header follows the selection.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasSelectedDesignNode))]
        [NotifyPropertyChangedFor(nameof(SelectedDesignNodeTitle))]
        private DesignNode? _selectedDesignNode;

        /// <summary>
        /// The selected colour row drives HasSelectedDesignColourRow and the swatch hex shown
        /// beside it.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasSelectedDesignColourRow))]
        [NotifyPropertyChangedFor(nameof(SelectedDesignColourSwatchHex))]
        private DesignPropertyRow? _selectedDesignColourRow;

        [ObservableProperty] private bool _isDesignGridVisible;

        /// <summary>
        /// This is a plain field, so flipping it raises no notification of its own.
        /// </summary>
        private bool _isDesignNudgeLarge;

        [ObservableProperty] private WorkspaceRestoreReport? _restoreReport;

        /// <summary>
        /// A string-to-string map that stays null when nothing has been stored in it.
        /// </summary>
        private IReadOnlyDictionary<string, string>? _canvasDragBefore;

        private bool _isDesignKindChooserOpen;

        [ObservableProperty] private LspCompletionItem? _selectedCompletion;

        [ObservableProperty] private bool _isCompletionPopupOpen;

        [ObservableProperty] private bool _isReferencesPanelOpen;

        [ObservableProperty] private LspHover? _currentHover;

        [ObservableProperty] private DebugStackFrame? _selectedDebugFrame;

        /// <summary>
        /// It has no initializer, so it starts at default(DebugSessionState), the enum member with
        /// value 0. A change refreshes the paused flag, the active flag and the state text.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsDebugPaused))]
        [NotifyPropertyChangedFor(nameof(IsDebugActive))]
        [NotifyPropertyChangedFor(nameof(DebugStateText))]
        private DebugSessionState _debugState;

        [ObservableProperty] private bool _hasToolchainConfig;

        /// <summary>
        /// Both the detected profile and IsBuilding notify CanBuild, so the build command's enabled
        /// state re-evaluates when either one changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(BuildProfileText))]
        [NotifyPropertyChangedFor(nameof(CanBuild))]
        [NotifyPropertyChangedFor(nameof(HasBuildProfile))]
        private BuildProfile? _detectedBuildProfile;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanBuild))]
        private bool _isBuilding;

        [ObservableProperty] private BuildRunner.BuildResult? _lastBuildResult;

        /// <summary>
        /// CanRun is notified from here and from IsProgramRunning, so it tracks both the run target
        /// and whether a program is already running.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(RunTargetText))]
        [NotifyPropertyChangedFor(nameof(CanRun))]
        private RunProfile? _detectedRunProfile;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanRun))]
        private bool _isProgramRunning;

        /// <summary>
        /// A change in the detected framework refreshes its display text and CanRunTests.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DetectedTestFrameworkText))]
        [NotifyPropertyChangedFor(nameof(CanRunTests))]
        private TestFrameworkDefinition? _detectedTestFramework;

        [ObservableProperty] private bool _isRunningTests;

        /// <summary>
        /// A change to the dev container definition refreshes HasDevContainer and
        /// DevContainerStatusText.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasDevContainer))]
        [NotifyPropertyChangedFor(nameof(DevContainerStatusText))]
        private DevContainerDefinition? _devContainer;

        [ObservableProperty] private bool _isContainerBusy;

        [ObservableProperty] private bool _isLoadingContainers;

        /// <summary>
        /// These public constants, 2 and 60, bound the container refresh interval in seconds and
        /// can be read from other types without an instance.
        /// </summary>
        public const int ContainerRefreshSecondsMin = 2;
        public const int ContainerRefreshSecondsMax = 60;

        /// <summary>
        /// Like the activity timer, this timer ticks on the UI thread and stays null until it is
        /// created.
        /// </summary>
        private Avalonia.Threading.DispatcherTimer? _containerRefreshTimer;

        /// <summary>
        /// A change in the selected container refreshes HasContainerDetail and
        /// ContainerDetailTitle.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasContainerDetail))]
        [NotifyPropertyChangedFor(nameof(ContainerDetailTitle))]
        private LiveContainer? _selectedContainer;

        [ObservableProperty] private bool _isContainerDetailBusy;

        [ObservableProperty] private bool _isWidgetSdkPanelOpen;

        /// <summary>
        /// HasRenamePreview is refreshed whenever a rename preview is set or cleared.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasRenamePreview))]
        private LspWorkspaceEdit? _renamePreview;

        [ObservableProperty] private bool _isRenamePanelOpen;

        [ObservableProperty] private bool _isCodeActionsPanelOpen;

        /// <summary>
        /// HasSignatureHelp follows this value, so clearing it to null refreshes the signature
        /// popup's binding.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasSignatureHelp))]
        private LspSignatureHelp? _signatureHelp;

        [ObservableProperty] private bool _hasDocumentSymbols;

        [ObservableProperty] private bool _hasWorkspaceSymbols;

        [ObservableProperty] private bool _isSearchingWorkspaceSymbols;

        [ObservableProperty] private bool _hasFoldingRanges;

        [ObservableProperty] private bool _hasSelectionRanges;

        [ObservableProperty] private bool _hasSemanticTokens;

        [ObservableProperty] private bool _hasInlayHints;

        [ObservableProperty] private bool _showInlayHints;

        [ObservableProperty] private LspCallHierarchyItem? _callHierarchyRoot;

        [ObservableProperty] private bool _hasCallHierarchy;

        [ObservableProperty] private bool _isDetectingToolchains;

        /// <summary>
        /// This flag notifies no dependents. The label and group visibility properties are
        /// refreshed from IsNavStripHovered instead.
        /// </summary>
        [ObservableProperty] private bool _isNavStripExpanded;

        /// <summary>
        /// Hovering notifies seven dependents: the label visibility, the strip width and the five
        /// group flags.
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

        [ObservableProperty] private bool _hasActivePlan;

        [ObservableProperty] private bool _isScanningTodos;

        [ObservableProperty] private bool _diagnosticsHadFailures;

        /// <summary>
        /// A plain nullable field, so setting or clearing it raises no change notification.
        /// </summary>
        private PendingRemoteApproval? _pendingRemoteApproval;

        [ObservableProperty] private bool _isCompactingContextNow;

        /// <summary>
        /// Decimal keeps entered base-10 amounts exact, with none of the binary rounding that
        /// double would add.
        /// </summary>
        [ObservableProperty] private decimal _newCreditAmount;

        [ObservableProperty] private FallbackTierItem? _selectedFallbackTier;

        [ObservableProperty] private FallbackProviderPreset? _selectedFallbackPreset;

        /// <summary>
        /// Both this field and SelectedPipelineMode refresh ActivePipelineDisplayName, so the shown
        /// pipeline name updates whichever of the two changes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ActivePipelineDisplayName))]
        private CustomPipelineDefinition? _selectedCustomPipeline;

        [ObservableProperty] private bool _isCustomPipelineEditorOpen;

        [ObservableProperty] private bool _isInstallMcpPanelOpen;

        /// <summary>
        /// HasPendingModelPick is refreshed whenever a pending assignment is set or cleared.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HasPendingModelPick))]
        private AgentModelAssignment? _pendingModelAssignment;
    }
}
