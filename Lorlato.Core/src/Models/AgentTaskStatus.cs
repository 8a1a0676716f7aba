/*
 * Lifecycle states of an agent task, including a rolled-back state.
 */
namespace Lorlato.Core.Models;

public enum AgentTaskStatus
{
    Pending,
    Running,
    Completed,
    Failed,
    RolledBack
}
