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

        var frame = SessionFrame.Snapshot(session, lastSeenSequence: 1);

        Assert.Equal(FrameKind.Snapshot, frame.Kind);
        Assert.Equal(3, frame.LastSeenSequence);
        Assert.Equal(["b", "c"], frame.Blocks.Select(b => b.Content));
    }
}
