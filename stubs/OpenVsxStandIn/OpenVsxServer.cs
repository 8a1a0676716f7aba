// Stand-in for the Open VSX registry's REST API (not reachable here): a loopback HTTP server
// over a folder of .vsix files, answering search, extension details and file downloads from
// the packages it holds, in the JSON shapes the registry uses.
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace OpenVsxStandIn;

/// <summary>Serves <c>/api/-/search</c>, <c>/api/{namespace}/{name}</c> and <c>/api/{namespace}/{name}/{version}/file/{file}</c>.</summary>
public sealed class OpenVsxServer : IDisposable
{
    private readonly string _folder;
    private readonly HttpListener _listener = new();
    private readonly Dictionary<string, int> _downloads = new(StringComparer.OrdinalIgnoreCase);

    public OpenVsxServer(string folder, int port)
    {
        _folder = folder;
        Prefix = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(Prefix);
    }

    public string Prefix { get; }
    public string ApiBaseUrl => Prefix + "api";

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Handle(context); }
                catch (Exception e) { Send(context, 500, Json(new JsonObject { ["error"] = e.Message })); }
            }
        });
    }

    public void Dispose() => _listener.Close();

    private sealed record Extension(string Namespace, string Name, string Version, JsonObject Manifest, string ManifestText, string Path);

    private void Handle(HttpListenerContext context)
    {
        var parts = context.Request.Url!.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (parts.Length < 2 || parts[0] != "api") { Send(context, 404, Json(new JsonObject { ["error"] = "Not found" })); return; }
        var extensions = Load();
        if (parts is [_, "-", "search"])
        {
            var query = context.Request.QueryString["query"] ?? string.Empty;
            // Only query, size and offset are read here; the registry's other search parameters,
            // such as category, sortBy and sortOrder, are ignored.
            var size = int.TryParse(context.Request.QueryString["size"], out var s) ? s : 18;
            var offset = int.TryParse(context.Request.QueryString["offset"], out var o) ? o : 0;
            var hits = extensions.Where(e => Matches(e, query)).ToList();
            Send(context, 200, Json(new JsonObject
            {
                ["offset"] = offset,
                ["totalSize"] = hits.Count,
                ["extensions"] = new JsonArray(hits.Skip(offset).Take(size).Select(e => (JsonNode)Entry(e)).ToArray()),
            }));
            return;
        }
        var found = parts.Length >= 3 ? extensions.FirstOrDefault(e => Same(e.Namespace, parts[1]) && Same(e.Name, parts[2])) : null;
        if (found is null) { Send(context, 404, Json(new JsonObject { ["error"] = "Extension not found" })); return; }
        // Load keeps only the newest version of each extension. So a request for a specific
        // version's details, which the registry answers, gets 404 here, and so does any older
        // version's file.
        if (parts.Length == 3) { Send(context, 200, Json(Entry(found))); return; }
        if (parts is [_, _, _, var version, "file", var file] && version == found.Version)
        {
            if (file == "package.json") { Send(context, 200, Encoding.UTF8.GetBytes(found.ManifestText)); return; }
            if (file == FileName(found))
            {
                lock (_downloads) _downloads[Key(found)] = _downloads.GetValueOrDefault(Key(found)) + 1;
                Send(context, 200, File.ReadAllBytes(found.Path), "application/octet-stream");
                return;
            }
        }
        Send(context, 404, Json(new JsonObject { ["error"] = "File not found" }));
    }

    /// <summary>The newest version of each extension in the folder; unreadable packages are left out.</summary>
    private List<Extension> Load()
    {
        var list = new List<Extension>();
        foreach (var path in Directory.EnumerateFiles(_folder, "*.vsix"))
        {
            try
            {
                using var zip = ZipFile.OpenRead(path);
                using var reader = new StreamReader(zip.GetEntry("extension/package.json")!.Open());
                var text = reader.ReadToEnd();
                var manifest = JsonNode.Parse(text)!.AsObject();
                list.Add(new Extension((string)manifest["publisher"]!, (string)manifest["name"]!, (string)manifest["version"]!, manifest, text, path));
            }
            catch (Exception) { }
        }
        return list.GroupBy(Key, StringComparer.OrdinalIgnoreCase)
            .Select(g => g.OrderByDescending(e => Version.TryParse(e.Version, out var v) ? v : new Version()).First())
            .OrderBy(Key, StringComparer.OrdinalIgnoreCase).ToList();
    }

    private JsonObject Entry(Extension e)
    {
        var root = $"{ApiBaseUrl}/{e.Namespace}/{e.Name}";
        // In this stub, downloadCount counts only the downloads this process has served since it
        // started, averageRating is always null and reviewCount is always 0. The registry instead
        // reports the figures it has stored.
        return new JsonObject
        {
            ["url"] = root,
            ["namespace"] = e.Namespace,
            ["name"] = e.Name,
            ["version"] = e.Version,
            ["displayName"] = (string?)e.Manifest["displayName"] ?? e.Name,
            ["description"] = (string?)e.Manifest["description"] ?? string.Empty,
            ["downloadCount"] = _downloads.GetValueOrDefault(Key(e)),
            ["averageRating"] = null,
            ["reviewCount"] = 0,
            ["license"] = (string?)e.Manifest["license"],
            ["files"] = new JsonObject
            {
                ["download"] = $"{root}/{e.Version}/file/{FileName(e)}",
                ["manifest"] = $"{root}/{e.Version}/file/package.json",
            },
        };
    }

    private static bool Matches(Extension e, string query) =>
        query.Length == 0 || new[] { e.Namespace, e.Name, (string?)e.Manifest["displayName"], (string?)e.Manifest["description"] }
            .Any(f => f?.Contains(query, StringComparison.OrdinalIgnoreCase) == true);

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    private static string Key(Extension e) => $"{e.Namespace}.{e.Name}";
    private static string FileName(Extension e) => $"{Key(e)}-{e.Version}.vsix";
    private static byte[] Json(JsonNode node) => Encoding.UTF8.GetBytes(node.ToJsonString());

    private static void Send(HttpListenerContext context, int status, byte[] body, string type = "application/json")
    {
        context.Response.StatusCode = status;
        context.Response.ContentType = type;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }
}
