/*
 * Tests drive the chat pipeline of WorkspaceViewModel against a local AI server that echoes each
 * prompt, or against raw TCP listeners that accept and never answer. They also cover the panels
 * around it: context compaction and budget, git changes, MCP servers, fallback tiers, credits and
 * role models. Each Start() builds a new service container, and OpenAsync resolves a view model
 * from it and initializes it on a folder. A second Start() over the same storage therefore acts as
 * a restart. Turns that must run side by side are driven inside an Avalonia headless session, and
 * WaitUntil polls for their end.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Lorlato.App.ViewModels;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Services;
using Lorlato.Stubs.AiProvider;
using Lorlato.Tests.Infrastructure.McpAndPlugins;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// The prompt pipeline and the commands around it (WorkspaceViewModel.GitAndAiCommands and .ChatPipeline), on the same
/// fixture, with the AI provider stand-in as the one fallback tier.
/// </summary>
public sealed partial class WorkspaceFeatureTests
{
    /// <summary>
    /// This polls every 50 ms. After 30 seconds the token cancels Task.Delay, which throws
    /// OperationCanceledException, so a condition that never holds fails the test instead of
    /// hanging it.
    /// </summary>
    private static async Task WaitUntil(Func<bool> condition)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        while (!condition()) await Task.Delay(50, timeout.Token);
    }

    /// <summary>
    /// Every later check goes through this view model and the provider it came from, so services
    /// resolved from the same provider see the same state.
    /// </summary>
    private static async Task<WorkspaceViewModel> OpenAsync(ServiceProvider provider, string folder)
    {
        var viewModel = provider.GetRequiredService<WorkspaceViewModel>();
        await viewModel.InitializeWorkspaceAsync(folder);
        return viewModel;
    }

    /// <summary>A started view model on the folder whose only tier is the stand-in.</summary>
    private async Task<WorkspaceViewModel> ChatAsync(AiProviderServer ai, string folder)
    {
        var viewModel = await OpenAsync(Start(), folder);
        // The only fallback tier is an OpenAI-style tier at the local AI server's base URL, so
        // every turn reaches that server.
        viewModel.FallbackTiers.Add(new FallbackTierItem { ProviderName = "OpenAI", Model = "gpt-4o", BaseUrl = ai.BaseUrl });
        return viewModel;
    }

    [Fact]
    public async Task Prompt_streams_answer_and_thinking_into_the_chat_is_saved_and_counted_in_usage()
    {
        using var ai = new AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("chat"));
        vm.SelectedThinkingMode = ThinkingMode.On;

        // A blank prompt starts no turn.
        vm.InputPrompt = "   ";
        // A whitespace-only prompt is ignored: no message is added and no request is sent.
        await vm.SendPromptCommand.ExecuteAsync(null);
        Assert.Empty(vm.ChatMessages);
        Assert.Empty(ai.Requests);

        vm.InputPrompt = "rename Foo";
        await vm.SendPromptCommand.ExecuteAsync(null);

        // The input box is cleared once the prompt is sent.
        Assert.Equal(string.Empty, vm.InputPrompt);
        Assert.Equal([ChatRole.User, ChatRole.Assistant], vm.ChatMessages.Select(m => m.Role));
        var answer = vm.ChatMessages[1];
        // The local server echoes the prompt as the answer. With thinking On, it reports a
        // "medium" thinking level over the same prompt.
        Assert.Equal("You said: rename Foo", answer.Content);
        Assert.Equal("Thinking (medium) about: rename Foo", answer.ThinkingContent);
        Assert.Equal(("OpenAI", "gpt-4o"), (answer.Provider, answer.Model));
        Assert.Equal((false, AgentActivity.Done), (vm.IsThinking, vm.CurrentActivity));

        // The finished turn is saved as one conversation session holding both messages.
        Assert.Equal(2, Assert.Single(vm.ConversationHistory).MessageCount);
        var call = Assert.Single(vm.ModelActivity);
        Assert.Equal(("OpenAI", "gpt-4o", "Local"), (call.Provider, call.Model, call.ExecutionMode));
        // Usage is grouped by provider, so one turn gives one OpenAI row with one call.
        Assert.Equal(("OpenAI", 1), (Assert.Single(vm.ProviderCosts).Name, vm.ProviderCosts[0].Calls));
    }

    [Fact]
    public async Task Prompt_sent_while_a_turn_runs_is_queued_and_sent_after_it_unless_sent_now()
    {
        using var ai = new AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("queue"));

        // Turns sent now run side by side, so they run on the UI thread, as in the program.
        // The session is left running: stopping its UI thread hangs the test host.
        var asked = await Avalonia.Headless.HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram)).Dispatch(async () =>
        {
            // The view model is used from inside the headless session's UI thread.
            vm.InputPrompt = "first";
            // The first turn is not awaited. It keeps running, so the next two sends are queued
            // instead of starting.
            var first = vm.SendPromptAsync();
            foreach (var queued in new[] { "second", "third" })
            {
                vm.InputPrompt = queued;
                // Awaiting a queued send returns once the prompt is queued, without waiting for
                // any turn.
                await vm.SendPromptAsync();
            }
            Assert.Equal(["second", "third"], vm.QueuedMessages.Select(m => m.Content));
            Assert.Equal(string.Empty, vm.InputPrompt);

            // Sent now, the third starts its turn while the first runs; the second waits for them.
            vm.SendQueuedMessageNowCommand.Execute(vm.QueuedMessages[1]);
            // QueuedMessages[1] was "third", so "second" stays queued while "third" starts next to
            // "first".
            Assert.Equal("second", Assert.Single(vm.QueuedMessages).Content);
            Assert.Equal(["first", "third"], vm.ChatMessages.Where(m => m.IsUser).Select(m => m.Content));

            await first;
            // Six messages are three prompts and three answers. A non-null Model on every answer
            // marks each one as finished.
            await WaitUntil(() => vm.ChatMessages.Count == 6 && vm.ChatMessages.All(m => m.IsUser || m.Model is not null));
            return vm.ChatMessages.Where(m => m.IsUser).Select(m => m.Content).ToList();
        }, CancellationToken.None);

        // User messages keep their start order: first, then third (sent now), then second (taken
        // from the queue).
        Assert.Equal(["first", "third", "second"], asked);
        // The answers are sorted before comparing because the side-by-side turns may finish in
        // either order.
        Assert.Equal(["You said: first", "You said: second", "You said: third"], vm.ChatMessages.Where(m => !m.IsUser).Select(m => m.Content).Order());
        Assert.Empty(vm.QueuedMessages);
    }

    /// <summary>A started view model on the folder whose only tier takes each request and never answers.</summary>
    private async Task<(WorkspaceViewModel, TcpListener)> SilentChatAsync(string folder)
    {
        // Port 0 lets the system pick a free port. The listener is never read from or written to,
        // so each request waits for a reply that does not come.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        var vm = await OpenAsync(Start(), NewFolder(folder));
        // The tier URL is built from the port the listener actually bound.
        vm.FallbackTiers.Add(new FallbackTierItem { ProviderName = "Silent", Model = "m", BaseUrl = $"http://localhost:{((IPEndPoint)silent.LocalEndpoint).Port}/v1" });
        return (vm, silent);
    }

    [Fact]
    public async Task Thinking_lasts_until_the_last_of_two_turns_sent_now_ends()
    {
        var (vm, silent) = await SilentChatAsync("two-turns");
        var thinking = await Avalonia.Headless.HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram)).Dispatch(async () =>
        {
            vm.InputPrompt = "first";
            var first = vm.SendPromptAsync();
            vm.InputPrompt = "second";
            await vm.SendPromptAsync();
            // Sending the queued prompt now puts two turns in flight at once, each with its own
            // connection.
            vm.SendQueuedMessageNowCommand.Execute(vm.QueuedMessages[0]);
            // Accepting two clients confirms that both turns have reached the provider before one
            // is cut.
            using var one = await silent.AcceptTcpClientAsync();
            using var other = await silent.AcceptTcpClientAsync();

            // One turn ends with its provider gone; the other still waits for its reply.
            one.Dispose();
            // The turn whose connection was closed ends with an execution error message in the
            // chat.
            await WaitUntil(() => vm.ChatMessages.Any(m => m.Content.StartsWith("[Execution error")));
            // The flag is read before Stop. It must still be true because the other turn is still
            // waiting for its reply.
            var stillThinking = vm.IsThinking;
            // Stop ends the remaining turn, and IsThinking then drops to false.
            vm.StopPromptCommand.Execute(null);
            await first;
            await WaitUntil(() => !vm.IsThinking);
            return stillThinking;
        }, CancellationToken.None);
        // The listener is stopped only after the headless dispatch returns.
        silent.Stop();

        Assert.True(thinking);
    }

    [Fact]
    public async Task Stop_before_the_reply_begins_ends_the_turn_without_an_error_or_an_empty_reply()
    {
        var (vm, silent) = await SilentChatAsync("stop");
        vm.InputPrompt = "hello";
        var turn = vm.SendPromptAsync();
        // Accepting the connection first makes Stop arrive after the request is sent but before
        // any reply bytes.
        using (await silent.AcceptTcpClientAsync())
        {
            vm.StopPromptCommand.Execute(null);
            await turn;
        }
        silent.Stop();

        // Only the user's prompt remains. Stopping adds neither an error message nor an empty
        // assistant message, and the activity returns to Idle.
        Assert.Equal("hello", Assert.Single(vm.ChatMessages).Content);
        Assert.Equal((false, AgentActivity.Idle), (vm.IsThinking, vm.CurrentActivity));
    }

    [Fact]
    public async Task Status_line_names_the_tier_that_answers_after_a_dead_one()
    {
        using var ai = new AiProviderServer();
        // Starting and then stopping a listener yields a port with nothing behind it, so the first
        // tier fails to connect.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        closed.Stop();
        var vm = await OpenAsync(Start(), NewFolder("dead-tier"));
        vm.FallbackTiers.Add(new FallbackTierItem { ProviderName = "DeadLocal", Model = "dead-model", BaseUrl = $"http://localhost:{((IPEndPoint)closed.LocalEndpoint).Port}/v1" });
        vm.FallbackTiers.Add(new FallbackTierItem { ProviderName = "OpenAI", Model = "gpt-4o", BaseUrl = ai.BaseUrl });
        var statuses = new List<string>();
        // Every ThinkingStatus value is recorded. The lock guards the list in case the event is
        // raised from more than one thread.
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(vm.ThinkingStatus)) lock (statuses) statuses.Add(vm.ThinkingStatus);
        };

        vm.InputPrompt = "hi";
        await vm.SendPromptCommand.ExecuteAsync(null);
        Assert.Equal("OpenAI", vm.ChatMessages[1].Provider);
        // Only the tier that actually streams is named. The dead first tier never shows as
        // streaming.
        Assert.Contains("Streaming from OpenAI (gpt-4o)...", statuses);
        Assert.DoesNotContain(statuses, s => s.StartsWith("Streaming from DeadLocal"));
    }

    [Fact]
    public async Task Auto_continue_chains_the_saved_number_of_steps_and_logs_them()
    {
        using var ai = new AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("continue"));
        vm.AutoContinue = true;
        // With a maximum of one step, the chat ends with four messages: the prompt, its answer,
        // the single continue prompt, and that prompt's answer.
        vm.AutoContinueMaxTurns = 1;
        vm.SaveAutoContinueConfigCommand.Execute(null);

        vm.InputPrompt = "build it";
        await vm.SendPromptCommand.ExecuteAsync(null);
        await WaitUntil(() => vm.ChatMessages.Count == 4 && !vm.IsThinking);

        // The continue prompt names its step as "1 of 1", and the activity log gets one matching
        // entry.
        Assert.StartsWith("Continue with the next feature (step 1 of 1)", vm.ChatMessages[2].Content);
        Assert.StartsWith("Step 1/1 queued", Assert.Single(vm.AutoContinueActivity).Description);
    }

    [Fact]
    public async Task Diff_in_the_answer_is_written_to_disk_under_auto_apply()
    {
        using var ai = new AiProviderServer();
        var folder = NewFolder("apply");
        File.WriteAllText(Path.Combine(folder, "a.txt"), "one\n");
        var vm = await ChatAsync(ai, folder);
        // Under AutoApply, a diff in the answer is written to disk without a confirmation step.
        vm.PermissionMode = PermissionMode.AutoApply;

        vm.InputPrompt = "change it\n```diff\n--- a/a.txt\n+++ b/a.txt\n@@ -1 +1 @@\n-one\n+two\n```";
        await vm.SendPromptCommand.ExecuteAsync(null);

        Assert.True(Assert.Single(vm.ChatMessages[1].DiffChunks).IsApplied);
        Assert.Equal("two\n", File.ReadAllText(Path.Combine(folder, "a.txt")));
    }

    [Fact]
    public async Task Copy_on_a_diff_chunk_card_gives_the_patch_as_written()
    {
        using var ai = new AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("copy"));
        vm.InputPrompt = "change it\n```diff\n--- a/a.txt\n+++ b/a.txt\n@@ -1 +1 @@\n-one\n+two\n```";
        await vm.SendPromptCommand.ExecuteAsync(null);
        var chunk = Assert.Single(vm.ChatMessages[1].DiffChunks);

        var copied = await Avalonia.Headless.HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram)).Dispatch(async () =>
        {
            // The diff control is bound to the chunk and shown in a headless window so its Copy
            // button exists in the visual tree.
            var window = new Avalonia.Controls.Window { Content = new Lorlato.App.Controls.TwoColorDiffControl { DataContext = chunk } };
            window.Show();
            // The only button whose content is "Copy" is clicked by raising its Click event
            // directly.
            Avalonia.VisualTree.VisualExtensions.GetVisualDescendants(window).OfType<Avalonia.Controls.Button>().Single(b => "Copy".Equals(b.Content))
                .RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Avalonia.Controls.Button.ClickEvent));
            return await Avalonia.Input.Platform.ClipboardExtensions.TryGetTextAsync(window.Clipboard!);
        }, CancellationToken.None);

        // Line endings are normalized because the clipboard text may use the platform's endings.
        // EndsWith allows the text before the hunk.
        Assert.EndsWith("@@ -1 +1 @@\n-one\n+two\n", copied!.ReplaceLineEndings("\n"));
    }

    [Fact]
    public async Task Question_block_in_the_answer_becomes_a_question_card_and_waits_for_the_user()
    {
        using var ai = new AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("question"));

        // The echoed answer carries a lorlato-question fence whose JSON gives the question and two
        // option titles.
        vm.InputPrompt = "pick\n```lorlato-question\n{\"question\":\"Which one?\",\"options\":[{\"title\":\"A\"},{\"title\":\"B\"}]}\n```";
        await vm.SendPromptCommand.ExecuteAsync(null);

        var answer = vm.ChatMessages[1];
        Assert.Equal("Which one?", answer.Question!.Question);
        Assert.Equal(["A", "B"], answer.Question.Options.Select(o => o.Title));
        // The fence is removed from the shown content, and the turn ends waiting for the user's
        // choice.
        Assert.DoesNotContain("lorlato-question", answer.Content);
        Assert.Equal(AgentActivity.WaitingForYou, vm.CurrentActivity);
    }

    [Fact]
    public async Task Saved_conversation_reloads_and_a_new_one_starts_empty()
    {
        var folder = NewFolder("history");
        var provider = Start();
        var workspace = await provider.GetRequiredService<IWorkspaceService>().OpenWorkspaceAsync(folder);
        // The session is saved through the workspace service before the view model starts, so
        // initialization lists it in the history.
        await provider.GetRequiredService<IWorkspaceService>().SaveConversationSessionAsync(workspace.Id,
            new ConversationSessionItem { Title = "earlier" },
            [new ChatMessage { Role = ChatRole.User, Content = "hi" },
             new ChatMessage { Role = ChatRole.Assistant, Content = "hello\n```diff\n--- a/a.txt\n+++ b/a.txt\n@@ -1 +1 @@\n-one\n+two\n```" }]);

        var vm = provider.GetRequiredService<WorkspaceViewModel>();
        await vm.InitializeWorkspaceAsync(folder);
        var session = Assert.Single(vm.ConversationHistory);
        vm.LoadConversationSessionCommand.Execute(session);
        await WaitUntil(() => vm.ChatMessages.Count == 2);
        // Only the first five characters are compared (fewer for "hi") because the reply continues
        // past "hello" with a diff fence.
        Assert.Equal(["hi", "hello"], vm.ChatMessages.Select(m => m.Content[..Math.Min(5, m.Content.Length)]));
        // The reply's diff chunk card is back, as the live reply had it.
        Assert.Equal(Path.Combine(folder, "a.txt"), Assert.Single(vm.ChatMessages[1].DiffChunks).TargetFilePath);

        // A new conversation clears the chat and deselects the loaded session.
        vm.StartNewConversationCommand.Execute(null);
        Assert.Empty(vm.ChatMessages);
        Assert.Null(vm.SelectedConversationSession);
    }

    [Fact]
    public async Task Context_files_are_compacted_into_the_preview_and_the_token_gauge()
    {
        var folder = NewFolder("compact");
        File.WriteAllText(Path.Combine(folder, "Calc.cs"), "public class Calc { public int Add(int a, int b) => a + b; }\n");
        var vm = await OpenAsync(Start(), folder);
        // The file is attached by path, so compaction reads it from disk.
        vm.AttachFilePathToContext(Path.Combine(folder, "Calc.cs"));

        vm.SetCompactorTypeCommand.Execute(CompactorType.Gitingest);
        // On-demand compaction fills the preview and summary, counts context tokens, and clears
        // the busy flag afterward.
        await vm.CompactContextNowCommand.ExecuteAsync(null);

        Assert.Contains("public int Add", vm.CompactedContextPreview);
        Assert.StartsWith("Gitingest:", vm.LastCompactionSummary);
        Assert.True(vm.TokenBudget.ContextTokens > 0);
        Assert.False(vm.IsCompactingContextNow);
    }

    [Fact]
    public async Task Context_budget_exports_the_engine_in_use_and_an_import_sets_the_gauge_and_holds_after_a_restart()
    {
        // Before any turn the gauge measures against the budget in force.
        Assert.EndsWith("/ 64,000 tokens", (await OpenAsync(Start(), NewFolder("gauge"))).ContextUsageSummary);
        var vm = NewViewModel();
        vm.SetCompactorTypeCommand.Execute(CompactorType.UniversalCtags);
        // The exported JSON names the compactor engine by its enum name.
        var budget = JsonSerializer.Deserialize<ContextBudgetConfiguration>(vm.ExportContextBudgetConfigJson())!;
        Assert.Equal("UniversalCtags", budget.CompactorEngine);

        budget.MaxContextTokens = 32000;
        budget.CompactorEngine = "Gitingest";
        // An import sets both the token limit, as the gauge shows, and the compactor type.
        vm.ImportContextBudgetConfigJson(JsonSerializer.Serialize(budget));
        Assert.EndsWith("/ 32,000 tokens", vm.ContextUsageSummary);
        Assert.Equal(CompactorType.Gitingest, vm.SelectedCompactorType);

        // Before restarting, this waits until the stored app setting holds the new limit, so the
        // fresh container reads 32000 instead of the default.
        await UntilAsync(async () => await _provider.GetRequiredService<IWorkspaceService>().LoadAppSettingAsync("context-budget-config") is { } saved
            && saved.Contains("32000"));
        var reopened = await OpenAsync(Start(), NewFolder("budget"));
        // A different folder still gets the imported values because the budget is kept as an app
        // setting, not per workspace.
        Assert.Equal((32000, CompactorType.Gitingest), (reopened.TokenBudget.Limit, reopened.SelectedCompactorType));
    }

    [Fact]
    public async Task Git_changes_are_staged_committed_and_discarded()
    {
        var folder = NewFolder("git");
        // The branch is named trunk. Git here is the test helper that runs the git command in the
        // folder.
        Git(folder, "init", "-q", "-b", "trunk");
        File.WriteAllText(Path.Combine(folder, "a.txt"), "a\n");
        Git(folder, "add", "a.txt");
        Git(folder, "commit", "-q", "-m", "first");
        // After the first commit, a.txt is modified and b.txt is untracked. Both appear as
        // unstaged changes.
        File.WriteAllText(Path.Combine(folder, "a.txt"), "changed\n");
        File.WriteAllText(Path.Combine(folder, "b.txt"), "b\n");
        var vm = await OpenAsync(Start(), folder);
        // The refresh fills the unstaged and staged lists.
        await vm.RefreshGitStatusAsync();

        await vm.SelectGitChangeCommand.ExecuteAsync(vm.UnstagedChanges.Single(c => c.FileName == "a.txt"));
        // Selecting a change shows the committed text against the working text.
        Assert.Equal(("a\n", "changed\n"), (vm.OriginalGitDiffContent, vm.ModifiedGitDiffContent));

        await vm.StageFileCommand.ExecuteAsync(vm.UnstagedChanges.Single(c => c.FileName == "b.txt"));
        Assert.Equal("b.txt", Assert.Single(vm.StagedChanges).FileName);
        vm.GitCommitMessage = "add b";
        await vm.CommitChangesCommand.ExecuteAsync(null);
        // The commit empties the staged list and clears the message box.
        Assert.Empty(vm.StagedChanges);
        Assert.Equal(string.Empty, vm.GitCommitMessage);

        // Discarding restores the committed content, so no unstaged changes remain.
        await vm.DiscardFileChangesCommand.ExecuteAsync(Assert.Single(vm.UnstagedChanges));
        Assert.Equal("a\n", File.ReadAllText(Path.Combine(folder, "a.txt")));
        Assert.Empty(vm.UnstagedChanges);
    }

    [Fact]
    public async Task Outside_mcp_server_on_stdio_is_installed_connected_and_its_tool_run()
    {
        var vm = NewViewModel();
        vm.NewMcpName = "t";
        // The custom server runs the test MCP script with python3 and talks over stdio.
        vm.NewMcpCommand = $"python3 {McpAndPluginTests.Script(McpAndPluginTests.McpServer)}";
        vm.InstallCustomMcpServerCommand.Execute(null);
        var card = Assert.Single(vm.McpServers);

        vm.ToggleMcpServerConnectionCommand.Execute(card);
        // The connection is made in the background, so the card's flag is polled.
        await WaitUntil(() => card.IsConnected);
        vm.SelectMcpServerCommand.Execute(card);
        // Selecting the card fills in its tool name, prefixed with the server name "t".
        Assert.Equal("t.shout", vm.McpTestToolName);
        vm.McpTestArguments = "{\"text\":\"hi\"}";
        await vm.TestSelectedMcpToolCommand.ExecuteAsync(null);
        // The script's shout tool upper-cases its text argument, so "hi" comes back as "HI".
        Assert.Equal("HI", vm.McpTestResult);

        vm.ToggleMcpServerConnectionCommand.Execute(card);
        await WaitUntil(() => !card.IsConnected);
        // Disconnecting leaves the card listed but with no tools.
        Assert.Equal(0, card.ToolCount);
    }

    [Fact]
    public async Task Fallback_tiers_added_moved_and_saved_are_read_back_after_a_restart()
    {
        var vm = NewViewModel();
        // The first tier takes the default provider and model, which the restart shows as OpenAI
        // with gpt-5.5.
        vm.AddFallbackTierCommand.Execute(null);
        vm.SelectedProvider = "Local";
        vm.SelectedModel = "small";
        vm.AddFallbackTierCommand.Execute(null);
        vm.FallbackTiers[1].BaseUrl = "http://127.0.0.1:11434/v1";
        // Moving tier 2 up puts Local first. Moving the now-top tier up changes nothing, and the
        // tier numbers are renumbered 1 and 2.
        vm.MoveTierUpCommand.Execute(vm.FallbackTiers[1]);
        vm.MoveTierUpCommand.Execute(vm.FallbackTiers[0]);
        Assert.Equal([("Local", 1), ("OpenAI", 2)], vm.FallbackTiers.Select(t => (t.ProviderName, t.TierNumber)));
        vm.SaveFallbackConfigCommand.Execute(null);

        var restarted = Start().GetRequiredService<WorkspaceViewModel>();
        // Only the active model is initialized, with no workspace. The first saved tier becomes
        // the active provider and model.
        await restarted.InitializeActiveModelAsync();
        Assert.Equal([("Local", "small", "http://127.0.0.1:11434/v1"), ("OpenAI", "gpt-5.5", "https://openrouter.ai/api/v1")],
            restarted.FallbackTiers.Select(t => (t.ProviderName, t.Model, t.BaseUrl)));
        Assert.Equal(("Local", "small"), (restarted.ActiveProviderName, restarted.ActiveModelName));
    }

    [Fact]
    public async Task Credit_added_to_a_provider_shows_on_its_spend_row_and_in_its_balance()
    {
        var provider = Start();
        // One model call costing $0.50 is logged before the view model opens, so it shows in the
        // spend row.
        await provider.GetRequiredService<IActivityLogService>().RecordAsync(
            new ActivityRecord { Kind = ActivityKind.ModelCall, Provider = "OpenAI", Model = "gpt-4o", CostUsd = 0.5m });
        var vm = await OpenAsync(provider, NewFolder("credit"));
        Assert.Equal(0.5m, Assert.Single(vm.ProviderCosts).CostUsd);

        vm.SelectedProvider = "OpenAI";
        // "12,5" is refused: the input stays in place and no credit is added.
        vm.ProviderCreditInput = "12,5";
        await vm.AddProviderCreditCommand.ExecuteAsync(null);
        Assert.Equal(("12,5", 0m), (vm.ProviderCreditInput, vm.ProviderCosts[0].CreditsUsd));

        vm.ProviderCreditInput = "12.5";
        await vm.AddProviderCreditCommand.ExecuteAsync(null);
        Assert.Equal(12.5m, vm.ProviderCosts[0].CreditsUsd);
        await vm.FetchLiveBalanceCommand.ExecuteAsync(null);
        // The balance is the credit minus the logged spend: 12.50 − 0.50 = 12.00.
        Assert.Contains("OpenAI: $12.00 left of $12.50 credit.", vm.SystemLogsText);
    }

    [Fact]
    public async Task Model_assigned_to_a_role_pins_its_sub_agent_tasks_and_is_kept()
    {
        var provider = Start();
        var vm = provider.GetRequiredService<WorkspaceViewModel>();
        var coder = vm.ModelAssignments.Single(a => a.RoleName == "Coder");
        // Beginning a pick on the Coder role makes the next AssignModelToMode apply the selected
        // model to that role and clear the pending pick.
        vm.BeginModelPickCommand.Execute(coder);
        vm.SelectedModel = "gpt-4o";
        vm.AssignModelToModeCommand.Execute(null);
        // One cycle step leaves the role's reasoning effort at Minimal.
        vm.CycleRoleReasoningEffortCommand.Execute(coder);

        Assert.Equal(("gpt-4o", "Minimal"), (coder.ModelName, coder.ReasoningSummary));
        Assert.Null(vm.PendingModelAssignment);
        var orchestrator = (SubAgentOrchestrator)provider.GetRequiredService<ISubAgentOrchestrator>();
        // A task for the Coder role gets router options with the role's model forced and its
        // reasoning effort set.
        var options = orchestrator.RouterOptionsFor(new AgentTask { AssignedRole = AgentRole.Coder });
        Assert.Equal(("gpt-4o", ReasoningEffort.Minimal), (options.ForcedModel, options.Reasoning!.Effort));

        // A fresh container on another folder still reports the Coder model, so the assignment was
        // saved.
        var restarted = await OpenAsync(Start(), NewFolder("roles"));
        Assert.Equal("gpt-4o", restarted.ModelAssignments.Single(a => a.RoleName == "Coder").ModelName);
    }
}
