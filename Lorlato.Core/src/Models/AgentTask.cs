namespace Lorlato.Core.Models;

/// <summary>
/// A single planned unit of work produced by the agent's planner/architect step
/// (e.g. "Refactor Settings Engine", "Implement Parser", "Run Tests").
/// </summary>
public class AgentTask
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public AgentRole AssignedRole { get; set; } = AgentRole.Coder;
    /// <summary>
    /// A plain display string, not a model id. Nothing here resolves it.
    /// </summary>
    public string AssignedModel { get; set; } = "Inherit from Auto Router";
    public AgentTaskStatus Status { get; set; } = AgentTaskStatus.Pending;

    /// <summary>IDs of other tasks this task must wait for (DAG dependency tracking).</summary>
    public List<string> DependsOnTaskIds { get; set; } = [];

    public DateTime? StartedAt { get; set; }
    public DateTime? FinishedAt { get; set; }
    public List<string> ExecutionLogs { get; set; } = [];
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// The structured diffs produced for this task's edits.
    /// </summary>
    public List<UnifiedDiffChunk> GeneratedDiffs { get; set; } = [];

    public bool IsPending => Status == AgentTaskStatus.Pending;
    public bool IsRunning => Status == AgentTaskStatus.Running;
    public bool IsCompleted => Status == AgentTaskStatus.Completed;
    /// <summary>
    /// RolledBack counts as failed, so a rolled-back task shows both IsFailed and not IsCompleted.
    /// </summary>
    public bool IsFailed => Status is AgentTaskStatus.Failed or AgentTaskStatus.RolledBack;

    /// <summary>Whether this task asks to be handed a media object.</summary>
    public bool NeedsMediaInput { get; set; }

    /// <summary>The media kinds this task asks for, when it names them.</summary>
    public MediaInputKind MediaKinds { get; set; }

    /// <summary>
    /// Set when this task asks for a <i>local</i> model rather than a capability one.
    /// </summary>
    public bool NeedsPrivateModel { get; set; }

    /// <summary>The media demand, spelled out for the log line and the task's own description.</summary>
    public string MediaRequirementText => NeedsMediaInput
        ? "media: " + MediaCapability.Label(MediaKinds)
        : string.Empty;

    /// <summary>
    /// The cut is at exactly 60 characters, then trailing spaces are trimmed and a period is added.
    /// A 100-character description gives at most 61 characters. The cut can split a word or a
    /// surrogate pair.
    /// </summary>
    public string ShortDescription =>
        Description.Length <= 60 ? Description : Description[..60].TrimEnd() + ".";
}
