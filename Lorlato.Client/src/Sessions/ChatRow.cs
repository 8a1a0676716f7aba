namespace Lorlato.Client.Sessions;

/// <summary>
/// A chat transcript row — a user/assistant message or a question the agent asked.
///
/// It is the surface-neutral view of one rendered block: it carries everything a
/// front end needs to render or replay the block (role, text, and for a tool
/// call its arguments and approval outcome), and nothing surface-specific.
/// </summary>
public sealed class ChatRow
{
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// A row whose role was never set renders as an assistant message.
    /// </summary>
    public string Role { get; set; } = "assistant";
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// Empty unless the row is a question; ToMessage turns each entry into a question option.
    /// </summary>
    public List<ChatChoice> Choices { get; set; } = [];
    public ChatRowKind Kind { get; set; }

    /// <summary>A model reasoning summary, rendered separately from the message body.</summary>
    public string? Thinking { get; set; }

    /// <summary>The option id the person chose, once a <see cref="ChatRowKind.Question"/> has been answered.</summary>
    public string? ChosenChoiceId { get; set; }

    /// <summary>The approval an <see cref="ChatRowKind.Approval"/> is awaiting, echoed back to answer.</summary>
    public string? ApprovalId { get; set; }

    /// <summary>The name of an <see cref="ChatRowKind.Action"/> that ran a tool.</summary>
    public string? ToolName { get; set; }

    /// <summary>An <see cref="ChatRowKind.Action"/> tool call's JSON arguments, so the client renders the tool call and can act on it (open a file, etc.).</summary>
    public string? ToolArguments { get; set; }

    /// <summary>Whether an <see cref="ChatRowKind.Approval"/> has been decided.</summary>
    public bool ApprovalAnswered { get; set; }

    /// <summary>Whether an answered <see cref="ChatRowKind.Approval"/> was granted (otherwise denied).</summary>
    public bool ApprovalGranted { get; set; }
}
