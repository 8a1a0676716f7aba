namespace Lorlato.Core.Models;

public enum ChatRole
{
    /// <summary>
    /// Tool marks messages that carry tool output back into the conversation.
    /// </summary>
    System,
    User,
    Assistant,
    Tool
}

/// <summary>
/// What a message segment holds for the agent-chat renderer:
/// plain text, a code/diff block (own copy-button row + theme-colored),
/// or a generated image (README §5.3).
/// </summary>
public enum ChatSegmentKind
{
    Text,
    Code,
    Image
}
