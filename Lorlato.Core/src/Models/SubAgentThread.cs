namespace Lorlato.Core.Models;

/// <summary>
/// A nested sub-agent conversation with its own messages and tasks.
/// </summary>
public class SubAgentThread
{
    public string ThreadId { get; set; } = Guid.NewGuid().ToString("N");
    public AgentRole Role { get; set; }
    public string Name { get; set; } = string.Empty;
    public List<ChatMessage> Messages { get; set; } = [];

    /// <summary>Whether this thread is shown expanded.</summary>
    public bool IsExpanded { get; set; }
    /// <summary>
    /// Tasks here belong to this thread. Any DependsOnTaskIds links across threads are not checked.
    /// </summary>
    public List<AgentTask> Tasks { get; set; } = [];
}
