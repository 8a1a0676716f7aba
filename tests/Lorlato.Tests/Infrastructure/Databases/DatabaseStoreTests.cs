/*
 * Covers the non-SQL engines through the same container-built service. Each test first seeds data
 * directly, over the engine's own protocol or with a DocumentStoreServer serving a temp folder. It
 * then checks that TestConnectionAsync, ListTablesAsync and BrowseTableAsync turn that data into
 * rows of strings. Seeded keys carry a per-instance random prefix that also serves as the browse
 * filter, so data left by other runs stays out of the results. The last theory points engines that
 * have no server here at a port just freed and checks each driver's error text.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DocumentStoreStandIn;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using StackExchange.Redis;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Databases;

/// <summary>
/// The engines beyond the SQL ones, through the service the App's container builds: Redis and
/// memcached as .ci/setup/40-databases.sh starts them, CouchDB and Elasticsearch against the
/// stubs/DocumentStoreStandIn server, and the drivers of the engines no server runs for here.
/// </summary>
public class DatabaseStoreTests
{
    private readonly IDatabaseService _service = DatabaseServiceTests.FromContainer();
    /// <summary>
    /// For example "lorlato-" plus 8 hex digits; the Redis and memcached tests filter on it.
    /// </summary>
    private readonly string _prefix = "lorlato-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// The env part, such as "REDIS", selects LORLATO_REDIS_HOST and LORLATO_REDIS_PORT.
    /// </summary>
    private static DatabaseConnectionProfile Local(DatabaseEngine engine, string env) => new()
    {
        Engine = engine,
        Host = Environment.GetEnvironmentVariable($"LORLATO_{env}_HOST") ?? "127.0.0.1",
        Port = int.Parse(Environment.GetEnvironmentVariable($"LORLATO_{env}_PORT") ?? DatabaseConnectionProfile.DefaultPort(engine).ToString()),
    };

    [Fact]
    public async Task Redis_connects_and_browses_its_keys_with_their_types()
    {
        var profile = Local(DatabaseEngine.Redis, "REDIS");
        // Seeds with StackExchange.Redis directly, and the connection is disposed before the
        // service connects on its own.
        await using (var redis = await ConnectionMultiplexer.ConnectAsync($"{profile.Host}:{profile.Port}"))
        {
            var db = redis.GetDatabase();
            await db.StringSetAsync(_prefix + ":a", "plain", TimeSpan.FromMinutes(5));
            await db.HashSetAsync(_prefix + ":b", [new HashEntry("field", "value")]);
            await db.ListRightPushAsync(_prefix + ":c", ["x", "y"]);
            // HashSet and ListRightPush set no expiry, so the hash and list keys get their 5
            // minutes here, like the string key, and leftovers expire.
            await db.KeyExpireAsync(_prefix + ":b", TimeSpan.FromMinutes(5));
            await db.KeyExpireAsync(_prefix + ":c", TimeSpan.FromMinutes(5));
        }

        var connected = await _service.TestConnectionAsync(profile);
        Assert.True(connected.Success, connected.Message);
        // Redis is exposed as one table named "keys".
        Assert.Equal(["keys"], (await _service.ListTablesAsync(profile)).Rows.Select(r => r[0]));

        // Sorted descending by key the order is :c, :b, :a, so page 0 of size 2 holds :c and :b;
        // the list and hash values come back as JSON.
        var page = await _service.BrowseTableAsync(profile, new DatabaseTableBrowseRequest { Table = "keys", Filter = _prefix, SortDescending = true, PageSize = 2 });
        Assert.Null(page.Error);
        Assert.Equal(["key", "type", "value"], page.Columns.Select(c => c.Name));
        Assert.Equal([[_prefix + ":c", "list", "[\"x\",\"y\"]"], [_prefix + ":b", "hash", "{\"field\":\"value\"}"]], page.Rows);
        // Page 1 holds the one remaining key, :a.
        var next = await _service.BrowseTableAsync(profile, new DatabaseTableBrowseRequest { Table = "keys", Filter = _prefix, SortDescending = true, PageSize = 2, PageIndex = 1 });
        Assert.Equal([[_prefix + ":a", "string", "plain"]], next.Rows);

        var query = await _service.ExecuteQueryAsync(profile, "SELECT 1");
        Assert.Contains("runs no SQL", query.Error);
    }

    [Fact]
    public async Task Memcached_connects_and_browses_its_keys_with_flags_and_values()
    {
        var profile = Local(DatabaseEngine.Memcached, "MEMCACHED");
        using (var tcp = new TcpClient())
        {
            await tcp.ConnectAsync(profile.Host, profile.Port);
            var stream = tcp.GetStream();
            // Each memcached "set key flags exptime bytes" line is followed by its data: :one has
            // flags 7 and 5 bytes; :two declares 11 bytes, 4 + 2 + 5, so its CRLF is part of the
            // value.
            await stream.WriteAsync(Encoding.UTF8.GetBytes($"set {_prefix}:one 7 300 5\r\nfirst\r\nset {_prefix}:two 0 300 11\r\nline\r\nbreak\r\nset other-{_prefix} 0 300 1\r\nx\r\n"));
            var reply = new StringBuilder();
            var buffer = new byte[256];
            while (!reply.ToString().EndsWith("STORED\r\nSTORED\r\nSTORED\r\n")) reply.Append(Encoding.UTF8.GetString(buffer, 0, await stream.ReadAsync(buffer)));
        }

        var connected = await _service.TestConnectionAsync(profile);
        Assert.True(connected.Success, connected.Message);
        Assert.Matches(@"^\d+\.\d+", connected.ServerVersion);

        // Filtering on prefix plus ":" leaves out the "other-" key, whose prefix is not followed
        // by a colon.
        var page = await _service.BrowseTableAsync(profile, new DatabaseTableBrowseRequest { Table = "keys", Filter = _prefix + ":" });
        Assert.Null(page.Error);
        // Each row holds key, flags and value, and the value keeps its embedded CRLF.
        Assert.Equal([[_prefix + ":one", "7", "first"], [_prefix + ":two", "0", "line\r\nbreak"]], page.Rows);
    }

    [Theory]
    [InlineData(DocumentStoreFlavour.CouchDb, DatabaseEngine.CouchDb, "3.3.3", "Database does not exist.")]
    [InlineData(DocumentStoreFlavour.Elasticsearch, DatabaseEngine.Elasticsearch, "8.15.0", "no such index [missing]")]
    public async Task Http_engines_list_their_collections_and_browse_one(DocumentStoreFlavour flavour, DatabaseEngine engine, string version, string missing)
    {
        var folder = Directory.CreateTempSubdirectory("lorlato-docs-").FullName;
        Directory.CreateDirectory(Path.Combine(folder, "people"));
        Directory.CreateDirectory(Path.Combine(folder, "pets"));
        File.WriteAllText(Path.Combine(folder, "people", "ada.json"), """{"name": "Ada Lovelace", "born": 1815}""");
        File.WriteAllText(Path.Combine(folder, "people", "alan.json"), """{"name": "Alan Turing", "born": 1912}""");
        File.WriteAllText(Path.Combine(folder, "people", "grace.json"), """{"name": "Grace Hopper", "born": 1906, "navy": true}""");
        // The server listens on the Port it reports and is disposed when the test ends.
        using var server = new DocumentStoreServer(folder, flavour);
        var profile = new DatabaseConnectionProfile { Engine = engine, Host = "127.0.0.1", Port = server.Port };

        var connected = await _service.TestConnectionAsync(profile);
        Assert.True(connected.Success, connected.Message);
        Assert.Equal(version, connected.ServerVersion);

        var tables = await _service.ListTablesAsync(profile);
        // The listing may have other columns, so the name column is found by its header.
        var name = tables.Columns.FindIndex(c => c.Name == "name");
        Assert.Equal(["people", "pets"], tables.Rows.Select(r => r[name]));

        // By "born" descending the order is 1912, 1906, 1815, so page 1 of size 1 holds the 1906
        // document, whose _id is its file name without .json.
        var sorted = await _service.BrowseTableAsync(profile, new DatabaseTableBrowseRequest { Table = "people", SortColumn = "born", SortDescending = true, PageSize = 1, PageIndex = 1 });
        Assert.Null(sorted.Error);
        Assert.Equal(["_id", "name", "born", "navy"], sorted.Columns.Select(c => c.Name));
        Assert.Equal([["grace", "Grace Hopper", "1906", "true"]], sorted.Rows);

        var filtered = await _service.BrowseTableAsync(profile, new DatabaseTableBrowseRequest { Table = "people", Filter = "al" });
        // Only the document with _id "alan" matches the filter "al".
        Assert.Equal(["alan"], filtered.Rows.Select(r => r[0]));

        var absent = await _service.BrowseTableAsync(profile, new DatabaseTableBrowseRequest { Table = "missing" });
        // The expected text differs per engine, matching each server's own missing-collection
        // message.
        Assert.Contains(missing, absent.Error);
        Directory.Delete(folder, recursive: true);
    }

    [Theory]
    [InlineData(DatabaseEngine.SqlServer, "error occurred while establishing a connection to SQL Server")]
    [InlineData(DatabaseEngine.Oracle, "ORA-50201")]
    [InlineData(DatabaseEngine.MongoDb, "Connection refused")]
    [InlineData(DatabaseEngine.Cassandra, "No Cassandra client")]
    public async Task Engines_without_a_server_here_answer_with_the_drivers_error(DatabaseEngine engine, string expected)
    {
        // Binding to port 0 lets the OS pick a free port, and stopping the listener leaves that
        // port closed.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        // All four engines get the same profile; the expected message comes from each driver, or
        // for Cassandra states that there is no client.
        var result = await _service.TestConnectionAsync(new DatabaseConnectionProfile
        {
            Engine = engine, Host = "127.0.0.1", Port = closedPort, Database = "lorlato", Username = "lorlato", AdditionalOptions = "Password=lorlato",
        });
        Assert.False(result.Success);
        Assert.Contains(expected, result.Message);
    }
}
