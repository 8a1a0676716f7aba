using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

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

/// <summary>
/// One message of a conversation. Content, thinking and the question card change while a reply
/// streams in, so they notify.
/// </summary>
public partial class ChatMessage : ObservableObject
{
    public ChatRole Role { get; set; }

    [ObservableProperty]
    public partial string Content { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string? ThinkingContent { get; set; }

    [ObservableProperty]
    public partial AgentQuestion? Question { get; set; }

    [ObservableProperty]
    public partial bool QuestionDismissed { get; set; }

    [ObservableProperty]
    public partial string QuestionChosenAnswer { get; set; } = string.Empty;

    /// <summary>Picked by the user to count as the context of the next prompt.</summary>
    [ObservableProperty]
    public partial bool IsSelectedForContext { get; set; }

    public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    public string? Provider { get; set; }
    public string? Model { get; set; }
    public ObservableCollection<UnifiedDiffChunk> DiffChunks { get; } = new();

    /// <summary>The answer typed into the question card, before it is sent.</summary>
    [ObservableProperty]
    public partial string QuestionAnswerText { get; set; } = string.Empty;

    /// <summary>True while a path repair works on this message.</summary>
    [ObservableProperty]
    public partial bool IsRepairInFlight { get; set; }
}
