// Stand-in for an OpenAI-compatible AI provider (a local model server or a cloud API), which cannot
// be had here. It listens on loopback and serves POST {base}/chat/completions as a server-sent
// event stream. The answer is made from the request it received: a reasoning part first when the
// request asks for reasoning, then the last user message restated without its diff blocks, then
// each distinct fenced diff block the prompt carries. Start it with
// `dotnet run --project stubs/AiProvider -- [port]` (0 or none picks a free port) and point a
// tier's or a local preset's base URL at the printed address.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Lorlato.Stubs.AiProvider;

public sealed class AiProviderServer : IDisposable
{
    private static readonly Regex DiffBlock = new(@"```diff\r?\n.*?```", RegexOptions.Singleline);
    private readonly TcpListener _listener;

    public AiProviderServer(int port = 0)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = AcceptLoopAsync();
    }

    /// <summary>The OpenAI-style API root, ending in /v1.</summary>
    public string BaseUrl => $"http://localhost:{((IPEndPoint)_listener.LocalEndpoint).Port}/v1";

    /// <summary>The request bodies received so far, newest last.</summary>
    public List<JsonNode> Requests { get; } = [];

    public static void Main(string[] args)
    {
        using var server = new AiProviderServer(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine(server.BaseUrl);
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => _listener.Stop();

    private async Task AcceptLoopAsync()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        var head = new List<byte>();
        var one = new byte[1];
        while (!(head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n')
               && await stream.ReadAsync(one) == 1)
            head.Add(one[0]);

        var headers = Encoding.ASCII.GetString([.. head]).Split("\r\n");
        var requestLine = headers[0];
        var length = headers.Where(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
            .Select(h => int.Parse(h[15..].Trim())).FirstOrDefault();
        var body = new byte[length];
        await stream.ReadExactlyAsync(body);

        var parts = requestLine.Split(' ');
        if (parts.Length < 2 || parts[0] != "POST" || !parts[1].EndsWith("/chat/completions"))
        {
            await WriteAsync(stream, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
            return;
        }

        var request = JsonNode.Parse(body)!;
        lock (Requests) Requests.Add(request);
        await WriteAsync(stream, "HTTP/1.1 200 OK\r\nContent-Type: text/event-stream\r\nCache-Control: no-cache\r\nConnection: close\r\n\r\n");
        foreach (var (field, text) in Answer(request))
        {
            foreach (var piece in Regex.Split(text, @"(?<=\s)"))
            {
                if (piece.Length == 0) continue;
                var chunk = new JsonObject
                {
                    ["object"] = "chat.completion.chunk",
                    ["model"] = request["model"]?.GetValue<string>(),
                    ["choices"] = new JsonArray(new JsonObject { ["index"] = 0, ["delta"] = new JsonObject { [field] = piece } }),
                };
                await WriteAsync(stream, $"data: {chunk.ToJsonString()}\n\n");
            }
        }

        await WriteAsync(stream, "data: [DONE]\n\n");
    }

    /// <summary>The reply as (delta field, text) parts, made from the messages received.</summary>
    private static IEnumerable<(string Field, string Text)> Answer(JsonNode request)
    {
        var messages = request["messages"]!.AsArray();
        var lastUser = messages.LastOrDefault(m => m?["role"]?.GetValue<string>() == "user")?["content"]?.GetValue<string>() ?? string.Empty;
        var effort = request["reasoning_effort"]?.GetValue<string>();
        if (!string.IsNullOrEmpty(effort))
            yield return ("reasoning_content", $"Thinking ({effort}) about: {lastUser}");

        yield return ("content", $"You said: {DiffBlock.Replace(lastUser, string.Empty).Trim()}");
        var diffs = messages.SelectMany(m => DiffBlock.Matches(m?["content"]?.GetValue<string>() ?? string.Empty)).Select(m => m.Value);
        foreach (var diff in diffs.Distinct())
            yield return ("content", "\n\n" + diff + "\n");
    }

    private static Task WriteAsync(NetworkStream stream, string text) =>
        stream.WriteAsync(Encoding.UTF8.GetBytes(text)).AsTask();
}
