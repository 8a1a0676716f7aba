namespace Lorlato.Core.Models;

/// <summary>
/// Top-level mode, which decides the layout and which views are offered.
/// </summary>
public enum AppMode
{
    Assistant,
    Developer,
    Design
}

/// <summary>
/// Telemetry snapshot of Lorlato's current activity, displayed at the
/// far-left of the status footer. Idle = "Ready ◉".
/// </summary>
public enum AgentActivity
{
    /// <summary>
    /// Shown as "Ready ◉" in the status footer.
    /// </summary>
    Idle,
    Thinking,
    /// <summary>Blocked on another agent's work (dependency DAG).</summary>
    Waiting,
    /// <summary>Generating code or file content.</summary>
    Writing,
    /// <summary>Running an external tool (terminal, MCP server, linter).</summary>
    RunningTool,
    /// <summary>Applying pending diff chunks to disk.</summary>
    EditingFiles,
    /// <summary>Executing a multi-step task plan.</summary>
    ExecutingPlan,
    /// <summary>Blocked on a user approval (e.g. waiting_for_review).</summary>
    WaitingForYou,
    /// <summary>
    /// Done and Failed report how the last activity ended.
    /// </summary>
    Done,
    Failed
}

/// <summary>
/// Every top-level view that can occupy the main content area.
/// README.md §4.2.1.
/// </summary>
public enum MainViewMode
{
    /// <summary>
    /// The default view, with the editor and agent chat side by side.
    /// </summary>
    EditorAndChat,
    History,
    Mcp,
    SubAgentPipeline,
    Context,
    AutoRouter,
    Fallback,
    AutoContinue,
    Marketplace,
    Usage,
    SourceControl,
    GlobalSearch,
    SystemLogs,
    Design,
    Server,
    Tools,
    Workflows,
    Debug,
    Tests,
    Build,
    Containers,
    Terminal,
    Profile,
    /// <summary>
    /// New views need a matching layout wherever MainViewMode is switched on.
    /// </summary>
    Databases
}

/// <summary>
/// README.md §6.6 — the installer dialog providers.
/// </summary>
public enum MarketplaceCategory
{
    /// <summary>
    /// Provider categories offered by the installer dialog.
    /// </summary>
    UiPlugin,
    AgentSkill,
    McpServer,
    AutonomousAgent,
    ContextCompactor
}

/// <summary>
/// Ordered most severe first, so a lower value means more severe.
/// </summary>
public enum DiagnosticSeverity
{
    Error,
    Warning,
    Information,
    Hint
}
