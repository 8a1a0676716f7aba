namespace Lorlato.Core.Models;

/// <summary>What an <see cref="ActivityRecord"/> logs: a model call or one auto-continue step.</summary>
public enum ActivityKind
{
    ModelCall,
    AutoContinueStep
}

/// <summary>
/// One row of the activity log: a model call with its token usage and cost, or an auto-continue
/// step. The usage and auto-continue panels bind these properties by name.
/// </summary>
public sealed class ActivityRecord
{
    /// <summary>Assigned by the log when the record is stored, counting up from 1.</summary>
    public long UniqueId { get; set; }

    public ActivityKind Kind { get; set; }

    /// <summary>Stored in UTC.</summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    public string Provider { get; set; } = string.Empty;

    public string Model { get; set; } = string.Empty;

    public int InputTokens { get; set; }

    public int OutputTokens { get; set; }

    public decimal CostUsd { get; set; }

    /// <summary>How the call ran, such as "Local", "Cloud" or "Auto-continue".</summary>
    public string ExecutionMode { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
}
