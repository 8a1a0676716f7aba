/*
 * Records usage activity in one SQLite table and reads it back by kind, newest first, reusing the
 * workspace store's Command, Stamp and ParseStamp helpers through the static import. Each method
 * opens its own connection from the shared file object and disposes it before returning, so no
 * connection outlives a call. Timestamps go through Stamp as UTC text. Cost goes through
 * invariant-culture decimal text, so a value like 0.0125 comes back exactly and does not depend on
 * the user's locale.
 */
using System.Globalization;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using static Lorlato.Infrastructure.Storage.SqliteEncryptedDatabase;

namespace Lorlato.Infrastructure.Storage;

/// <summary>
/// The activity log behind the usage panels, one table in the same encrypted SQLite file as the
/// workspace store unless given another.
/// </summary>
public sealed class SqliteActivityLogService : IActivityLogService
{
    /// <summary>
    /// With AUTOINCREMENT, SQLite never reuses a unique_id, even after ResetAsync empties the
    /// table, so ordering by unique_id always gives insertion order.
    /// </summary>
    private const string Schema = """
        CREATE TABLE IF NOT EXISTS activity (unique_id INTEGER PRIMARY KEY AUTOINCREMENT, kind TEXT NOT NULL, timestamp TEXT NOT NULL,
            provider TEXT NOT NULL, model TEXT NOT NULL, input_tokens INTEGER NOT NULL, output_tokens INTEGER NOT NULL,
            cost_usd TEXT NOT NULL, execution_mode TEXT NOT NULL, description TEXT NOT NULL);
        """;

    private readonly EncryptedSqliteFile _file;

    /// <summary>Empty path and null password mean the workspace store's default file and key.</summary>
    public SqliteActivityLogService(string databasePath = "", string? password = null)
    {
        _file = new EncryptedSqliteFile(databasePath, password, Schema);
    }

    public async Task<ActivityRecord> RecordAsync(ActivityRecord record, CancellationToken cancellationToken = default)
    {
        await using var connection = await _file.OpenAsync(cancellationToken);
        // RETURNING makes the insert yield the new row's id as its scalar result, so one round
        // trip both stores the record and learns its key.
        var id = await Command(connection,
            """
            INSERT INTO activity (kind, timestamp, provider, model, input_tokens, output_tokens, cost_usd, execution_mode, description)
            VALUES ($kind, $time, $provider, $model, $in, $out, $cost, $mode, $description) RETURNING unique_id
            """,
            ("$kind", record.Kind.ToString()), ("$time", Stamp(record.Timestamp)), ("$provider", record.Provider), ("$model", record.Model),
            ("$in", record.InputTokens), ("$out", record.OutputTokens), ("$cost", record.CostUsd.ToString(CultureInfo.InvariantCulture)),
            ("$mode", record.ExecutionMode), ("$description", record.Description)).ExecuteScalarAsync(cancellationToken);
        // The id comes back as a 64-bit integer, and the same record instance is updated and
        // returned rather than copied.
        record.UniqueId = (long)id!;
        return record;
    }

    /// <summary>
    /// The limit goes straight into SQL, so 0 yields an empty list and a negative value means no
    /// limit in SQLite.
    /// </summary>
    public async Task<IReadOnlyList<ActivityRecord>> GetRecordsAsync(ActivityKind kind, int limit = 500, CancellationToken cancellationToken = default)
    {
        var result = new List<ActivityRecord>();
        await using var connection = await _file.OpenAsync(cancellationToken);
        await using var reader = await Command(connection,
            """
            SELECT unique_id, timestamp, provider, model, input_tokens, output_tokens, cost_usd, execution_mode, description
            FROM activity WHERE kind = $kind ORDER BY unique_id DESC LIMIT $limit
            """,
            ("$kind", kind.ToString()), ("$limit", limit)).ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            // Kind is not selected but taken from the argument, since the WHERE clause already
            // fixed it.
            result.Add(new ActivityRecord
            {
                UniqueId = reader.GetInt64(0),
                Kind = kind,
                Timestamp = ParseStamp(reader.GetString(1)),
                Provider = reader.GetString(2),
                Model = reader.GetString(3),
                InputTokens = reader.GetInt32(4),
                OutputTokens = reader.GetInt32(5),
                CostUsd = decimal.Parse(reader.GetString(6), CultureInfo.InvariantCulture),
                ExecutionMode = reader.GetString(7),
                Description = reader.GetString(8)
            });
        }

        return result;
    }

    public async Task ResetAsync(CancellationToken cancellationToken = default)
    {
        await using var connection = await _file.OpenAsync(cancellationToken);
        // Clears every kind of activity at once, not just one kind.
        await Command(connection, "DELETE FROM activity").ExecuteNonQueryAsync(cancellationToken);
    }
}
