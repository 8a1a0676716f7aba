/*
 * Reports the server version of, lists, and browses one page of the engines that run no SQL. It
 * dispatches on the profile's engine to a MongoDB client, a Redis multiplexer, raw memcached text
 * commands over TCP, or JSON over HTTP for CouchDB and Elasticsearch. Listings and browses pass
 * through StoreResultAsync, which times them and turns any non-cancellation exception into a
 * failed result. Each engine's rows are built as named cells that Flat turns into columns. Every
 * call opens and disposes its own client, socket or HttpClient, so nothing is held between calls.
 * Credentials come from the profile's user name and a Password option in its additional options.
 */
using System.Data.Common;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using MongoDB.Bson;
using MongoDB.Driver;
using StackExchange.Redis;

namespace Lorlato.Infrastructure.Databases;

/// <summary>
/// The engines outside the relational family, as far as their family goes: document stores
/// (MongoDB through MongoDB.Driver, CouchDB over its HTTP API) list collections and filter by key;
/// key-value stores (Redis through StackExchange.Redis, memcached over its text protocol) have one
/// browse view, "keys", with each key's type or flags beside its value; search engines are browsed
/// as a flat table (Elasticsearch over its HTTP API, its indices from <c>GET _cat/indices</c>).
/// None of them runs SQL. No Cassandra client is to be had, so Cassandra connections say so.
/// </summary>
public sealed partial class DatabaseService
{
    /// <summary>The server's version, which only a working connection can tell.</summary>
    private static async Task<string> StoreVersionAsync(DatabaseConnectionProfile profile, CancellationToken cancellationToken)
    {
        // Any engine not named here falls to the default branch and gets the Cassandra error;
        // TestConnectionAsync sends only non-relational engines to this method.
        switch (profile.Engine)
        {
            case DatabaseEngine.MongoDb:
                using (var mongo = Mongo(profile))
                {
                    // buildInfo runs against the profile's database, or "test" when none is set.
                    // Reading "version" throws if the field is absent or not a string, and
                    // TestConnectionAsync's catch reports that message.
                    var info = await MongoDatabase(mongo, profile).RunCommandAsync<BsonDocument>(new BsonDocument("buildInfo", 1), cancellationToken: cancellationToken);
                    return info["version"].AsString;
                }
            case DatabaseEngine.Redis:
                await using (var redis = await RedisAsync(profile))
                {
                    // RedisAsync configures a single endpoint, so the first server is that one;
                    // its Version is what the multiplexer learned while connecting.
                    return redis.GetServers()[0].Version.ToString();
                }
            case DatabaseEngine.Memcached:
                // memcached answers with one line, "VERSION " and the number, then CRLF. Trim
                // drops the line end and the prefix is cut, leaving the bare version text.
                return Encoding.UTF8.GetString(await MemcachedAsync(profile, "version", cancellationToken)).Trim().Replace("VERSION ", string.Empty);
            case DatabaseEngine.CouchDb:
                // An empty path GETs the server root; CouchDB puts its version as a top-level
                // string there.
                return (await HttpJsonAsync(profile, string.Empty, null, cancellationToken)).GetProperty("version").GetString()!;
            case DatabaseEngine.Elasticsearch:
                // Elasticsearch nests the same information as version.number in its root document.
                return (await HttpJsonAsync(profile, string.Empty, null, cancellationToken)).GetProperty("version").GetProperty("number").GetString()!;
            default:
                throw NoCassandraClient();
        }
    }

    /// <summary>Collections, CouchDB's databases, the key-value view or Elasticsearch's indices, each row's "name" its table.</summary>
    private static Task<DatabaseQueryResult> ListStoreAsync(DatabaseConnectionProfile profile, CancellationToken cancellationToken) => StoreResultAsync(async () =>
    {
        switch (profile.Engine)
        {
            case DatabaseEngine.MongoDb:
                using (var mongo = Mongo(profile))
                {
                    // The cursor is drained into a list, then sorted ordinally, so "B" comes
                    // before "a".
                    var names = await (await MongoDatabase(mongo, profile).ListCollectionNamesAsync(cancellationToken: cancellationToken)).ToListAsync(cancellationToken);
                    return Flat(names.Order(StringComparer.Ordinal).Select(n => new[] { ("name", (string?)n) }));
                }
            case DatabaseEngine.Redis or DatabaseEngine.Memcached:
                // Redis and memcached have no containers to list, so one fixed row named "keys"
                // stands for the whole key space; their browse branches never read request.Table.
                return Flat([[("name", "keys")]]);
            case DatabaseEngine.CouchDb:
                var databases = await HttpJsonAsync(profile, "_all_dbs", null, cancellationToken);
                // _all_dbs returns a JSON array of database names, kept in the order the server
                // sends them.
                return Flat(databases.EnumerateArray().Select(d => new[] { ("name", d.GetString()) }));
            case DatabaseEngine.Elasticsearch:
                var indices = await HttpJsonAsync(profile, "_cat/indices?format=json", null, cancellationToken);
                // With format=json each index is one JSON object. Every field becomes a column,
                // with "index" renamed to "name" so the table list finds it as it does for the
                // other engines. Numbers and other non-strings keep their raw JSON text through
                // Cell.
                return Flat(indices.EnumerateArray().OrderBy(i => i.GetProperty("index").GetString(), StringComparer.Ordinal)
                    .Select(i => i.EnumerateObject().Select(f => (f.Name == "index" ? "name" : f.Name, Cell(f.Value)))));
            default:
                throw NoCassandraClient();
        }
    });

    /// <summary>One page of a collection, of the keys or of an index; the filter is text the key (or, in an index, any field) contains.</summary>
    private static Task<DatabaseQueryResult> BrowseStoreAsync(DatabaseConnectionProfile profile, DatabaseTableBrowseRequest request, CancellationToken cancellationToken) => StoreResultAsync(async () =>
    {
        // A page size below 1 is raised to 1 and a negative page index to 0; page 2 of size 50
        // skips 100 entries.
        var size = Math.Max(1, request.PageSize);
        var skip = Math.Max(0, request.PageIndex) * size;
        // An absent filter becomes empty, which matches everything in every branch: an empty Mongo
        // match, a Redis pattern of "**", an always-true Contains, an empty CouchDB selector, and
        // no Elasticsearch query.
        var filter = request.Filter?.Trim() ?? string.Empty;
        // Only the MongoDB, CouchDB and Elasticsearch branches use the sort column; the key-value
        // branches always sort by key and honour only SortDescending.
        var sort = string.IsNullOrWhiteSpace(request.SortColumn) ? null : request.SortColumn;
        switch (profile.Engine)
        {
            case DatabaseEngine.MongoDb:
                using (var mongo = Mongo(profile))
                {
                    var collection = MongoDatabase(mongo, profile).GetCollection<BsonDocument>(request.Table);
                    // The key is matched as text, whatever type the _id has.
                    var match = filter.Length == 0 ? new BsonDocument() : new BsonDocument("$expr", new BsonDocument("$regexMatch", new BsonDocument
                    {
                        { "input", new BsonDocument("$toString", "$_id") },
                        { "regex", Regex.Escape(filter) },
                    }));
                    // With an empty filter the match is an empty document, which selects every
                    // document in the collection.
                    var find = collection.Find(match);
                    // The sort column is used as a field name, with 1 for ascending and -1 for
                    // descending.
                    if (sort is not null) find = find.Sort(new BsonDocument(sort, request.SortDescending ? -1 : 1));
                    var documents = await find.Skip(skip).Limit(size).ToListAsync(cancellationToken);
                    // Each document's top-level fields become one row. Nested documents and arrays
                    // are rendered as JSON text, BSON null becomes a null cell, and any other
                    // value uses ToString. Documents with different fields widen the column set.
                    return Flat(documents.Select(d => d.Elements.Select(e => (e.Name, e.Value.IsBsonNull ? null : e.Value is BsonDocument or BsonArray ? e.Value.ToJson() : e.Value.ToString()))));
                }
            case DatabaseEngine.Redis:
                await using (var redis = await RedisAsync(profile))
                {
                    // A Database value that parses as an integer picks the Redis database, so "3"
                    // selects database 3; anything else, such as "cache", falls back to 0.
                    var database = redis.GetDatabase(int.TryParse(profile.Database, out var number) ? number : 0);
                    // Glob characters *, ?, [, ] and backslash are escaped with a backslash so
                    // they match literally. The result is then wrapped in * so a key only has to
                    // contain the filter; "a*b" becomes "*a\*b*".
                    var pattern = "*" + Regex.Replace(filter, @"[*?\[\]\\]", @"\$0") + "*";
                    var keys = new List<string>();
                    // All matching keys are collected before paging, because the page is taken
                    // from the ordinally sorted list in Page rather than in the server's order.
                    await foreach (var key in redis.GetServers()[0].KeysAsync(database.Database, pattern).WithCancellation(cancellationToken)) keys.Add(key!);
                    var rows = new List<(string, string?)[]>();
                    foreach (var key in Page(keys, request, skip, size))
                    {
                        // The type is read per key so RedisValueAsync knows which command reads
                        // the value. A key that vanishes after the scan reports None and gets a
                        // null value.
                        var type = await database.KeyTypeAsync(key);
                        rows.Add([("key", key), ("type", type.ToString().ToLowerInvariant()), ("value", await RedisValueAsync(database, key, type))]);
                    }
                    return Flat(rows);
                }
            case DatabaseEngine.Memcached:
                // lru_crawler metadump lists every live key (URL-encoded); get then reads their values and flags.
                var dump = Encoding.UTF8.GetString(await MemcachedAsync(profile, "lru_crawler metadump all", cancellationToken));
                // Each dump line begins with a "key=" field holding the percent-encoded key,
                // followed by space-separated metadata. That first field, minus "key=", is
                // unescaped, so "key=user%3A1 exp=-1" yields "user:1". The filter is then a
                // case-sensitive substring match.
                var cached = dump.Split('\n').Where(l => l.StartsWith("key=")).Select(l => Uri.UnescapeDataString(l.Split(' ')[0][4..]))
                    .Where(k => k.Contains(filter, StringComparison.Ordinal)).ToList();
                var page = Page(cached, request, skip, size).ToList();
                // A single multi-key get fetches the whole page's values in one round trip; an
                // empty page sends nothing.
                var values = page.Count == 0 ? [] : MemcachedValues(await MemcachedAsync(profile, "get " + string.Join(' ', page), cancellationToken));
                // A key that expired or was evicted between the dump and the get has no VALUE
                // block and is dropped, so a page can hold fewer rows than its size.
                return Flat(page.Where(values.ContainsKey).Select(k => new[] { ("key", (string?)k), ("flags", values[k].Flags), ("value", values[k].Value) }));
            case DatabaseEngine.CouchDb:
                // The selector applies an escaped regular expression to _id, so the filter matches
                // as literal text anywhere in the id.
                var selector = filter.Length == 0 ? new JsonObject() : new JsonObject { ["_id"] = new JsonObject { ["$regex"] = Regex.Escape(filter) } };
                var query = new JsonObject { ["selector"] = selector, ["skip"] = skip, ["limit"] = size };
                // CouchDB takes sort as an array of single-field objects. If the server refuses
                // the query, HttpJsonAsync throws its answer and StoreResultAsync makes it the
                // error.
                if (sort is not null) query["sort"] = new JsonArray(new JsonObject { [sort] = request.SortDescending ? "desc" : "asc" });
                // The database name is percent-escaped, so a name with a slash stays a single path
                // segment.
                var found = await HttpJsonAsync(profile, Uri.EscapeDataString(request.Table) + "/_find", query, cancellationToken);
                // Each returned document's top-level fields, including those the server adds such
                // as _id, become the row's cells.
                return Flat(found.GetProperty("docs").EnumerateArray().Select(d => d.EnumerateObject().Select(f => (f.Name, Cell(f.Value)))));
            case DatabaseEngine.Elasticsearch:
                var search = new JsonObject { ["from"] = skip, ["size"] = size };
                // Query-string syntax characters and spaces are backslash-escaped so the filter is
                // searched as literal text, surrounded by * wildcards. No field is named, so the
                // index's default fields are searched.
                if (filter.Length > 0) search["query"] = new JsonObject { ["query_string"] = new JsonObject { ["query"] = "*" + Regex.Replace(filter, @"[+\-=&|><!(){}\[\]^""~*?:\\/ ]", @"\$0") + "*" } };
                // Elasticsearch's sort form nests the direction under "order" for the named field.
                if (sort is not null) search["sort"] = new JsonArray(new JsonObject { [sort] = new JsonObject { ["order"] = request.SortDescending ? "desc" : "asc" } });
                var hits = await HttpJsonAsync(profile, Uri.EscapeDataString(request.Table) + "/_search", search, cancellationToken);
                // hits.hits holds the page's documents. Each row is the document's _source fields,
                // with the hit's _id prepended so it comes out as the first column.
                return Flat(hits.GetProperty("hits").GetProperty("hits").EnumerateArray()
                    .Select(h => h.GetProperty("_source").EnumerateObject().Select(f => (f.Name, Cell(f.Value))).Prepend(("_id", h.GetProperty("_id").GetString()))));
            default:
                throw NoCassandraClient();
        }
    });

    /// <summary>
    /// The default branches here and OpenAsync's Cassandra case all throw this one message.
    /// </summary>
    private static NotSupportedException NoCassandraClient() =>
        new("No Cassandra client is to be had for this program (the package registry serves none), so Cassandra connections cannot be made.");

    /// <summary>Runs a listing or browse, its failure (the server's or the driver's message) kept in the result.</summary>
    private static async Task<DatabaseQueryResult> StoreResultAsync(Func<Task<DatabaseQueryResult>> call)
    {
        // The clock covers the whole call, including connecting to the server.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        DatabaseQueryResult result;
        // Cancellation is let through to the caller; any other exception's message becomes the
        // result's error instead of propagating.
        try
        {
            result = await call();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            result = Failure(ex.Message);
        }

        // The duration is set on success and failure alike.
        result.Duration = clock.Elapsed;
        return result;
    }

    /// <summary>A row set from rows of named cells; the columns are every name in the order first met.</summary>
    private static DatabaseQueryResult Flat(IEnumerable<IEnumerable<(string Column, string? Value)>> rows)
    {
        var result = new DatabaseQueryResult();
        // Each row is turned into a name-to-value map; a row that names the same column twice
        // throws here, and StoreResultAsync reports it as the error.
        var cells = rows.Select(r => r.ToDictionary(c => c.Column, c => c.Value)).ToList();
        // Distinct keeps first-seen order: rows {a, b} then {b, c} give columns a, b, c.
        foreach (var name in cells.SelectMany(r => r.Keys).Distinct())
        {
            result.Columns.Add(new DatabaseResultColumn { Name = name });
        }

        // A row lacking one of the columns gets a null cell in that position.
        result.Rows = cells.Select(r => result.Columns.Select(c => r.GetValueOrDefault(c.Name)).ToList()).ToList();
        return result;
    }

    /// <summary>A key-value page: the keys sorted (descending when asked), then the page's slice.</summary>
    private static IEnumerable<string> Page(List<string> keys, DatabaseTableBrowseRequest request, int skip, int size) =>
        (request.SortDescending ? keys.OrderDescending(StringComparer.Ordinal) : keys.Order(StringComparer.Ordinal)).Skip(skip).Take(size);

    /// <summary>
    /// JSON strings lose their quotes and JSON null becomes null; numbers, booleans, objects and
    /// arrays keep their raw text, so 42 gives "42" and {"x":1} stays as that JSON.
    /// </summary>
    private static string? Cell(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Null => null,
        JsonValueKind.String => value.GetString(),
        _ => value.GetRawText(),
    };

    /// <summary>An option from the profile's <c>key=value;…</c> additional options, such as <c>Password</c>.</summary>
    private static string? Option(DatabaseConnectionProfile profile, string name) =>
        new DbConnectionStringBuilder { ConnectionString = profile.AdditionalOptions ?? string.Empty }.TryGetValue(name, out var value) ? value?.ToString() : null;

    /// <summary>
    /// Builds a client for a single server, which callers dispose after each operation.
    /// </summary>
    private static MongoClient Mongo(DatabaseConnectionProfile profile)
    {
        var settings = new MongoClientSettings
        {
            Server = new MongoServerAddress(profile.Host, Port(profile)),
            UseTls = profile.UseSsl,
            AllowInsecureTls = profile.TrustServerCertificate,
            // The driver waits this long for a server before it gives up with its own account of why.
            ServerSelectionTimeout = TimeSpan.FromSeconds(5),
        };
        // The user authenticates against the "admin" database. The password comes from the
        // Password option and is null when the option is absent.
        if (!string.IsNullOrEmpty(profile.Username)) settings.Credential = MongoCredential.CreateCredential("admin", profile.Username, Option(profile, "Password"));
        return new MongoClient(settings);
    }

    /// <summary>The profile's database, or the shell's default "test".</summary>
    private static IMongoDatabase MongoDatabase(MongoClient mongo, DatabaseConnectionProfile profile) => mongo.GetDatabase(profile.Database ?? "test");

    /// <summary>
    /// The caller owns the returned multiplexer and disposes it.
    /// </summary>
    private static Task<ConnectionMultiplexer> RedisAsync(DatabaseConnectionProfile profile)
    {
        var options = new ConfigurationOptions
        {
            EndPoints = { { profile.Host, Port(profile) } },
            User = string.IsNullOrEmpty(profile.Username) ? null : profile.Username,
            Password = Option(profile, "Password"),
            Ssl = profile.UseSsl,
        };
        // With TrustServerCertificate set, the validation callback accepts any server certificate.
        if (profile.TrustServerCertificate) options.CertificateValidation += delegate { return true; };
        return ConnectionMultiplexer.ConnectAsync(options);
    }

    /// <summary>A string as it is; a hash, list, set or sorted set as JSON.</summary>
    private static async Task<string?> RedisValueAsync(IDatabase database, string key, RedisType type) => type switch
    {
        RedisType.String => await database.StringGetAsync(key),
        RedisType.Hash => JsonSerializer.Serialize((await database.HashGetAllAsync(key)).ToDictionary(e => e.Name.ToString(), e => e.Value.ToString())),
        RedisType.List => JsonSerializer.Serialize((await database.ListRangeAsync(key)).Select(v => v.ToString())),
        RedisType.Set => JsonSerializer.Serialize((await database.SetMembersAsync(key)).Select(v => v.ToString())),
        RedisType.SortedSet => JsonSerializer.Serialize((await database.SortedSetRangeByRankWithScoresAsync(key)).ToDictionary(e => e.Element.ToString(), e => e.Score)),
        _ => null,
    };

    /// <summary>Sends one text-protocol command to memcached and reads its whole reply.</summary>
    private static async Task<byte[]> MemcachedAsync(DatabaseConnectionProfile profile, string command, CancellationToken cancellationToken)
    {
        // Each command uses its own TCP connection, closed when the method returns.
        using var tcp = new TcpClient();
        await tcp.ConnectAsync(profile.Host, Port(profile), cancellationToken);
        var stream = tcp.GetStream();
        // The text protocol ends every command with CRLF.
        await stream.WriteAsync(Encoding.UTF8.GetBytes(command + "\r\n"), cancellationToken);
        var reply = new MemoryStream();
        var chunk = new byte[16384];
        // A listing or get ends with END; version and errors are one line.
        bool Whole(ReadOnlySpan<byte> text) => text.EndsWith("\r\n"u8) && (text.EndsWith("END\r\n"u8) || !text.StartsWith("VALUE "u8) && !text.StartsWith("key="u8));
        // Reading stops once the reply is whole. A get or metadump reply is whole at "END\r\n";
        // any other reply is whole at its first line end. So "VERSION …\r\n" stops after one read,
        // while a get keeps reading until END. An empty get reply is just "END\r\n".
        while (!Whole(reply.GetBuffer().AsSpan(0, (int)reply.Length)))
        {
            var read = await stream.ReadAsync(chunk, cancellationToken);
            // A read of zero bytes means the server closed the connection before the reply was
            // whole.
            if (read == 0) throw new IOException("memcached closed the connection.");
            reply.Write(chunk, 0, read);
        }

        var answer = reply.ToArray();
        var first = Encoding.UTF8.GetString(answer).Split("\r\n")[0];
        // Only the first line is checked; a protocol error line becomes an exception that
        // StoreResultAsync reports.
        if (first is "ERROR" || first.StartsWith("CLIENT_ERROR") || first.StartsWith("SERVER_ERROR") || first.StartsWith("BUSY")) throw new InvalidOperationException("memcached: " + first);
        return answer;
    }

    /// <summary>The VALUE blocks of a get reply, each read by its byte count.</summary>
    private static Dictionary<string, (string Flags, string Value)> MemcachedValues(byte[] reply)
    {
        var values = new Dictionary<string, (string, string)>();
        // at points to the start of the next header line.
        var at = 0;
        while (true)
        {
            // Each block is a header "VALUE key flags bytes", the data, then CRLF. For "VALUE k 0
            // 3\r\nabc\r\nEND\r\n", end is 12, the data runs from 13 to 15, and at becomes 13+3+2
            // = 18, where END starts.
            var end = Array.IndexOf(reply, (byte)'\n', at);
            var header = Encoding.UTF8.GetString(reply, at, end - at).TrimEnd('\r').Split(' ');
            // "END" or any other line that is not a VALUE header ends the walk.
            if (header is not ["VALUE", var key, var flags, var length, ..]) return values;
            var bytes = int.Parse(length);
            // The data is read by its byte count rather than up to a line end, so a value
            // containing CRLF is read whole.
            values[key] = (flags, Encoding.UTF8.GetString(reply, end + 1, bytes));
            at = end + 1 + bytes + 2;
        }
    }

    /// <summary>GETs (or, with a body, POSTs JSON to) a path of an HTTP engine; a refusal throws with the server's answer.</summary>
    private static async Task<JsonElement> HttpJsonAsync(DatabaseConnectionProfile profile, string path, JsonNode? body, CancellationToken cancellationToken)
    {
        // Each request gets a new handler and client, which are disposed along with the
        // HttpClient.
        var handler = new SocketsHttpHandler();
        if (profile.TrustServerCertificate) handler.SslOptions.RemoteCertificateValidationCallback = delegate { return true; };
        using var http = new HttpClient(handler);
        // The path is appended as given, so callers escape names themselves.
        using var request = new HttpRequestMessage(body is null ? HttpMethod.Get : HttpMethod.Post, $"{(profile.UseSsl ? "https" : "http")}://{profile.Host}:{Port(profile)}/{path}");
        if (body is not null) request.Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json");
        if (!string.IsNullOrEmpty(profile.Username))
        {
            // Basic authentication sends "user:password"; an absent Password option leaves the
            // part after the colon empty.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{profile.Username}:{Option(profile, "Password")}")));
        }

        using var response = await http.SendAsync(request, cancellationToken);
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        // A non-success status throws with the status code, reason and body, which
        // StoreResultAsync turns into the result's error.
        if (!response.IsSuccessStatusCode) throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase}: {text}");
        return JsonSerializer.Deserialize<JsonElement>(text);
    }
}
