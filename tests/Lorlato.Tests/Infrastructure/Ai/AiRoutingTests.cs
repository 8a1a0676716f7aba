/*
 * Runs HybridAiRouter against AiProviderServer, a provider inside the test process that records
 * each JSON request. As the assertions show, it answers "You said:" followed by the prompt, and
 * sends a separate thinking stream when reasoning is on. ChatAsync does the two router steps in
 * order: RouteRequestAsync picks the ranked candidate tiers, then StreamResponseAsync streams
 * tokens from the first tier that answers. The tests cover streaming, fallback between tiers,
 * routing profiles, a pinned model, the prompt optimiser and the sub-agent task graph, each with a
 * new provider and router.
 */
using System.Net;
using System.Net.Sockets;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Routing;
using Lorlato.Infrastructure.Services;
using Lorlato.Stubs.AiProvider;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Ai;

public sealed class AiRoutingTests : IDisposable
{
    private readonly AiProviderServer _provider = new();
    private readonly HybridAiRouter _router = new(new HttpClient());

    /// <summary>
    /// Only the optimiser and orchestrator tests, which pass no options of their own, use this Stub
    /// tier; its model is checked as "stub-model".
    /// </summary>
    public AiRoutingTests() =>
        _router.Configuration.Tiers.Add(new FallbackTierDto { ProviderName = "Stub", Model = "stub-model", BaseUrl = _provider.BaseUrl });

    public void Dispose() => _provider.Dispose();

    /// <summary>
    /// Each tier's model name is its provider name followed by "-model".
    /// </summary>
    private RouteCandidate Tier(string name, string baseUrl, bool isLocal = true, decimal cost = 0) =>
        new() { ProviderName = name, Model = name + "-model", BaseUrl = baseUrl, IsLocal = isLocal, PromptCostPerMillion = cost };

    /// <summary>
    /// Binding to port 0 lets the OS pick a free port, and stopping the listener leaves nothing
    /// there, so a request to this URL fails to connect.
    /// </summary>
    private static string ClosedPortUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://localhost:{port}/v1";
    }

    /// <summary>
    /// Tokens are sorted into two strings by IsThinking, which keeps the reasoning text apart from
    /// the answer.
    /// </summary>
    private async Task<(string Thinking, string Answer, AiRouteDecision Decision)> ChatAsync(AiPromptRequest request, AiRouterOptions options)
    {
        var decision = await _router.RouteRequestAsync(request, options);
        string thinking = "", answer = "";
        await foreach (var token in _router.StreamResponseAsync(request, decision))
        {
            if (token.IsThinking) thinking += token.Content;
            else answer += token.Content;
        }

        return (thinking, answer, decision);
    }

    [Fact]
    public async Task Streams_the_thinking_part_apart_from_the_answer()
    {
        // The request has a system prompt, a compacted context, one history message and
        // high-effort reasoning.
        var request = new AiPromptRequest
        {
            UserPrompt = "rename Foo to Bar",
            SystemPrompt = "You are Lorlato AI — and nothing else.",
            CompactedContext = "class Foo {}",
            History = [new ChatMessage { Role = ChatRole.User, Content = "earlier" }],
            Reasoning = new ReasoningSetting { Thinking = ThinkingMode.On, Effort = ReasoningEffort.High },
        };

        var (thinking, answer, decision) = await ChatAsync(request, new AiRouterOptions { Tiers = [Tier("Local", _provider.BaseUrl)] });

        // The reasoning effort reaches the provider, whose thinking text names "high".
        Assert.Equal("Thinking (high) about: rename Foo to Bar", thinking);
        Assert.Equal("You said: rename Foo to Bar", answer);
        Assert.Equal(("Local", "Local-model"), (decision.SelectedProvider, decision.SelectedModel));
        var sent = _provider.Requests.Single();
        Assert.True((bool)sent["stream"]!);
        Assert.Contains("class Foo {}", (string)sent["messages"]![0]!["content"]!);
        // Three messages are sent, with the compacted context in the first, so the context does
        // not get a message of its own.
        Assert.Equal(3, sent["messages"]!.AsArray().Count);
    }

    [Fact]
    public async Task Falls_back_to_the_next_tier_when_the_first_fails_and_reports_all_failures()
    {
        // The first tier points at the closed port, so its failure sends the request on to the
        // second tier.
        var options = new AiRouterOptions { Tiers = [Tier("Down", ClosedPortUrl()), Tier("Up", _provider.BaseUrl)] };

        var (thinking, answer, decision) = await ChatAsync(new AiPromptRequest { UserPrompt = "hi" }, options);

        Assert.Equal("", thinking);
        Assert.Equal("You said: hi", answer);
        Assert.Equal(("Up", "Up-model"), (decision.SelectedProvider, decision.SelectedModel));

        options.Tiers = [Tier("Down", ClosedPortUrl())];
        // With no tier left that works, the error names the tier that failed.
        var error = await Assert.ThrowsAsync<HttpRequestException>(() => ChatAsync(new AiPromptRequest { UserPrompt = "hi" }, options));
        Assert.Contains("Down", error.Message);
    }

    [Fact]
    public async Task Profiles_choose_local_only_or_the_cheapest_and_a_pinned_model_goes_first()
    {
        var cloud = Tier("Cloud", "https://api.example.invalid/v1", isLocal: false, cost: 0.1m);
        var local = Tier("Local", _provider.BaseUrl, cost: 2m);
        var request = new AiPromptRequest { UserPrompt = "x" };

        // LocalGpuOnly drops tiers that are not local and throws when none are left.
        var localOnly = await _router.RouteRequestAsync(request, new AiRouterOptions { Profile = AiRouterProfile.LocalGpuOnly, Tiers = [cloud, local] });
        Assert.Equal(["Local"], localOnly.Candidates.Select(c => c.ProviderName));
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            _router.RouteRequestAsync(request, new AiRouterOptions { Profile = AiRouterProfile.LocalGpuOnly, Tiers = [cloud] }));

        // The cheapest profile ranks tiers by prompt cost, so Cloud at 0.1 comes before Local at
        // 2.
        var cheapest = await _router.RouteRequestAsync(request, new AiRouterOptions { Profile = AiRouterProfile.CheapestFromTheBest, Tiers = [local, cloud] });
        Assert.Equal(["Cloud", "Local"], cheapest.Candidates.Select(c => c.ProviderName));

        // The pinned endpoint matches Local's URL despite the trailing slash. That tier moves to
        // the front with its model replaced by "big", and the rest keep their own models.
        var pinned = await _router.RouteRequestAsync(request, new AiRouterOptions { Tiers = [cloud, local], ForcedModel = "big", ForcedEndpoint = _provider.BaseUrl + "/" });
        Assert.Equal([("Local", "big"), ("Cloud", "Cloud-model")], pinned.Candidates.Select(c => (c.ProviderName, c.Model)));
    }

    [Fact]
    public async Task Optimised_prompt_comes_back_as_a_diff_against_the_draft()
    {
        var chunk = await new PromptOptimizerService(_router).OptimizePromptAsync("fix bug\nquick");

        // The stub echoes the draft with "You said: " before its first line. Only that line
        // changes, yet the hunk shows both lines removed and both added.
        Assert.Equal(["-fix bug", "-quick", "+You said: fix bug", "+quick"], chunk.Lines.Select(l => l.Prefix + l.Content));
        Assert.Equal("@@ -1,2 +1,2 @@", chunk.Header);
        Assert.Equal("stub-model", (string)_provider.Requests.Single()["model"]!);
    }

    [Fact]
    public async Task Dag_runs_tasks_in_dependency_order_with_their_outputs_and_diffs()
    {
        var orchestrator = new SubAgentOrchestrator(_router, new DiffApplierService());
        var events = new List<(string, AgentTaskStatus)>();
        orchestrator.TaskUpdated += t => { lock (events) events.Add((t.AssignedRole.ToString(), t.Status)); };
        // Planning yields three tasks, Architect, Coder and Tester, and the list is reversed so
        // that the order they run in must come from their dependencies.
        var planned = await orchestrator.PlanTasksAsync("add a greeting\n```diff\n--- a/g.txt\n+++ b/g.txt\n@@ -1 +1 @@\n-hi\n+hello\n```");
        var tasks = planned.Reverse().ToList();
        // The orphan depends on an id that exists nowhere, and the events show its role defaulting
        // to Coder.
        var orphan = new AgentTask { DependsOnTaskIds = ["missing"] };

        await orchestrator.ExecuteDagAsync([.. tasks, orphan]);

        // Each task reports Running and then Completed only after the one it depends on, and the
        // orphan fails last without running.
        Assert.Equal(
            [("Architect", AgentTaskStatus.Running), ("Architect", AgentTaskStatus.Completed), ("Coder", AgentTaskStatus.Running),
             ("Coder", AgentTaskStatus.Completed), ("Tester", AgentTaskStatus.Running), ("Tester", AgentTaskStatus.Completed),
             ("Coder", AgentTaskStatus.Failed)],
            events);
        // The Coder task picks up the diff for g.txt, which reaches its answer because the stub
        // echoes the prompt.
        Assert.Equal("g.txt", planned[1].GeneratedDiffs.Single().TargetFilePath);
        // The third request sent carries an earlier echoed answer in its first message, so task
        // outputs are fed to the tasks that follow.
        Assert.Contains("You said: add a greeting", (string)_provider.Requests[2]["messages"]![0]!["content"]!);
        Assert.Equal("A dependency failed or is missing.", orphan.ErrorMessage);
    }
}
