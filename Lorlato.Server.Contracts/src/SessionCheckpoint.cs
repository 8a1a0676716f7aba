namespace Lorlato.Server.Contracts;

/// <summary>
/// A recoverable pointer to a session's state at a moment in time
/// (FSD/works/05).
/// </summary>
public sealed class SessionCheckpoint
{
    /// <summary>
    /// Stamped with the UTC clock when the object is built, so a deserialized checkpoint keeps the
    /// sent value only if the payload sets it.
    /// </summary>
    public DateTime TakenAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>Highest Block.Sequence persisted at checkpoint time.</summary>
    public long LastSequence { get; set; }

    /// <summary>Git checkpoint to resume from, if any (FSD/works/05).</summary>
    public string? GitCheckpointSha { get; set; }
}
