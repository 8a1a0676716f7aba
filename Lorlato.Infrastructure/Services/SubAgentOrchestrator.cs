using System.Text;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Services;

/// <summary>
/// Plans a goal as a chain of role tasks and runs task graphs in dependency order, each task one
/// model call through the router with its role's system prompt and its dependencies' output as
/// context.
/// </summary>
public sealed class SubAgentOrchestrator : ISubAgentOrchestrator
{
    private static readonly Dictionary<DagPipelineMode, AgentRole[]> RolesByMode = new()
    {
        [DagPipelineMode.FullAutonomous] = [AgentRole.Architect, AgentRole.ContextPlanner, AgentRole.Coder, AgentRole.StaticAnalyzer, AgentRole.Tester, AgentRole.SecurityAuditor, AgentRole.DocSynthesizer, AgentRole.GitStager],
        [DagPipelineMode.StandardEngineering] = [AgentRole.Architect, AgentRole.Coder, AgentRole.Tester],
        [DagPipelineMode.FastPatch] = [AgentRole.Coder],
        [DagPipelineMode.SecurityAndCompliance] = [AgentRole.Coder, AgentRole.StaticAnalyzer, AgentRole.SecurityAuditor],
        [DagPipelineMode.DocumentationAndTests] = [AgentRole.Tester, AgentRole.DocSynthesizer],
        [DagPipelineMode.Debugger] = [AgentRole.Debugger, AgentRole.Coder, AgentRole.Tester],
    };

    private readonly IAiRouter _router;
    private readonly IDiffApplierService _diffApplier;
    private CancellationTokenSource? _run;

    public SubAgentOrchestrator(IAiRouter router, IDiffApplierService diffApplier)
    {
        _router = router;
        _diffApplier = diffApplier;
    }

    public event Action<AgentTask>? TaskUpdated;

    /// <summary>
    /// The system prompt of a task; the App sets it to <c>WorkspaceHelpers.BuildRoleSystemPrompt</c>.
    /// </summary>
    public Func<AgentTask, string> SystemPromptFor { get; set; } =
        task => $"You are the {task.AssignedRole} sub-agent. Complete the task precisely and concisely.";

    /// <summary>
    /// The router options of a task; the App sets it to <c>WorkspaceHelpers.BuildTaskRouterOptions</c>.
    /// Empty tiers use the router's saved chain.
    /// </summary>
    public Func<AgentTask, AiRouterOptions> RouterOptionsFor { get; set; } = _ => new AiRouterOptions();

    /// <summary>
    /// Told of each task's answered model call (its answer is the last of its logs), before the task
    /// completes; the App logs the call as it logs the chat's.
    /// </summary>
    public Func<AgentTask, AiRouteDecision, Task> TaskAnswered { get; set; } = (_, _) => Task.CompletedTask;

    public Task<IReadOnlyList<AgentTask>> PlanTasksAsync(string prompt, DagPipelineMode mode = DagPipelineMode.StandardEngineering, CancellationToken cancellationToken = default)
    {
        var tasks = new List<AgentTask>();
        foreach (var role in RolesByMode.GetValueOrDefault(mode, [AgentRole.Coder]))
        {
            tasks.Add(new AgentTask
            {
                Title = $"{role}: {(prompt.Length <= 40 ? prompt : prompt[..40].TrimEnd() + "…")}",
                Description = prompt,
                AssignedRole = role,
                DependsOnTaskIds = tasks.Count > 0 ? [tasks[^1].Id] : [],
            });
        }

        return Task.FromResult<IReadOnlyList<AgentTask>>(tasks);
    }

    /// <summary>
    /// Runs every task whose dependencies have completed, in waves; a task whose dependency failed
    /// or is not in the graph fails without a model call.
    /// </summary>
    public async Task ExecuteDagAsync(IEnumerable<AgentTask> tasks, CancellationToken cancellationToken = default)
    {
        var all = tasks.ToList();
        using var run = _run = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var pending = all.Where(t => t.Status == AgentTaskStatus.Pending).ToList();
        while (pending.Count > 0)
        {
            var ready = pending.Where(t => t.DependsOnTaskIds.All(id => all.Any(d => d.Id == id && d.IsCompleted))).ToList();
            if (ready.Count == 0 || run.IsCancellationRequested)
            {
                foreach (var task in pending)
                    Finish(task, AgentTaskStatus.Failed, run.IsCancellationRequested ? "Cancelled." : "A dependency failed or is missing.");
                return;
            }

            await Task.WhenAll(ready.Select(task => RunTaskAsync(task, all, run.Token)));
            pending.RemoveAll(ready.Contains);
        }
    }

    public Task CancelExecutionAsync()
    {
        try { _run?.Cancel(); }
        catch (ObjectDisposedException) { }
        return Task.CompletedTask;
    }

    private async Task RunTaskAsync(AgentTask task, List<AgentTask> all, CancellationToken cancellationToken)
    {
        task.Status = AgentTaskStatus.Running;
        task.StartedAt = DateTime.UtcNow;
        TaskUpdated?.Invoke(task);
        try
        {
            var request = new AiPromptRequest
            {
                SystemPrompt = SystemPromptFor(task),
                UserPrompt = task.Description,
                CompactedContext = string.Join("\n\n", all.Where(d => task.DependsOnTaskIds.Contains(d.Id))
                    .Select(d => $"### {d.Title}\n{d.ExecutionLogs.LastOrDefault()}")),
            };
            var decision = await _router.RouteRequestAsync(request, RouterOptionsFor(task), cancellationToken);
            var answer = new StringBuilder();
            await foreach (var token in _router.StreamResponseAsync(request, decision, cancellationToken))
            {
                if (!token.IsThinking)
                    answer.Append(token.Content);
            }

            task.ExecutionLogs.Add(answer.ToString());
            task.GeneratedDiffs.AddRange(_diffApplier.ParseDiffs(answer.ToString()));
            await TaskAnswered(task, decision);
            Finish(task, AgentTaskStatus.Completed, null);
        }
        catch (Exception ex)
        {
            Finish(task, AgentTaskStatus.Failed, ex is OperationCanceledException ? "Cancelled." : ex.Message);
        }
    }

    private void Finish(AgentTask task, AgentTaskStatus status, string? error)
    {
        task.Status = status;
        task.ErrorMessage = error;
        task.FinishedAt = DateTime.UtcNow;
        TaskUpdated?.Invoke(task);
    }
}
