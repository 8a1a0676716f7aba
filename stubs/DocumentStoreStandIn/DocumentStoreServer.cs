// Stand-in for the HTTP JSON APIs of CouchDB and Elasticsearch (no such server runs here): a loopback
// HTTP server over a folder of documents, <collection>/<id>.json, answering the endpoints
// Lorlato's DatabaseService calls from the documents it holds. A collection is a CouchDB database
// or an Elasticsearch index.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace DocumentStoreStandIn;

public enum DocumentStoreFlavour
{
    CouchDb,
    Elasticsearch,
}

/// <summary>
/// Serves <c>GET /</c> for both flavours; for CouchDB <c>GET /_all_dbs</c> and <c>POST /{db}/_find</c>
/// (selector fields by value or <c>$regex</c>, skip, limit, sort); for Elasticsearch
/// <c>GET /_cat/indices?format=json</c> and <c>POST /{index}/_search</c> (from, size, sort, and a
/// <c>query_string</c> query read as text that any field contains).
/// </summary>
public sealed class DocumentStoreServer : IDisposable
{
    private readonly string _folder;
    private readonly DocumentStoreFlavour _flavour;
    private readonly HttpListener _listener = new();

    /// <summary>Starts listening on <paramref name="port"/> of 127.0.0.1, or on a free one when it is 0.</summary>
    public DocumentStoreServer(string folder, DocumentStoreFlavour flavour, int port = 0)
    {
        _folder = folder;
        _flavour = flavour;
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        Port = port;
        BaseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception e) { Send(context, 500, new JsonObject { ["error"] = e.Message }); }
            }
        });
    }

    public int Port { get; }
    public string BaseUrl { get; }

    public void Dispose() => _listener.Close();

    private void Handle(HttpListenerContext context)
    {
        var path = context.Request.Url!.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        var body = context.Request.HasEntityBody ? JsonNode.Parse(new StreamReader(context.Request.InputStream).ReadToEnd())!.AsObject() : new JsonObject();
        var collections = Directory.EnumerateDirectories(_folder).Select(Path.GetFileName).Order(StringComparer.Ordinal).ToList();
        switch (_flavour, path)
        {
            case (DocumentStoreFlavour.CouchDb, [""]):
                Send(context, 200, new JsonObject { ["couchdb"] = "Welcome", ["version"] = "3.3.3", ["vendor"] = new JsonObject { ["name"] = "Lorlato stand-in" } });
                return;
            case (DocumentStoreFlavour.Elasticsearch, [""]):
                Send(context, 200, new JsonObject { ["name"] = "stand-in", ["cluster_name"] = "lorlato", ["version"] = new JsonObject { ["number"] = "8.15.0" }, ["tagline"] = "You Know, for Search" });
                return;
            case (DocumentStoreFlavour.CouchDb, ["_all_dbs"]):
                Send(context, 200, new JsonArray(collections.Select(c => (JsonNode?)c).ToArray()));
                return;
            case (DocumentStoreFlavour.Elasticsearch, ["_cat", "indices"]):
                Send(context, 200, new JsonArray(collections.Select(c => (JsonNode?)new JsonObject
                {
                    ["health"] = "green", ["status"] = "open", ["index"] = c, ["docs.count"] = Documents(c).Count.ToString(),
                }).ToArray()));
                return;
            case (DocumentStoreFlavour.CouchDb, [var db, "_find"]) when context.Request.HttpMethod == "POST":
                if (!collections.Contains(db)) { Send(context, 404, new JsonObject { ["error"] = "not_found", ["reason"] = "Database does not exist." }); return; }
                var selector = body["selector"]?.AsObject() ?? new JsonObject();
                var docs = Sorted(Documents(db).Where(d => selector.All(s => Selects(d[s.Key], s.Value))), body["sort"], order => order.GetValue<string>());
                Send(context, 200, new JsonObject { ["docs"] = Page(docs, body["skip"], body["limit"], 25) });
                return;
            case (DocumentStoreFlavour.Elasticsearch, [var index, "_search"]) when context.Request.HttpMethod == "POST":
                if (!collections.Contains(index))
                {
                    var reason = $"no such index [{index}]";
                    Send(context, 404, new JsonObject { ["error"] = new JsonObject { ["type"] = "index_not_found_exception", ["reason"] = reason }, ["status"] = 404 });
                    return;
                }
                var text = (string?)body["query"]?["query_string"]?["query"] is { } query ? Regex.Replace(query.Trim('*'), @"\\(.)", "$1") : null;
                var hits = Sorted(Documents(index).Where(d => text is null || d.Where(f => f.Key != "_id").Any(f => Text(f.Value)?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)),
                    body["sort"], order => (string)order["order"]!);
                var all = hits.Count;
                var page = Page(hits, body["from"], body["size"], 10).Select(d =>
                {
                    var source = d.DeepClone().AsObject();
                    var id = (string)source["_id"]!;
                    source.Remove("_id");
                    return (JsonNode?)new JsonObject { ["_index"] = index, ["_id"] = id, ["_score"] = 1.0, ["_source"] = source };
                }).ToArray();
                Send(context, 200, new JsonObject
                {
                    ["took"] = 0, ["timed_out"] = false,
                    ["hits"] = new JsonObject { ["total"] = new JsonObject { ["value"] = all, ["relation"] = "eq" }, ["hits"] = new JsonArray(page) },
                });
                return;
            default:
                Send(context, 404, new JsonObject { ["error"] = "not_found", ["reason"] = $"No {_flavour} endpoint {context.Request.HttpMethod} /{string.Join('/', path)} here." });
                return;
        }
    }

    /// <summary>The collection's documents in id order, each with its id as <c>_id</c>.</summary>
    private List<JsonObject> Documents(string collection) =>
        Directory.EnumerateFiles(Path.Combine(_folder, collection), "*.json").Order(StringComparer.Ordinal).Select(file =>
        {
            var document = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
            document.Remove("_id");
            document.Insert(0, "_id", Path.GetFileNameWithoutExtension(file));
            return document;
        }).ToList();

    /// <summary>A selector condition: a value equal to the field's, or <c>{"$regex": …}</c> matching it.</summary>
    private static bool Selects(JsonNode? field, JsonNode? condition) =>
        condition is JsonObject { Count: 1 } op && op["$regex"] is { } regex
            ? Text(field) is { } value && Regex.IsMatch(value, (string)regex!)
            : Text(field) == Text(condition);

    /// <summary>Sorts by the first <c>[{field: order}]</c> entry of a sort list, numbers as numbers.</summary>
    private static List<JsonObject> Sorted(IEnumerable<JsonObject> documents, JsonNode? sort, Func<JsonNode, string> direction)
    {
        if (sort?.AsArray().FirstOrDefault()?.AsObject().FirstOrDefault() is not { Key: { } field, Value: { } order }) return documents.ToList();
        var sorted = documents.OrderBy(d => d[field], Comparer<JsonNode?>.Create((a, b) =>
            double.TryParse(Text(a), out var x) && double.TryParse(Text(b), out var y) ? x.CompareTo(y) : string.CompareOrdinal(Text(a), Text(b))));
        return (direction(order) == "desc" ? sorted.Reverse() : sorted).ToList();
    }

    private static JsonArray Page(List<JsonObject> documents, JsonNode? skip, JsonNode? take, int defaultTake) =>
        new(documents.Skip((int?)skip ?? 0).Take((int?)take ?? defaultTake).Select(d => (JsonNode?)d.DeepClone()).ToArray());

    private static string? Text(JsonNode? node) => node switch
    {
        null => null,
        JsonValue value when value.TryGetValue<string>(out var text) => text,
        _ => node.ToJsonString(),
    };

    private static void Send(HttpListenerContext context, int status, JsonNode body)
    {
        var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }
}
