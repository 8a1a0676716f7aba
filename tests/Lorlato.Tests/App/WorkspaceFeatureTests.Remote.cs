/*
 * Drives a workspace's remote-session commands against a SessionServerStandIn on the shared
 * fixture. The tests pair through a link or through a URL, token and name, place a new
 * conversation on the paired server, then prompt it, approve or reject tool runs, answer
 * questions, detach and reattach. Most tests reach a connected session through
 * PlacedOnServerAsync, which pairs first, then turns on server placement, then starts the
 * conversation. Chat contents arrive asynchronously, so assertions on them are polled through
 * Until rather than read once.
 */
using Lorlato.App.ViewModels;
using Lorlato.Core.Models;
using Lorlato.Stubs.AiProvider;
using Lorlato.Stubs.SessionServer;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// Remote sessions (WorkspaceViewModel.Remote, DesktopRemoteSession, the client of 001) against the
/// session-server stand-in, on the same fixture.
/// </summary>
public sealed partial class WorkspaceFeatureTests
{
    /// <summary>The chat is rebuilt from the receive loop meanwhile, so a read that meets it half-way counts as not yet.</summary>
    private static Task Until(Func<bool> condition) => WaitUntil(() =>
    {
        // Only InvalidOperationException and ArgumentException count as "not yet".
        // ArgumentOutOfRangeException from an index such as ChatMessages[1] derives from
        // ArgumentException, so a list that is still short is covered too. Any other exception
        // still fails the wait.
        try { return condition(); }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException) { return false; }
    });

    /// <summary>A workspace paired with the server through its link, whose new session is placed on it.</summary>
    private async Task<WorkspaceViewModel> PlacedOnServerAsync(string link, string folder)
    {
        var vm = await OpenAsync(Start(), NewFolder(folder));
        vm.NewServerUrl = link;
        // Pairing is awaited so that ActiveServer is set before server placement is switched on
        // and the conversation is started.
        await vm.PairServerCommand.ExecuteAsync(null);
        vm.UseServerPlacement = true;
        vm.StartNewConversationCommand.Execute(null);
        // Returns only once the remote session reports connected, so callers can prompt straight
        // away.
        await WaitUntil(() => vm.RemoteSession?.IsConnected == true);
        return vm;
    }

    [Fact]
    public async Task Paired_server_is_kept_for_the_next_start_until_it_is_unpaired()
    {
        using var server = new SessionServerStandIn("secret");
        var vm = await OpenAsync(Start(), NewFolder("pair"));
        vm.NewServerUrl = server.PairingLink("lab");
        await vm.PairServerCommand.ExecuteAsync(null);
        // The server's name comes from the label passed to PairingLink, and the status text
        // repeats it.
        Assert.Equal(("lab", "Paired with lab."), (vm.ActiveServer!.Name, vm.ServerStatusText));
        Assert.StartsWith("lorlato://pair?url=http%3A%2F%2F127.0.0.1", vm.PairingLink);

        // A second open of the same root reads back the saved pairing, with its URL and token, and
        // makes it the active server again.
        var next = await OpenAsync(Start(), vm.Workspace!.RootPath);
        var kept = Assert.Single(next.PairedServers);
        Assert.Equal((server.BaseUrl, "secret"), (kept.ServerUrl, kept.Token));
        Assert.Same(kept, next.ActiveServer);

        // Unpairing clears ActiveServer and removes the saved pairing, as the third open of the
        // same root shows.
        await next.UnpairServerCommand.ExecuteAsync(kept);
        Assert.Null(next.ActiveServer);
        Assert.Empty((await OpenAsync(Start(), vm.Workspace.RootPath)).PairedServers);
    }

    [Fact]
    public async Task Pairing_with_a_wrong_token_shows_the_refusal_and_pairs_nothing()
    {
        using var server = new SessionServerStandIn("secret");
        var vm = await OpenAsync(Start(), NewFolder("refused"));
        (vm.NewServerUrl, vm.NewServerToken, vm.NewServerName) = (server.BaseUrl, "guess", "lab");
        await vm.PairServerCommand.ExecuteAsync(null);

        // The status text starts with the chosen name and carries the server's 401 refusal, and
        // nothing is added to PairedServers.
        Assert.StartsWith("lab refused the pairing: The server returned status code '401'", vm.ServerStatusText);
        Assert.Empty(vm.PairedServers);
    }

    [Fact]
    public async Task Prompt_on_a_server_placed_session_streams_the_reply_into_the_chat()
    {
        using var ai = new AiProviderServer();
        // The session server is given the AI provider's URL, so prompts are forwarded to it and
        // ai.Requests records what arrived.
        using var server = new SessionServerStandIn("secret", ai.BaseUrl);
        var vm = await PlacedOnServerAsync(server.PairingLink("lab"), "placed");
        Assert.Equal(("SERVER", "Hosted on lab — reachable remotely"), (vm.PlacementBadge, vm.SessionStatusLine));

        vm.InputPrompt = "hello server";
        await vm.SendPromptCommand.ExecuteAsync(null);
        // Polls until thinking has stopped and the second message holds the whole echoed reply. A
        // partly streamed reply does not match yet.
        await Until(() => !vm.IsThinking && vm.ChatMessages.Count == 2 && vm.ChatMessages[1].Content == "You said: hello server");
        Assert.Equal(ChatRole.User, vm.ChatMessages[0].Role);
        // There is exactly one provider request, and its first message content is the user's
        // prompt, which shows that the prompt travelled through the server to the provider.
        Assert.Equal("hello server", Assert.Single(ai.Requests)["messages"]![0]!["content"]!.GetValue<string>());
    }

    [Fact]
    public async Task Tool_run_waits_on_the_approval_card_and_its_answer_decides_the_reply()
    {
        using var server = new SessionServerStandIn("secret");
        var vm = await PlacedOnServerAsync(server.PairingLink("lab"), "approval");
        // The same session runs the prompt twice, once approving and once rejecting, and each
        // answer is paired with the final reply it should produce.
        foreach (var (approve, reply) in new[] { (true, "Approved: `make` goes ahead as asked."), (false, "Rejected: `make` was not run.") })
        {
            vm.InputPrompt = "run make";
            await vm.SendPromptCommand.ExecuteAsync(null);
            await Until(() => vm.ChatMessages.Any(m => m.HasPendingRemoteApproval));
            // Single throws if more than one message holds a pending card, so at most one approval
            // may be pending at a time.
            var card = (PendingRemoteApproval)vm.ChatMessages.Single(m => m.HasPendingRemoteApproval).PendingRemoteApproval!;
            Assert.Equal(("shell", "make"), (card.ToolName, card.CommandSummary));

            // The command is called with a null argument and acts on the approval that is
            // currently pending.
            await (approve ? vm.ApproveRemoteToolCallCommand : vm.RejectRemoteToolCallCommand).ExecuteAsync(null);
            await Until(() => !vm.IsThinking && vm.ChatMessages[^1].Content == reply);
            // Answering clears the card, so the next iteration waits for a new card instead of
            // finding this one.
            Assert.DoesNotContain(vm.ChatMessages, m => m.HasPendingRemoteApproval);
        }
    }

    [Fact]
    public async Task Detached_session_is_listed_in_history_and_opens_by_attaching()
    {
        using var server = new SessionServerStandIn("secret");
        // The URL names the socket endpoint; the session list is read from its base.
        var vm = await PlacedOnServerAsync(server.PairingLink("lab").Replace("&token", "%2Fws&token"), "history");
        vm.InputPrompt = "keep this";
        await vm.SendPromptCommand.ExecuteAsync(null);
        await Until(() => !vm.IsThinking && vm.ChatMessages.Count == 2 && vm.ChatMessages[1].Content == "You said: keep this");

        // Detaching drops RemoteSession but keeps the conversation in history. Its title joins the
        // first prompt, the placement and the server name, and it keeps both messages.
        await vm.DetachRemoteSessionCommand.ExecuteAsync(null);
        Assert.Null(vm.RemoteSession);
        var item = Assert.Single(vm.ConversationHistory);
        Assert.Equal(("keep this · Server · lab", 2), (item.Title, item.MessageCount));

        // Loading the history item reattaches to the session on the server, and its messages
        // arrive asynchronously, so the test waits for two of them.
        vm.LoadConversationSessionCommand.Execute(item);
        await Until(() => vm.ChatMessages.Count == 2);
        Assert.Equal(["keep this", "You said: keep this"], vm.ChatMessages.Select(m => m.Content));
    }

    [Fact]
    public async Task Server_question_numbers_its_options_reads_back_the_label_and_detaching_while_a_reply_streams_leaves_the_session_idle()
    {
        using var server = new SessionServerStandIn("secret");
        var vm = await PlacedOnServerAsync(server.PairingLink("lab"), "question");
        vm.InputPrompt = "tea or coffee?";
        await vm.SendPromptCommand.ExecuteAsync(null);
        // Waits until the last message carries the question the server asked.
        await Until(() => vm.ChatMessages[^1].Question is not null);
        var options = vm.ChatMessages[^1].Question!.Options;
        // Option indexes start at 1, so the first option is 1 and the second is 2.
        Assert.Equal([(1, "tea"), (2, "coffee")], options.Select(o => (o.Index, o.Title)));

        // options[1] is the second option, index 2, so the label read back in the reply and the
        // status is coffee.
        await vm.AnswerQuestionCommand.ExecuteAsync(options[1]);
        await Until(() => !vm.IsThinking && vm.ChatMessages[^1].Content == "You chose coffee.");
        // The reply is now the last message, and the question message is second to last, recording
        // the chosen label.
        Assert.Equal("Answered: coffee", vm.ChatMessages[^2].QuestionStatusText);

        // The stand-in restates a prompt a word at a time.
        vm.InputPrompt = string.Concat(Enumerable.Repeat("word ", 100));
        // A 100-word prompt restated word by word keeps the reply streaming long enough to detach
        // while the activity is Writing.
        await vm.SendPromptCommand.ExecuteAsync(null);
        await Until(() => vm.CurrentActivity == AgentActivity.Writing);
        // Detaching mid-stream has to reset the activity to Idle and the status to Ready, not
        // leave them at Writing.
        await vm.DetachRemoteSessionCommand.ExecuteAsync(null);
        Assert.Equal((AgentActivity.Idle, "Ready"), (vm.CurrentActivity, vm.ThinkingStatus));
    }
}
