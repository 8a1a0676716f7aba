/*
 * Serves connection tests, listings, table browsing, queries and row edits for the SQL engines,
 * and hands the other engines to the store methods by family. Each public call builds its SQL from
 * the engine's SqlDialect, opens a fresh ADO.NET connection through OpenAsync, and sends the
 * statement through ExecuteQueryAsync. ExecuteQueryAsync binds parameters, reads rows as
 * invariant-culture strings and records errors in the result rather than throwing.
 * BrowseTableAsync may run two queries: a zero-row probe for the column list when filtering, then
 * the page itself. ApplyRowEditAsync turns an insert, update or delete into parameterised SQL run
 * inside a transaction.
 */
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Globalization;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using MySqlConnector;
using Npgsql;
using NpgsqlTypes;
using Oracle.ManagedDataAccess.Client;

namespace Lorlato.Infrastructure.Databases;

/// <summary>
/// Runs connection tests, catalogue listings, table browsing, queries and row edits against
/// SQLite (Microsoft.Data.Sqlite), PostgreSQL and CockroachDB (Npgsql), MySQL or MariaDB
/// (MySqlConnector), SQL Server (Microsoft.Data.SqlClient) and Oracle (ODP.NET); the document,
/// key-value and search engines are tested, listed and browsed in DatabaseService.Stores.cs.
/// A password, when the server wants one, travels in <see cref="DatabaseConnectionProfile.AdditionalOptions"/>
/// as a connection-string option (<c>Password=…</c>) or, for PostgreSQL, in the usual
/// <c>PGPASSWORD</c>/pgpass places.
/// </summary>
public sealed partial class DatabaseService : IDatabaseService
{
    public async Task<DatabaseConnectionResult> TestConnectionAsync(DatabaseConnectionProfile profile)
    {
        var clock = Stopwatch.StartNew();
        try
        {
            // Non-relational engines are tested by reading their version through the store code
            // rather than opening an ADO.NET connection.
            if (DatabaseConnectionProfile.Family(profile.Engine) != DatabaseFamily.Relational)
            {
                return DatabaseConnectionResult.Ok(await StoreVersionAsync(profile, CancellationToken.None), clock.Elapsed);
            }

            await using var connection = await OpenAsync(profile, CancellationToken.None);
            // The reported version is whatever the driver read from the server during the open.
            return DatabaseConnectionResult.Ok(connection.ServerVersion, clock.Elapsed);
        }
        catch (Exception ex)
        {
            // Every exception, including cancellation, becomes a failed result carrying the
            // elapsed time.
            return DatabaseConnectionResult.Fail(ex.Message, clock.Elapsed);
        }
    }

    public async Task<IReadOnlyList<string>> ListSchemasAsync(DatabaseConnectionProfile profile, CancellationToken cancellationToken = default)
    {
        // A dialect with no schema catalogue gives an empty list rather than an error.
        var sql = SqlDialect.For(profile.Engine).ListSchemasSql;
        if (sql is null) return [];
        var result = await ExecuteQueryAsync(profile, sql, null, null, cancellationToken);
        // Unlike the other listings, a failure here throws instead of being returned inside a
        // result.
        if (result.Failed) throw new InvalidOperationException(result.Error);
        // The schema name is taken from the first column of each row.
        return result.Rows.Select(r => r[0]).ToList();
    }

    public Task<DatabaseQueryResult> ListTablesAsync(DatabaseConnectionProfile profile, string? schema = null, CancellationToken cancellationToken = default)
    {
        if (DatabaseConnectionProfile.Family(profile.Engine) != DatabaseFamily.Relational) return ListStoreAsync(profile, cancellationToken);
        var sql = SqlDialect.For(profile.Engine).ListTablesSql;
        // A dialect without a table-listing query returns a failed result instead of running
        // anything.
        if (sql is null) return Task.FromResult(Failure($"{profile.Engine} has no table catalogue."));
        // PostgreSQL's and CockroachDB's tables live in "public" unless told otherwise, SQL Server's in
        // "dbo", Oracle's in the user's own schema; MySQL's schema is the database.
        schema ??= profile.Engine switch
        {
            DatabaseEngine.PostgreSql or DatabaseEngine.CockroachDb => "public",
            DatabaseEngine.SqlServer => "dbo",
            DatabaseEngine.Oracle => profile.Username.ToUpperInvariant(),
            _ => profile.Database,
        };
        // The schema parameter is bound only when the catalogue SQL references it in either marker
        // style. Oracle's default is the user name in upper case because Oracle stores unquoted
        // names that way.
        var parameters = sql.Contains("@schema") || sql.Contains(":schema") ? new Dictionary<string, object?> { ["schema"] = schema } : null;
        return ExecuteQueryAsync(profile, sql, parameters, null, cancellationToken);
    }

    public async Task<DatabaseQueryResult> BrowseTableAsync(DatabaseConnectionProfile profile, DatabaseTableBrowseRequest request, CancellationToken cancellationToken = default)
    {
        if (DatabaseConnectionProfile.Family(profile.Engine) != DatabaseFamily.Relational) return await BrowseStoreAsync(profile, request, cancellationToken);
        var dialect = SqlDialect.For(profile.Engine);
        var p = ParameterMark(profile.Engine);
        // The table name, and its schema when one is given, are quoted by the dialect rather than
        // bound, since identifiers cannot be parameters.
        var table = dialect.QuoteTable(request.Table, request.Schema);
        // Page 3 of size 25 gives limit 25 and offset 75.
        var parameters = new Dictionary<string, object?>
        {
            ["limit"] = Math.Max(1, request.PageSize),
            ["offset"] = Math.Max(0, request.PageIndex) * Math.Max(1, request.PageSize),
        };
        var where = string.Empty;
        if (!string.IsNullOrWhiteSpace(request.Filter))
        {
            // The filter is a text search: a row matches when any of its cells contains it.
            var shape = await ExecuteQueryAsync(profile, $"SELECT * FROM {table} WHERE 1 = 0", null, null, cancellationToken);
            // The WHERE 1 = 0 probe returns the column list with no rows. If it fails, for example
            // on an unknown table, that failure is returned as the page.
            if (shape.Failed) return shape;
            // Each column is cast to the engine's text type so that columns of any type can be
            // compared with LIKE.
            var text = profile.Engine switch
            {
                DatabaseEngine.MySql or DatabaseEngine.MariaDb => "CHAR",
                DatabaseEngine.SqlServer => "NVARCHAR(MAX)",
                DatabaseEngine.Oracle => "VARCHAR2(4000)",
                _ => "TEXT",
            };
            where = " WHERE " + string.Join(" OR ", shape.Columns.Select(c => $"CAST({dialect.Quote(c.Name)} AS {text}) LIKE {p}filter"));
            // A filter of " ab " becomes "%ab%", bound once and shared by every OR term. Any % or
            // _ inside the filter still act as LIKE wildcards.
            parameters["filter"] = "%" + request.Filter.Trim() + "%";
        }

        // The sort column is quoted by the dialect and appended as an identifier, not bound as a
        // parameter.
        var order = string.IsNullOrWhiteSpace(request.SortColumn)
            ? string.Empty
            : $" ORDER BY {dialect.Quote(request.SortColumn)}{(request.SortDescending ? " DESC" : string.Empty)}";
        // SQL Server and Oracle page with OFFSET … FETCH, and SQL Server's needs an ORDER BY.
        var page = !dialect.UsesTopForLimit && !dialect.UsesFetchFirst
            ? $" LIMIT {p}limit OFFSET {p}offset"
            : $"{(order.Length == 0 && dialect.UsesTopForLimit ? " ORDER BY (SELECT NULL)" : string.Empty)} OFFSET {p}offset ROWS FETCH NEXT {p}limit ROWS ONLY";
        // RowLimit equals the page size, so the reader keeps exactly the rows the SQL's paging
        // asked for.
        var options = new DatabaseQueryOptions { RowLimit = Math.Max(1, request.PageSize) };
        // The assembled statement is SELECT * FROM the table, then the optional WHERE, ORDER BY
        // and paging clause, all values passed as parameters.
        return await ExecuteQueryAsync(profile, $"SELECT * FROM {table}{where}{order}{page}", parameters, options, cancellationToken);
    }

    public async Task<DatabaseQueryResult> ExecuteQueryAsync(DatabaseConnectionProfile profile, string sql, IReadOnlyDictionary<string, object?>? parameters = null, DatabaseQueryOptions? options = null, CancellationToken cancellationToken = default)
    {
        // Absent options fall back to the defaults of DatabaseQueryOptions.
        options ??= new DatabaseQueryOptions();
        var clock = Stopwatch.StartNew();
        var result = new DatabaseQueryResult();
        try
        {
            await using var connection = await OpenAsync(profile, cancellationToken);
            // A transaction exists only when asked for; otherwise it is null and the command runs
            // without one.
            await using var transaction = options.WrapInTransaction ? await connection.BeginTransactionAsync(cancellationToken) : null;
            await using var command = connection.CreateCommand();
            // ODP.NET binds parameters by position unless BindByName is set, and the parameters
            // here are matched by name.
            if (command is OracleCommand oracle) oracle.BindByName = true;
            command.CommandText = sql;
            command.Transaction = transaction;
            // The timeout is at least one second and truncated to whole seconds: 2.7 seconds
            // becomes 2, and 0.5 becomes 1.
            command.CommandTimeout = (int)Math.Max(1, options.Timeout.TotalSeconds);
            // Null parameters are treated as an empty set.
            foreach (var (name, value) in parameters ?? new Dictionary<string, object?>())
            {
                AddParameter(command, name, value);
            }

            await using (var reader = await command.ExecuteReaderAsync(cancellationToken))
            {
                // Columns are recorded before any row is read, so an empty result still shows its
                // shape.
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    result.Columns.Add(new DatabaseResultColumn { Name = reader.GetName(i), DataType = reader.GetDataTypeName(i) });
                }

                // A statement without a result set has no columns and skips row reading.
                while (result.Columns.Count > 0 && await reader.ReadAsync(cancellationToken))
                {
                    // One row past the limit is read to detect truncation: with a limit of 100,
                    // reading the 101st row sets WasTruncated without keeping that row.
                    if (result.Rows.Count >= options.RowLimit)
                    {
                        result.WasTruncated = true;
                        break;
                    }

                    var row = new List<string>(reader.FieldCount);
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        // Database nulls stay null; every other value is converted to text by
                        // Format.
                        row.Add(await reader.IsDBNullAsync(i, cancellationToken) ? null : Format(reader.GetValue(i)));
                    }

                    result.Rows.Add(row);
                }

                // RecordsAffected is -1 for statements that affect no rows in the usual sense, so
                // only real counts for non-queries are stored.
                if (result.Columns.Count == 0 && reader.RecordsAffected >= 0) result.RowsAffected = reader.RecordsAffected;
            }

            // The commit happens after the reader is disposed. If anything throws before it, the
            // transaction is disposed uncommitted, which rolls it back.
            if (transaction is not null) await transaction.CommitAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation propagates; any other error is kept in the result along with its
            // duration.
            result.Error = ex.Message;
        }

        result.Duration = clock.Elapsed;
        return result;
    }

    public Task<DatabaseQueryResult> ApplyRowEditAsync(DatabaseConnectionProfile profile, DatabaseRowEditRequest request, CancellationToken cancellationToken = default)
    {
        // The read-only check comes before any SQL is built or any connection is opened.
        if (profile.ReadOnly) return Task.FromResult(Failure("The connection is read-only."));
        var dialect = SqlDialect.For(profile.Engine);
        var table = dialect.QuoteTable(request.Table, request.Schema);
        var parameters = new Dictionary<string, object?>();
        string Bind(string prefix, string? value)
        {
            // Names come from the running parameter count, so each is unique. An UPDATE with two
            // changes and one key binds v0 and v1 from the SET clause first, then k2 for the
            // WHERE.
            var name = prefix + parameters.Count;
            // Values are wrapped in EditValue so AddParameter binds them as text for the server to
            // convert.
            parameters[name] = new EditValue(value);
            return ParameterMark(profile.Engine) + name;
        }

        // A row is found by its primary key, or by every original value where the table has none.
        var key = request.Identity.HasPrimaryKey ? request.Identity.PrimaryKeyValues : request.Identity.AllOriginalValues;
        // A null key value is matched with IS NULL, because = NULL never matches a row.
        string Where() => " WHERE " + string.Join(" AND ", key.Select(k => k.Value is null
            ? $"{dialect.Quote(k.Key)} IS NULL"
            : $"{dialect.Quote(k.Key)} = {Bind("k", k.Value)}"));

        string sql;
        if (request.IsInsert)
        {
            // The inserted columns are the keys of Changes, each quoted by the dialect.
            var columns = string.Join(", ", request.Changes.Keys.Select(dialect.Quote));
            var values = string.Join(", ", request.Changes.Values.Select(v => Bind("v", v)));
            sql = $"INSERT INTO {table} ({columns}) VALUES ({values})";
        }
        else if (key.Count == 0)
        {
            // An update or delete needs at least one identifying value; an insert needs none,
            // which is why it is checked first.
            return Task.FromResult(Failure("The row has no identity to find it by."));
        }
        else if (request.IsDelete)
        {
            sql = $"DELETE FROM {table}{Where()}";
        }
        else
        {
            var set = string.Join(", ", request.Changes.Select(c => $"{dialect.Quote(c.Key)} = {Bind("v", c.Value)}"));
            sql = $"UPDATE {table} SET {set}{Where()}";
        }

        // The edit runs in a transaction so it either commits whole or rolls back; the number of
        // rows touched comes back in RowsAffected.
        return ExecuteQueryAsync(profile, sql, parameters, new DatabaseQueryOptions { WrapInTransaction = true }, cancellationToken);
    }

    /// <summary>Opens a connection for the profile's engine, or throws <see cref="NotSupportedException"/>.</summary>
    private static async Task<DbConnection> OpenAsync(DatabaseConnectionProfile profile, CancellationToken cancellationToken)
    {
        // The resolved port is shared by the branches below; SQLite ignores it.
        var port = Port(profile);
        // For PostgreSQL and MySQL, leaving UseSsl off prefers TLS but allows plain connections.
        // With UseSsl on, TrustServerCertificate chooses required encryption without full
        // verification over VerifyFull.
        DbConnection connection = profile.Engine switch
        {
            DatabaseEngine.Sqlite => new SqliteConnection(WithOptions(new SqliteConnectionStringBuilder
            {
                DataSource = profile.FilePath ?? profile.Database,
                // Only an existing file is opened: a mistyped path fails instead of creating an empty database.
                Mode = profile.ReadOnly ? SqliteOpenMode.ReadOnly : SqliteOpenMode.ReadWrite,
            }, profile)),
            DatabaseEngine.PostgreSql or DatabaseEngine.CockroachDb => new NpgsqlConnection(WithOptions(new NpgsqlConnectionStringBuilder
            {
                Host = profile.Host,
                Port = port,
                Database = profile.Database,
                Username = profile.Username,
                SslMode = !profile.UseSsl ? SslMode.Prefer : profile.TrustServerCertificate ? SslMode.Require : SslMode.VerifyFull,
            }, profile)),
            DatabaseEngine.MySql or DatabaseEngine.MariaDb => new MySqlConnection(WithOptions(new MySqlConnectionStringBuilder
            {
                Server = profile.Host,
                Port = (uint)port,
                Database = profile.Database ?? string.Empty,
                UserID = profile.Username,
                SslMode = !profile.UseSsl ? MySqlSslMode.Preferred : profile.TrustServerCertificate ? MySqlSslMode.Required : MySqlSslMode.VerifyFull,
            }, profile)),
            DatabaseEngine.SqlServer => new SqlConnection(WithOptions(new SqlConnectionStringBuilder
            {
                DataSource = $"{profile.Host},{port}",
                InitialCatalog = profile.Database ?? string.Empty,
                UserID = profile.Username,
                Encrypt = profile.UseSsl ? SqlConnectionEncryptOption.Mandatory : SqlConnectionEncryptOption.Optional,
                TrustServerCertificate = profile.TrustServerCertificate,
            }, profile)),
            // Oracle's database is the service name of an Easy Connect address.
            DatabaseEngine.Oracle => new OracleConnection(WithOptions(new OracleConnectionStringBuilder
            {
                DataSource = $"{(profile.UseSsl ? "tcps" : "tcp")}://{profile.Host}:{port}/{profile.Database}",
                UserID = profile.Username,
            }, profile)),
            DatabaseEngine.Cassandra => throw NoCassandraClient(),
            _ => throw new NotSupportedException($"{profile.Engine} runs no SQL: its connections are browsed through their table list."),
        };

        try
        {
            // The connection is returned open, and the caller owns it and disposes it.
            await connection.OpenAsync(cancellationToken);
            return connection;
        }
        catch
        {
            // A connection that fails to open is disposed before the error is rethrown, so nothing
            // is left behind.
            await connection.DisposeAsync();
            throw;
        }
    }

    /// <summary>
    /// A port of zero or less falls back to the engine's default port.
    /// </summary>
    private static int Port(DatabaseConnectionProfile profile) => profile.Port > 0 ? profile.Port : DatabaseConnectionProfile.DefaultPort(profile.Engine);

    /// <summary>Oracle names its parameters <c>:name</c>, the others <c>@name</c>.</summary>
    private static char ParameterMark(DatabaseEngine engine) => engine == DatabaseEngine.Oracle ? ':' : '@';

    /// <summary>Appends the profile's extra <c>key=value;…</c> options to the built connection string.</summary>
    private static string WithOptions(DbConnectionStringBuilder builder, DatabaseConnectionProfile profile)
    {
        // The extra options are appended after the built keys, and the builder reparses the
        // combined string; this is how a Password reaches the driver.
        if (!string.IsNullOrWhiteSpace(profile.AdditionalOptions))
        {
            builder.ConnectionString += ";" + profile.AdditionalOptions;
        }

        return builder.ConnectionString;
    }

    private static void AddParameter(DbCommand command, string name, object? value)
    {
        var parameter = command.CreateParameter();
        // A leading @ or : is stripped so callers may pass "schema", "@schema" or ":schema".
        // Oracle parameter names are bound bare; the others get an @ prefix.
        parameter.ParameterName = (command is OracleCommand ? string.Empty : "@") + name.TrimStart('@', ':');
        // A null value, whether typed text or a plain parameter, is sent as DBNull.
        parameter.Value = (value is EditValue edit ? edit.Text : value) ?? DBNull.Value;
        // Edited cells arrive as text; PostgreSQL is told to infer their type from the column.
        if (value is EditValue && parameter is NpgsqlParameter npgsql) npgsql.NpgsqlDbType = NpgsqlDbType.Unknown;
        command.Parameters.Add(parameter);
    }

    /// <summary>
    /// Bytes become 0x-prefixed hex, such as "0x0AFF". The F specifiers drop trailing fractional
    /// zeros, and the dot too when the fraction is zero. Other formattable values use the invariant
    /// culture, so 1.5 never prints as "1,5".
    /// </summary>
    private static string Format(object value) => value switch
    {
        byte[] bytes => "0x" + Convert.ToHexString(bytes),
        DateTime date => date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture),
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty,
    };

    /// <summary>
    /// The result carries only the error message; its columns and rows stay empty.
    /// </summary>
    private static DatabaseQueryResult Failure(string error) => new() { Error = error };

    /// <summary>A cell value typed by the user, bound as text for the server to convert.</summary>
    private sealed record EditValue(string? Text);
}
