namespace Lorlato.Server.Contracts;

/// <summary>
/// Pure session protocol rules (FSD/works/02): sequence minting, reconnect
/// snapshots and registry previews.
/// </summary>
public static class SessionRules
{
    /// <summary>Next sequence to mint for a session whose highest known sequence is lastSequence.</summary>
    public static long NextSequence(long lastSequence) => lastSequence + 1;

    /// <summary>
    /// Blocks a client attached at lastSeenSequence has not seen, in append
    /// order, for a Snapshot replay on Attach (FSD/works/02).
    /// </summary>
    public static IReadOnlyList<SessionBlock> BlocksSince(
        IReadOnlyList<SessionBlock> blocks,
        long lastSeenSequence) =>
        blocks.Where(b => b.Sequence > lastSeenSequence).OrderBy(b => b.Sequence).ToList();

    /// <summary>
    /// Only WaitingForUser counts; WaitingForApproval returns false here.
    /// </summary>
    public static bool IsWaitingOnUser(Session session) => session.State == SessionState.WaitingForUser;

    /// <summary>
    /// Preview text for a registry listing, taken from the latest non-empty
    /// Block content, cut to 80 characters (FSD/works/02, FSD/works/03).
    /// Falls back to the title.
    /// </summary>
    public static string PreviewFrom(Session session)
    {
        // Walks backwards so the newest block with text wins; an empty block list goes straight to
        // the title.
        for (var i = session.Blocks.Count - 1; i >= 0; i--)
        {
            var content = session.Blocks[i].Content;
            // Whitespace-only blocks are skipped so a trailing empty stream block never blanks the
            // preview.
            if (string.IsNullOrWhiteSpace(content))
            {
                continue;
            }

            // Line breaks become spaces so the preview fits one list row.
            var oneLine = content.Replace('\r', ' ').Replace('\n', ' ').Trim();
            // An 81-character line keeps 80 characters, drops trailing spaces, then adds "...",
            // giving at most 83 characters.
            return oneLine.Length <= 80 ? oneLine : oneLine[..80].TrimEnd() + "...";
        }

        // Reached when no block has visible text, including a session with no blocks.
        return session.Title;
    }
}
