/*
 * Builds the IDatabaseService from the App's own service registration and runs one create, insert,
 * list, browse, edit, query and drop sequence on SQLite, PostgreSQL, MariaDB and CockroachDB.
 * Server settings come from LORLATO_PG_ or LORLATO_MARIADB_ variables with local defaults, and
 * SQLite gets a fresh empty temp file on each run. A second test checks how failed connections and
 * bad SQL are reported. A third checks local port discovery, plus a Kubernetes scan that must
 * leave a note. FromContainer and Server are internal so DatabaseStoreTests can reuse them.
 */
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Databases;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Databases;

/// <summary>
/// Against a SQLite file and the PostgreSQL and MariaDB servers .ci/setup/40-databases.sh starts
/// (CockroachDB's path against the PostgreSQL server), through the service the App's container builds.
/// </summary>
public class DatabaseServiceTests
{
    private readonly IDatabaseService _service = FromContainer();

    /// <summary>
    /// Goes through ConfigureServicesForTesting, so the tests use the same wiring the App uses.
    /// </summary>
    internal static IDatabaseService FromContainer()
    {
        var services = new ServiceCollection();
        Lorlato.App.App.ConfigureServicesForTesting(services);
        return services.BuildServiceProvider().GetRequiredService<IDatabaseService>();
    }

    internal static DatabaseConnectionProfile Server(DatabaseEngine engine, string? password = null)
    {
        // CockroachDB reads the PostgreSQL variables, so its run goes against the PostgreSQL
        // server.
        var prefix = engine is DatabaseEngine.PostgreSql or DatabaseEngine.CockroachDb ? "LORLATO_PG_" : "LORLATO_MARIADB_";
        // Prepends the engine prefix, so "PORT" reads LORLATO_PG_PORT; a variable that is unset
        // falls back to the given default.
        string Env(string name, string fallback) => Environment.GetEnvironmentVariable(prefix + name) ?? fallback;
        return new DatabaseConnectionProfile
        {
            Engine = engine,
            Host = Env("HOST", "127.0.0.1"),
            Port = int.Parse(Env("PORT", DatabaseConnectionProfile.DefaultPort(engine).ToString())),
            Username = Env("USER", "lorlato"),
            Database = Env("DATABASE", "lorlato"),
            AdditionalOptions = "Password=" + (password ?? Env("PASSWORD", "lorlato")),
        };
    }

    private static DatabaseConnectionProfile Profile(DatabaseEngine engine)
    {
        if (engine != DatabaseEngine.Sqlite) return Server(engine);
        // A GUID file name keeps runs apart, and the file is created empty so SQLite opens a file
        // that exists.
        var file = Path.Combine(Path.GetTempPath(), $"lorlato-{Guid.NewGuid():N}.db");
        File.WriteAllBytes(file, []);
        return new DatabaseConnectionProfile { Engine = engine, FilePath = file };
    }

    [Theory]
    [InlineData(DatabaseEngine.Sqlite)]
    [InlineData(DatabaseEngine.PostgreSql)]
    [InlineData(DatabaseEngine.MariaDb)]
    [InlineData(DatabaseEngine.CockroachDb)]
    public async Task Connects_lists_browses_queries_and_edits_a_table(DatabaseEngine engine)
    {
        var profile = Profile(engine);
        // "t" plus the first 8 hex digits of a GUID, for example t3f2a9c01; starting with a letter
        // keeps it a valid identifier on every engine.
        var table = "t" + Guid.NewGuid().ToString("N")[..8];

        var connected = await _service.TestConnectionAsync(profile);
        Assert.True(connected.Success, connected.Message);
        Assert.False(string.IsNullOrEmpty(connected.ServerVersion));

        var created = await _service.ExecuteQueryAsync(profile, $"CREATE TABLE {table} (id INTEGER PRIMARY KEY, name VARCHAR(40))");
        Assert.Null(created.Error);
        foreach (var (id, name) in new[] { (1, "alpha"), (2, "beta"), (3, "gamma"), (4, "alphabet") })
        {
            // The SQL uses @name placeholders while the dictionary keys have no @, so the service
            // maps them for each engine's driver.
            var inserted = await _service.ExecuteQueryAsync(profile, $"INSERT INTO {table} (id, name) VALUES (@id, @name)",
                new Dictionary<string, object?> { ["id"] = id, ["name"] = name });
            Assert.Equal(1, inserted.RowsAffected);
        }

        var tables = await _service.ListTablesAsync(profile);
        Assert.Contains(tables.Rows, r => r.Contains(table));

        // "alpha" matches ids 1 and 4; sorting by id descending gives 4, 1, and page size 1 with
        // zero-based index 1 leaves only id 1.
        var page = await _service.BrowseTableAsync(profile, new DatabaseTableBrowseRequest
        {
            Table = table, Filter = "alpha", SortColumn = "id", SortDescending = true, PageSize = 1, PageIndex = 1,
        });
        Assert.Null(page.Error);
        Assert.Equal(["1", "alpha"], Assert.Single(page.Rows));

        var edit = await _service.ApplyRowEditAsync(profile, new DatabaseRowEditRequest
        {
            Table = table,
            Identity = new DatabaseRowIdentity { HasPrimaryKey = true, PrimaryKeyValues = { ["id"] = "2" } },
            Changes = { ["name"] = "BETA" },
        });
        Assert.Equal(1, edit.RowsAffected);

        // Ids 2, 3 and 4 qualify; RowLimit 2 keeps the first two, and the dropped third row sets
        // WasTruncated.
        var query = await _service.ExecuteQueryAsync(profile, $"SELECT name FROM {table} WHERE id >= @min ORDER BY id",
            new Dictionary<string, object?> { ["min"] = 2 }, new DatabaseQueryOptions { RowLimit = 2 });
        Assert.Equal(["BETA", "gamma"], query.Rows.Select(r => r[0]));
        Assert.True(query.WasTruncated);
        Assert.Equal(DatabaseValueCategory.Text, query.Columns[0].Category);

        await _service.ExecuteQueryAsync(profile, $"DROP TABLE {table}");
        // Only the SQLite profile has a FilePath, so only its file is deleted.
        if (profile.FilePath is { } file) File.Delete(file);
    }

    [Fact]
    public async Task A_failed_connection_reports_why()
    {
        var wrongPassword = await _service.TestConnectionAsync(Server(DatabaseEngine.PostgreSql, password: "wrong"));
        Assert.False(wrongPassword.Success);
        Assert.Contains("password authentication failed", wrongPassword.Message);

        // The directory does not exist, so SQLite cannot create the file there.
        var missingFile = await _service.TestConnectionAsync(new DatabaseConnectionProfile { Engine = DatabaseEngine.Sqlite, FilePath = "/nonexistent/x.db" });
        Assert.False(missingFile.Success);

        // A misspelled keyword must come back as a Failed result rather than as an exception.
        var badSql = await _service.ExecuteQueryAsync(Server(DatabaseEngine.MariaDb), "SELEC 1");
        Assert.True(badSql.Failed);
    }

    [Fact]
    public async Task Discovery_finds_the_local_servers_and_reports_the_missing_kubectl()
    {
        // With no inspector and ScanContainers off, the only sources are the local port scan and
        // the Kubernetes scan.
        var found = await new DatabaseDiscoveryService(null).DiscoverAsync(new DatabaseDiscoveryOptions { ScanContainers = false, ScanKubernetes = true });

        // The servers listen on default ports, which the local scan finds.
        Assert.Contains(found.Profiles, p => p.Engine == DatabaseEngine.PostgreSql && p.Port == 5432 && p.Discovery == DatabaseDiscoverySource.LocalScan);
        Assert.Contains(found.Profiles, p => p.Engine == DatabaseEngine.MariaDb && p.Port == 3306);
        Assert.Contains(found.Notes, n => n.StartsWith("Kubernetes scan"));
    }
}
