/*
 * Checks how clients read a server's sessions. RemoteSessionListCodec parses the JSON session list
 * leniently, and ReconnectPolicy computes capped back-off delays and retry messages.
 * MobileSessionState folds a stream of SessionFrame values into chat rows and tracks the last
 * sequence, the session id and what the user still has to answer. DesktopRemoteRowMapper turns
 * those rows into chat messages, and RemoteHistoryMapper lists remote sessions among the history
 * items and recovers their ids.
 */
using Lorlato.Client;
using Lorlato.Client.Sessions;
using Lorlato.Core.Models;
using Lorlato.Server.Contracts;
using Xunit;

namespace Lorlato.Tests.Client;

public class RemoteSessionTests
{
    [Fact]
    public void Session_list_reads_camel_case_and_string_numbers_and_drops_rows_without_an_id()
    {
        // Keys are camel case and lastSequence arrives as a string, yet it parses to 42; the
        // second row has no id and is dropped.
        var list = RemoteSessionListCodec.Parse(
            """[{"id":"a","title":"Fix","lastSequence":"42","state":"WaitingForApproval"},{"title":"no id"}]""");

        var row = Assert.Single(list);
        // WaitingForApproval counts as needing the user here, unlike SessionRules.IsWaitingOnUser,
        // which counts only WaitingForUser.
        Assert.Equal((42L, true), (row.LastSequence, row.NeedsUser));
    }

    /// <summary>
    /// Broken JSON, null, a single object instead of an array, and blank text all give an empty
    /// list rather than an exception.
    /// </summary>
    [Theory]
    [InlineData("{")]
    [InlineData("null")]
    [InlineData("""{"id":"a"}""")]
    [InlineData("   ")]
    public void A_malformed_session_list_gives_an_empty_list(string body) =>
        Assert.Empty(RemoteSessionListCodec.Parse(body));

    /// <summary>
    /// Attempt n waits 2^(n-1) seconds, so attempt 1 waits 1 second and attempt 4 waits 8; attempt
    /// 6 would wait 32 but is capped at 30, and attempt 0 has no delay.
    /// </summary>
    [Theory]
    [InlineData(0, 0)]
    [InlineData(1, 1)]
    [InlineData(4, 8)]
    [InlineData(6, 30)]
    [InlineData(5000, 30)]
    public void Back_off_doubles_from_one_second_and_is_capped(int attempt, double seconds) =>
        Assert.Equal(TimeSpan.FromSeconds(seconds), new ReconnectPolicy().DelayForAttempt(attempt));

    [Fact]
    public void Back_off_caps_a_large_first_delay_and_gives_up_after_the_last_attempt()
    {
        // The five-minute first delay is already above the 30-second cap, so it is cut to 30 from
        // attempt 1.
        var policy = new ReconnectPolicy { InitialDelay = TimeSpan.FromMinutes(5), MaxAttempts = 3 };

        Assert.Equal(TimeSpan.FromSeconds(30), policy.DelayForAttempt(1));
        // DescribeAttempt takes the number of attempts made so far: after 2 it reports the third
        // of three, and after 3 it reports giving up.
        Assert.Equal("attempt 3 of 3, next in 30s", policy.DescribeAttempt(2));
        Assert.Equal("gave up after 3 attempt(s)", policy.DescribeAttempt(3));
        // A policy from None does not retry even the first attempt.
        Assert.False(ReconnectPolicy.None().ShouldRetry(1));
    }

    [Fact]
    public void Frames_become_chat_rows_and_answers_clear_what_the_session_waits_for()
    {
        var state = new MobileSessionState();
        // The user's prompt is echoed locally under id p1 before the server sends it back.
        state.EchoPrompt("hello", "p1");
        // The snapshot carries that prompt as block p1, so it replaces the echo instead of adding
        // a second row; the blocks arrive out of order and the rows follow their sequence.
        state.Apply(new SessionFrame
        {
            Kind = FrameKind.Snapshot, SessionId = "s1",
            Blocks = [new() { Id = "b2", Sequence = 2, Content = "hi" }, new() { Id = "p1", Sequence = 1, Role = "user", Content = "hello" }],
        });
        // The token appends to the newest assistant row, turning 'hi' into 'hi there'.
        state.Apply(SessionFrame.For(FrameKind.Token, "s1", " there"));
        // The question adds a row and sets WaitingForUser; its choices come from the JSON array in
        // ToolArgumentsJson.
        state.Apply(new SessionFrame { Kind = FrameKind.Question, QuestionId = "q1", Text = "Which?", ToolArgumentsJson = """["a","b"]""" });

        Assert.Equal(["hello", "hi there", "Which?"], state.Rows.Select(r => r.Text));
        // LastSequence is the highest block sequence seen, 2, since the token and question frames
        // set none.
        Assert.Equal((2L, "s1", "WaitingForUser", true), (state.LastSequence, state.SessionId, state.State, state.NeedsUser));

        // Answering with choice-1 picks the second option, 'b'.
        state.MarkAnswered("q1", "choice-1");
        state.Apply(new SessionFrame { Kind = FrameKind.ToolCall, RequiresApproval = true, ApprovalId = "ap", ToolName = "rm" });
        // An approval is matched by its id: an unknown id returns false, the right id returns
        // true, and with both answered the session no longer needs the user.
        Assert.False(state.MarkApprovalAnswered("other", true));
        Assert.True(state.MarkApprovalAnswered("ap", false));
        Assert.False(state.NeedsUser);

        // The question row becomes an assistant message that records the chosen answer, and its
        // options are numbered from 1, so 'b' has index 2.
        var messages = state.Rows.Select(DesktopRemoteRowMapper.ToMessage).ToList();
        Assert.Equal([ChatRole.User, ChatRole.Assistant, ChatRole.Assistant, ChatRole.Tool], messages.Select(m => m.Role));
        Assert.Equal((true, "b", "b", 2), (messages[2].QuestionDismissed, messages[2].QuestionChosenAnswer, messages[2].Question!.Options[1].Title, messages[2].Question!.Options[1].Index));
    }

    /// <summary>
    /// Ids count only the kept choices, so 'b' after the skipped 5 is choice-1; an empty object id
    /// also gets a positional id; numbers in object fields become text; a lone object or broken
    /// JSON gives no choices.
    /// </summary>
    [Theory]
    [InlineData("""["a", 5, "b"]""", "choice-0:a|choice-1:b")]
    [InlineData("""[{"id":"y","label":"Yes"},{"id":"","text":"No"}]""", "y:Yes|choice-1:No")]
    [InlineData("""[{"id":1,"label":2,"description":3}]""", "1:2")]
    [InlineData("""{"id":"x"}""", "")]
    [InlineData("[oops", "")]
    public void Question_choices_accept_strings_and_objects_and_ignore_anything_else(string json, string expected)
    {
        var state = new MobileSessionState();
        state.Apply(new SessionFrame { Kind = FrameKind.Question, QuestionId = "q", ToolArgumentsJson = json });

        Assert.Equal(expected, string.Join("|", state.Rows[0].Choices.Select(c => $"{c.Id}:{c.Label}")));
    }

    [Fact]
    public void A_repeated_snapshot_changes_nothing_and_an_error_fails_the_session_with_a_notice()
    {
        var state = new MobileSessionState();
        var snapshot = new SessionFrame { Kind = FrameKind.Snapshot, Blocks = [new() { Sequence = 7, Content = "x" }] };

        // Apply returns whether the state changed: the same snapshot a second time changes
        // nothing, and neither does a tool call that needs no approval.
        Assert.True(state.Apply(snapshot));
        Assert.False(state.Apply(snapshot));
        Assert.False(state.Apply(new SessionFrame { Kind = FrameKind.ToolCall }));
        Assert.True(state.Apply(new SessionFrame { Kind = FrameKind.Error }));
        // An error frame marks the session Failed and adds a generic error row.
        Assert.Equal(("Failed", "error", "Something went wrong."), (state.State, state.Rows[^1].Role, state.Rows[^1].Text));
    }

    [Fact]
    public void Remote_history_items_are_labelled_by_server_and_keep_their_remote_id()
    {
        var updated = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        // The session has no title and waits for the user; 'lab' is the server name that goes into
        // the title.
        var item = RemoteHistoryMapper.ToHistoryItem(new RemoteSessionInfo { Id = "42", State = "WaitingForUser", UpdatedAtUtc = updated }, "lab");

        // The title joins the fallback title, the placement, the server name and the waiting state
        // with middle dots.
        Assert.Equal("Untitled session · Server · lab · needs you", item.Title);
        // Kept in UTC, the clock the local items and RelativeTime use.
        Assert.Equal((updated, DateTimeKind.Utc), (item.LastUpdatedAt, item.LastUpdatedAt.Kind));
        // The history item's id encodes the remote id, which RemoteIdFrom recovers; a local id
        // gives null.
        Assert.Equal("42", RemoteHistoryMapper.RemoteIdFrom(item.Id));
        Assert.Null(RemoteHistoryMapper.RemoteIdFrom("local-7"));
    }
}
