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
    public ChatMessage()
    {
        // The checklist's visibility and count follow its steps and their status.
        Tasks.CollectionChanged += (_, e) =>
        {
            foreach (var step in e.NewItems?.OfType<ChatTaskItem>() ?? [])
            {
                step.PropertyChanged += (_, _) => OnPropertyChanged(nameof(TaskProgressText));
            }

            OnPropertyChanged(nameof(HasTasks));
            OnPropertyChanged(nameof(TaskProgressText));
        };
    }

    public ChatRole Role { get; set; }

    public bool IsUser => Role == ChatRole.User;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Segments))]
    public partial string Content { get; set; } = string.Empty;

    /// <summary>The content as text, code and image pieces, parsed again as it streams in.</summary>
    public IReadOnlyList<ChatSegment> Segments => ChatContentParser.Parse(Content);

    [ObservableProperty]
    public partial string? ThinkingContent { get; set; }

    [ObservableProperty]
    public partial AgentQuestion? Question { get; set; }

    [ObservableProperty]
    public partial bool QuestionDismissed { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(QuestionStatusText))]
    public partial string QuestionChosenAnswer { get; set; } = string.Empty;

    /// <summary>What became of the question card once it is dismissed.</summary>
    public string QuestionStatusText => QuestionChosenAnswer.Length > 0 ? $"Answered: {QuestionChosenAnswer}" : "Skipped";

    /// <summary>Picked by the user to count as the context of the next prompt.</summary>
    [ObservableProperty]
    public partial bool IsSelectedForContext { get; set; }

    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>Known once the reply has streamed.</summary>
    [ObservableProperty]
    public partial string? Provider { get; set; }

    [ObservableProperty]
    public partial string? Model { get; set; }

    public ObservableCollection<UnifiedDiffChunk> DiffChunks { get; } = new();

    /// <summary>The agent's steps for this reply; the checklist shows while there are any.</summary>
    public ObservableCollection<ChatTaskItem> Tasks { get; } = new();
    public bool HasTasks => Tasks.Count > 0;
    public string TaskProgressText => $"{Tasks.Count(t => t.IsDone)}/{Tasks.Count}";

    /// <summary>True while a remote session waits for the user to approve a tool call of this message.</summary>
    public bool HasPendingRemoteApproval { get; set; }

    /// <summary>What the approval card shows of that tool call (the App's PendingRemoteApproval).</summary>
    public object? PendingRemoteApproval { get; set; }

    /// <summary>The answer typed into the question card, before it is sent.</summary>
    [ObservableProperty]
    public partial string QuestionAnswerText { get; set; } = string.Empty;

    /// <summary>True while a path repair works on this message.</summary>
    [ObservableProperty]
    public partial bool IsRepairInFlight { get; set; }
}
