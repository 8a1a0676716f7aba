namespace Lorlato.Server.Contracts;

/// <summary>
/// One appended unit of a session's transcript (FSD/works/02): a user prompt, an assistant reply,
/// a tool call or a checkpoint marker, ordered by Sequence.
/// </summary>
public sealed class SessionBlock
{
    public string Id { get; set; } = string.Empty;

    public long Sequence { get; set; }

    /// <summary>"user", "assistant", "tool" and the like.</summary>
    public string Role { get; set; } = "assistant";

    public string Content { get; set; } = string.Empty;

    public string? ThinkingContent { get; set; }
}

/// <summary>
/// A session as the server keeps it (FSD/works/01): its blocks in append order, state, placement
/// and checkpoints.
/// </summary>
public sealed class Session
{
    public string Id { get; set; } = string.Empty;

    public string Title { get; set; } = string.Empty;

    public SessionState State { get; set; }

    public SessionPlacement Placement { get; set; }

    public List<SessionBlock> Blocks { get; set; } = [];

    /// <summary>Highest Block.Sequence minted so far.</summary>
    public long LastSequence { get; set; }

    public List<SessionCheckpoint> Checkpoints { get; set; } = [];
}
