using Lorlato.Server.Contracts;

namespace Lorlato.Client.Sessions;

/// <summary>
/// The verdict for a handoff: either allowed, or blocked with a user-facing
/// reason. Returned rather than thrown so the UI can render the reason inline.
/// </summary>
public sealed record HandoffDecision(bool Allowed, string Reason)
{
    public static HandoffDecision Yes() => new(true, string.Empty);

    public static HandoffDecision No(string reason) => new(false, reason);
}

/// <summary>
/// Pure rules for moving a session between backend placements, kept free of
/// transport and storage so they can be reasoned about and tested on their own.
/// </summary>
public static class SessionHandoffRules
{
    /// <summary>
    /// Whether <paramref name="session"/> can move to <paramref name="target"/>.
    /// A session that is running is never moved — the run must settle first.
    /// </summary>
    public static HandoffDecision CanHandoff(Session session, SessionPlacement target)
    {
        ArgumentNullException.ThrowIfNull(session);

        // A running session is refused first, even when it is already at the target.
        if (session.State == SessionState.Running)
        {
            return HandoffDecision.No("Wait for the current run to finish before moving this session.");
        }

        if (session.Placement == target)
        {
            return HandoffDecision.No(
                $"This session is already {(target == SessionPlacement.Local ? "local" : "on the server")}.");
        }

        return HandoffDecision.Yes();
    }

    /// <summary>
    /// The blocks a handoff carries, in their original order. Sequence is the
    /// canonical ordering.
    /// </summary>
    public static IReadOnlyList<SessionBlock> BlocksToCarry(Session session)
    {
        ArgumentNullException.ThrowIfNull(session);
        // A sorted copy is returned, so later changes to session.Blocks do not affect it.
        return session.Blocks.OrderBy(b => b.Sequence).ToList();
    }

    /// <summary>
    /// The most recent non-empty Git checkpoint, or null when nothing was
    /// checkpointed.
    /// </summary>
    public static string? LatestCheckpointSha(Session session)
    {
        ArgumentNullException.ThrowIfNull(session);

        // The newest checkpoint with a blank SHA is skipped, and the next newest non-blank one is
        // used.
        return session.Checkpoints
            .OrderByDescending(c => c.TakenAtUtc)
            .Select(c => c.GitCheckpointSha)
            .FirstOrDefault(sha => !string.IsNullOrWhiteSpace(sha));
    }
}
