namespace Lorlato.Server.Contracts;

/// <summary>
/// A requested tool execution awaiting user approval (FSD/works/02): the
/// requested tool and its arguments plus the reason approval is required.
/// </summary>
public sealed class PendingToolApproval
{
    /// <summary>Matches SessionFrame.ApprovalId so an approval can be resolved to its awaiting call.</summary>
    public string ApprovalId { get; set; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Empty by default, so a caller must set it before the approval names a real tool.
    /// </summary>
    public string ToolName { get; set; } = string.Empty;

    /// <summary>Opaque JSON arguments for the tool call.</summary>
    public string ToolArgumentsJson { get; set; } = string.Empty;

    /// <summary>Rendered text explaining why the call needs explicit approval.</summary>
    public string Reason { get; set; } = string.Empty;
}
