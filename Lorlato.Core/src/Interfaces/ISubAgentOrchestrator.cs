/*
 * Plans agent tasks from a prompt under a pipeline mode, runs them as a DAG, reports each task
 * change through TaskUpdated, and can cancel.
 */
using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

public interface ISubAgentOrchestrator
{
    event Action<AgentTask> TaskUpdated;

    Task<IReadOnlyList<AgentTask>> PlanTasksAsync(string prompt, DagPipelineMode mode = DagPipelineMode.StandardEngineering, CancellationToken cancellationToken = default);
    Task ExecuteDagAsync(IEnumerable<AgentTask> tasks, CancellationToken cancellationToken = default);
    Task CancelExecutionAsync();
}
