using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Keeps the log of model calls and auto-continue steps behind the usage and spend panels.
/// </summary>
public interface IActivityLogService
{
    /// <summary>Stores the record and returns it with its <see cref="ActivityRecord.UniqueId"/> set.</summary>
    Task<ActivityRecord> RecordAsync(ActivityRecord record, CancellationToken cancellationToken = default);

    /// <summary>Records of one kind, newest first, at most <paramref name="limit"/> of them.</summary>
    Task<IReadOnlyList<ActivityRecord>> GetRecordsAsync(ActivityKind kind, int limit = 500, CancellationToken cancellationToken = default);

    /// <summary>Clears every stored record, which resets the usage metrics.</summary>
    Task ResetAsync(CancellationToken cancellationToken = default);
}
