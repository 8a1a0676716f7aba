namespace Lorlato.Core.Models;

/// <summary>
/// The role a sub-agent plays in the task pipeline.
/// </summary>
public enum AgentRole
{
    /// <summary>
    /// Roles a planned task can be assigned to; the pipeline mode decides which roles appear.
    /// </summary>
    Architect,
    ContextPlanner,
    Coder,
    StaticAnalyzer,
    Tester,
    SecurityAuditor,
    GitStager,
    LspReviewer,
    DocSynthesizer,
    Benchmarker,
    Debugger
}
