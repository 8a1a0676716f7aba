namespace Lorlato.Server.Contracts;

/// <summary>
/// Kind of a wire frame in the session protocol (FSD/works/01, works/02).
/// </summary>
public enum FrameKind
{
    /// <summary>Client requests to attach to a session by Id, optionally replaying from a sequence (FSD/works/02).</summary>
    Attach,

    /// <summary>Client or server submits a prompt (client to Core, FSD/works/02) or a follow-up user turn (user to remote agent, FSD/works/03).</summary>
    Prompt,

    /// <summary>Client answers a Question raised by the remote agent (FSD/works/03).</summary>
    Answer,

    /// <summary>User interrupts a running or waiting session (FSD/works/02).</summary>
    Interrupt,

    /// <summary>User approves (or denies) a pending tool execution requiring approval (FSD/works/02, FSD/works/05).</summary>
    Approve,

    /// <summary>Core pushes a full or incremental Snapshot of SessionBlocks to an attaching/streaming client (FSD/works/02, FSD/works/03).</summary>
    Snapshot,

    /// <summary>Streaming message progress: a token appended to the current message Block (FSD/works/03).</summary>
    Token,

    /// <summary>Streaming thinking progress appended to the current reasoning Block (FSD/works/03).</summary>
    Thinking,

    /// <summary>A clarifying Question for the user raised by the remote agent (FSD/works/03).</summary>
    Question,

    /// <summary>A tool call (with arguments) surfaced to the client as a Block (FSD/works/02, FSD/works/05).</summary>
    ToolCall,

    /// <summary>A progress or checkpoint marker Block (FSD/works/05).</summary>
    Checkpoint,

    /// <summary>Structured failure for a request that could not be served (unknown session, missing node, etc.).</summary>
    Error,
}

/// <summary>
/// One wire message; which optional fields carry meaning depends on Kind, and the rest stay null,
/// false, zero or empty.
/// </summary>
public sealed class SessionFrame
{
    public FrameKind Kind { get; set; }

    /// <summary>The Session this frame routes to on the listener side.</summary>
    public string SessionId { get; set; } = string.Empty;

    /// <summary>Highest Block.Sequence the sender has seen; used on Attach/Snapshot to request only the missing tail (FSD/works/02).</summary>
    public long LastSeenSequence { get; set; }

    /// <summary>General payload: prompt text, answer text, tool arguments JSON, or error message depending on Kind.</summary>
    public string? Text { get; set; }

    /// <summary>Question id for Question/Answer (FSD/works/03).</summary>
    public string? QuestionId { get; set; }

    /// <summary>Choice id for a structured Answer (FSD/works/03).</summary>
    public string? ChoiceId { get; set; }

    /// <summary>Tool name for ToolCall/Approve (FSD/works/02).</summary>
    public string? ToolName { get; set; }

    /// <summary>Opaque JSON arguments for a tool call or approval request.</summary>
    public string? ToolArgumentsJson { get; set; }

    /// <summary>True when Core flagged a ToolCall as requiring user approval (FSD/works/02, FSD/works/05).</summary>
    public bool RequiresApproval { get; set; }

    /// <summary>Approval id to correlate an Approve response with its request.</summary>
    public string? ApprovalId { get; set; }

    /// <summary>Blocks carried by a Snapshot, in order.</summary>
    public List<SessionBlock> Blocks { get; set; } = [];

    /// <summary>
    /// Builds a frame whose only payload is Text, for kinds such as Prompt, Answer, Interrupt or
    /// Error.
    /// </summary>
    public static SessionFrame For(FrameKind kind, string sessionId, string? text = null) => new()
    {
        Kind = kind,
        SessionId = sessionId,
        Text = text,
    };

    /// <summary>
    /// Zero asks for every block, since replay keeps only sequences above this value.
    /// </summary>
    public static SessionFrame Attach(string sessionId, long lastSeenSequence) => new()
    {
        Kind = FrameKind.Attach,
        SessionId = sessionId,
        LastSeenSequence = lastSeenSequence,
    };

    /// <summary>
    /// LastSeenSequence is set to the session's highest sequence rather than the caller's, so the
    /// client can store it as its next resume point; Blocks holds only the tail above the caller's
    /// value.
    /// </summary>
    public static SessionFrame Snapshot(Session session, long lastSeenSequence) => new()
    {
        Kind = FrameKind.Snapshot,
        SessionId = session.Id,
        LastSeenSequence = session.LastSequence,
        Blocks = SessionRules.BlocksSince(session.Blocks, lastSeenSequence).ToList(),
    };
}
