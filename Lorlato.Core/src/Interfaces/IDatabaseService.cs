using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Opens connections described by a <see cref="DatabaseConnectionProfile"/> and runs the
/// catalogue, browse, query and row-edit work the database views ask for.
/// </summary>
public interface IDatabaseService
{
    /// <summary>Opens a connection and reports the server version, or why it failed.</summary>
    Task<DatabaseConnectionResult> TestConnectionAsync(DatabaseConnectionProfile profile);

    /// <summary>Schemas of the connected database; empty for engines without schemas.</summary>
    Task<IReadOnlyList<string>> ListSchemasAsync(DatabaseConnectionProfile profile, CancellationToken cancellationToken = default);

    /// <summary>Tables and views in <paramref name="schema"/> (the current database when null), as the dialect's catalogue query returns them.</summary>
    Task<DatabaseQueryResult> ListTablesAsync(DatabaseConnectionProfile profile, string? schema = null, CancellationToken cancellationToken = default);

    /// <summary>One page of a table's rows, sorted and filtered as the request says.</summary>
    Task<DatabaseQueryResult> BrowseTableAsync(DatabaseConnectionProfile profile, DatabaseTableBrowseRequest request, CancellationToken cancellationToken = default);

    /// <summary>Runs a statement with named parameters; failures come back in <see cref="DatabaseQueryResult.Error"/>.</summary>
    Task<DatabaseQueryResult> ExecuteQueryAsync(DatabaseConnectionProfile profile, string sql, IReadOnlyDictionary<string, object?>? parameters = null, DatabaseQueryOptions? options = null, CancellationToken cancellationToken = default);

    /// <summary>Writes one inserted, updated or deleted row back to its table.</summary>
    Task<DatabaseQueryResult> ApplyRowEditAsync(DatabaseConnectionProfile profile, DatabaseRowEditRequest request, CancellationToken cancellationToken = default);
}
