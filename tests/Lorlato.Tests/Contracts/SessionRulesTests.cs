/*
 * Checks the server contract rules for resuming and summarising a session. SessionFrame.Snapshot
 * and SessionRules.BlocksSince return only the blocks whose sequence is above the last one the
 * client saw, in sequence order, and NextSequence continues the numbering. PreviewFrom picks the
 * one line shown for a session, and IsWaitingOnUser decides whether the session needs the user.
 */
using Lorlato.Server.Contracts;
using Xunit;

namespace Lorlato.Tests.Contracts;

public class SessionRulesTests
{
    [Fact]
    public void Snapshot_replays_only_the_blocks_after_the_last_seen_sequence_in_order()
    {
        var session = new Session
        {
            Id = "s1",
            LastSequence = 3,
            Blocks =
            [
                new SessionBlock { Sequence = 3, Content = "c" },
                new SessionBlock { Sequence = 1, Content = "a" },
                new SessionBlock { Sequence = 2, Content = "b" },
            ],
        };

        // The client has seen block 1, so blocks 2 and 3 are sent in sequence order although they
        // are stored unsorted; the frame's LastSeenSequence carries the session's LastSequence, 3.
        var frame = SessionFrame.Snapshot(session, lastSeenSequence: 1);

        Assert.Equal(FrameKind.Snapshot, frame.Kind);
        Assert.Equal(3, frame.LastSeenSequence);
        Assert.Equal(["b", "c"], frame.Blocks.Select(b => b.Content));
    }

    /// <summary>
    /// The newest block wins, with newlines turned into spaces; a whitespace-only block is passed
    /// over for an older one, no blocks falls back to the title, and text over 80 characters is cut
    /// with '...' appended.
    /// </summary>
    [Theory]
    [InlineData(new[] { "first", "second\nline" }, "second line")]
    [InlineData(new[] { "keep", "   " }, "keep")]
    [InlineData(new string[0], "Title")]
    [InlineData(new[] { "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa bb" },
        "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa...")]
    public void Preview_takes_the_newest_visible_block_on_one_line_cut_to_80_or_the_title(string[] contents, string expected)
    {
        var session = new Session { Title = "Title", Blocks = contents.Select(c => new SessionBlock { Content = c }).ToList() };

        Assert.Equal(expected, SessionRules.PreviewFrom(session));
    }

    [Theory]
    [InlineData(SessionState.WaitingForUser, true)]
    [InlineData(SessionState.WaitingForApproval, false)]
    [InlineData(SessionState.Running, false)]
    public void Only_a_session_waiting_for_the_user_counts_as_waiting_on_the_user(SessionState state, bool expected) =>
        Assert.Equal(expected, SessionRules.IsWaitingOnUser(new Session { State = state }));

    [Fact]
    public void Attach_at_zero_replays_every_block_and_sequences_continue_from_the_last()
    {
        // Attaching at 0 means nothing has been seen yet, so every block lies above it and both
        // are replayed; the sequence after 2 is 3.
        var attach = SessionFrame.Attach("s1", 0);
        var session = new Session { Id = "s1", LastSequence = 2, Blocks = [new() { Sequence = 1 }, new() { Sequence = 2 }] };

        Assert.Equal(2, SessionRules.BlocksSince(session.Blocks, attach.LastSeenSequence).Count);
        Assert.Equal(3, SessionRules.NextSequence(session.LastSequence));
    }
}
