// Stand-in for the detached session server the desktop pairs with, which is not part of this
// project and cannot be had. It is written from the client's calls (Lorlato.Client's
// LorlatoServerClient) and the frames of Lorlato.Server.Contracts alone. It listens on loopback
// and refuses any request without its bearer token (401):
//   GET /sessions  the sessions it holds that have blocks, as the rows RemoteSessionListCodec reads;
//   /ws            a WebSocket whose first frame attaches to a session (made on first use; a blank id,
//                  as a pairing check sends, opens none) and replays the blocks after the sequence
//                  given as a Snapshot.
// A prompt is answered in Token (and Thinking) frames: through the AI provider stand-in's streamed
// /chat/completions when its base URL is given, else the prompt restated. "run <command>" asks for a
// tool run: a ToolCall frame waits for approval and the answer decides the reply (nothing is run
// here). A prompt ending in "x or y?" raises a Question whose answer decides the reply. Interrupt
// stops the turn; a client that detaches (closes its socket) stops getting frames, the session
// stays. Each frame of a reply carries the sequence of its block; a turn ends with an empty Snapshot
// whose LastSeenSequence is the session's last, the point a later attach resumes from.
// Start: dotnet run --project stubs/SessionServer -- --token TOKEN [--port N] [--ai AI_BASE_URL]
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Lorlato.Server.Contracts;

namespace Lorlato.Stubs.SessionServer;

public sealed class SessionServerStandIn : IDisposable
{
    /// <summary>camelCase names and kinds as numbers, as the client writes and reads frames.</summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private static readonly Regex ToolRun = new(@"^\s*run\s+(.+?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    private static readonly Regex Choice = new(@"(\S+)\s+or\s+(\S+?)\s*\?\s*$");
    private static readonly HttpClient Http = new();
    private readonly HttpListener _listener = new();
    private readonly string _token;
    private readonly string? _aiBaseUrl;
    private readonly Dictionary<string, Hosted> _sessions = [];

    public SessionServerStandIn(string token, string? aiBaseUrl = null, int port = 0)
    {
        _token = token;
        _aiBaseUrl = aiBaseUrl?.TrimEnd('/');
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
        _listener.Start();
        _ = Task.Run(AcceptLoopAsync);
    }

    public string BaseUrl { get; }

    /// <summary>The link the desktop's pairing field takes, in the client's lorlato://pair form.</summary>
    public string PairingLink(string name) =>
        $"lorlato://pair?url={Uri.EscapeDataString(BaseUrl)}&token={Uri.EscapeDataString(_token)}&name={Uri.EscapeDataString(name)}";

    public static void Main(string[] args)
    {
        string? Arg(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
        using var server = new SessionServerStandIn(Arg("--token") ?? Guid.NewGuid().ToString("N"), Arg("--ai"), int.Parse(Arg("--port") ?? "0"));
        Console.WriteLine(server.BaseUrl);
        Console.WriteLine(server.PairingLink(Arg("--name") ?? "session server"));
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => _listener.Close();

    private async Task AcceptLoopAsync()
    {
        try
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                _ = Task.Run(() => ServeAsync(context));
            }
        }
        catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or InvalidOperationException)
        {
            // Disposed: the server has stopped.
        }
    }

    private async Task ServeAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url!.AbsolutePath.TrimEnd('/');
        if (request.Headers["Authorization"] != $"Bearer {_token}")
        {
            context.Response.StatusCode = 401;
        }
        else if (path == "/ws" && request.IsWebSocketRequest)
        {
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            await ConverseAsync(new Client(socket));
            return;
        }
        else if (path == "/sessions" && request.HttpMethod == "GET")
        {
            JsonArray rows;
            lock (_sessions)
            {
                rows = new JsonArray(_sessions.Values.Where(h => h.Session.Blocks.Count > 0).OrderByDescending(h => h.UpdatedAtUtc)
                    .Select(h => (JsonNode?)h.Row()).ToArray());
            }

            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(rows.ToJsonString()));
        }
        else
        {
            context.Response.StatusCode = 404;
        }

        context.Response.Close();
    }

    /// <summary>Attaches on the first frame, then takes the client's prompts, answers and interrupts.</summary>
    private async Task ConverseAsync(Client client)
    {
        Hosted? hosted = null;
        try
        {
            await foreach (var frame in client.ReadAsync())
            {
                if (hosted is null)
                {
                    if (frame.Kind != FrameKind.Attach || string.IsNullOrWhiteSpace(frame.SessionId)) continue;
                    lock (_sessions)
                    {
                        hosted = _sessions.TryGetValue(frame.SessionId, out var known) ? known : _sessions[frame.SessionId] = new Hosted(frame.SessionId);
                    }

                    await hosted.AttachAsync(client, frame.LastSeenSequence);
                    continue;
                }

                switch (frame.Kind)
                {
                    case FrameKind.Prompt:
                        _ = RunTurnAsync(hosted, frame.Text ?? string.Empty);
                        break;
                    case FrameKind.Answer or FrameKind.Approve:
                        hosted.Answer(frame.ApprovalId ?? frame.QuestionId, frame.ChoiceId ?? string.Empty);
                        break;
                    case FrameKind.Interrupt:
                        hosted.Interrupt();
                        break;
                }
            }
        }
        finally
        {
            hosted?.Detach(client);
            client.Socket.Dispose();
        }
    }

    /// <summary>One turn: the prompt's block, the reply streamed as it is made, then its block.</summary>
    private async Task RunTurnAsync(Hosted hosted, string prompt)
    {
        await hosted.TurnGate.WaitAsync();
        using var turn = hosted.BeginTurn(prompt);
        var reply = new StringBuilder();
        var thinking = new StringBuilder();

        async Task SayAsync(FrameKind kind, string text)
        {
            foreach (var piece in Regex.Split(text, @"(?<=\s)").Where(p => p.Length > 0))
            {
                (kind == FrameKind.Thinking ? thinking : reply).Append(piece);
                await hosted.BroadcastAsync(new SessionFrame { Kind = kind, SessionId = hosted.Session.Id, Text = piece, LastSeenSequence = hosted.NextSequence });
                await Task.Delay(40, turn.Token);
            }
        }

        try
        {
            if (ToolRun.Match(prompt) is { Success: true } run)
            {
                var command = run.Groups[1].Value;
                var answer = await hosted.AskAsync(new SessionFrame
                {
                    Kind = FrameKind.ToolCall,
                    RequiresApproval = true,
                    ApprovalId = Guid.NewGuid().ToString("N"),
                    ToolName = "shell",
                    ToolArgumentsJson = JsonSerializer.Serialize(new { command }),
                    Text = $"The agent wants to run `{command}` on the server.",
                }, SessionState.WaitingForApproval, turn.Token);
                var approved = answer == "approve";
                hosted.Append("tool", $"shell `{command}`: {(approved ? "approved" : "rejected")}", null);
                await SayAsync(FrameKind.Token, approved ? $"Approved: `{command}` goes ahead as asked." : $"Rejected: `{command}` was not run.");
            }
            else if (Choice.Match(prompt) is { Success: true } choice)
            {
                string[] options = [choice.Groups[1].Value, choice.Groups[2].Value];
                var answer = await hosted.AskAsync(new SessionFrame
                {
                    Kind = FrameKind.Question,
                    QuestionId = Guid.NewGuid().ToString("N"),
                    Text = prompt,
                    ToolArgumentsJson = JsonSerializer.Serialize(options),
                }, SessionState.WaitingForUser, turn.Token);
                await SayAsync(FrameKind.Token, $"You chose {(answer == "choice-1" ? options[1] : options[0])}.");
            }
            else if (_aiBaseUrl is not null)
            {
                await foreach (var (field, text) in CompletionAsync(hosted.History(), turn.Token))
                {
                    await SayAsync(field == "reasoning_content" ? FrameKind.Thinking : FrameKind.Token, text);
                }
            }
            else
            {
                await SayAsync(FrameKind.Token, $"You said: {prompt}");
            }
        }
        catch (OperationCanceledException)
        {
            // Interrupted: what was said so far stays as the reply.
        }
        catch (Exception ex)
        {
            await hosted.BroadcastAsync(SessionFrame.For(FrameKind.Error, hosted.Session.Id, ex.Message));
        }
        finally
        {
            if (reply.Length > 0 || thinking.Length > 0)
            {
                hosted.Append("assistant", reply.ToString(), thinking.Length > 0 ? thinking.ToString() : null);
            }

            await hosted.EndTurnAsync();
            hosted.TurnGate.Release();
        }
    }

    /// <summary>The AI provider stand-in's streamed answer to the session's messages, as (delta field, text).</summary>
    private async IAsyncEnumerable<(string Field, string Text)> CompletionAsync(JsonArray messages, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var body = new JsonObject { ["model"] = "session-server", ["stream"] = true, ["messages"] = messages };
        using var request = new HttpRequestMessage(HttpMethod.Post, _aiBaseUrl + "/chat/completions")
        {
            Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json"),
        };
        using var response = await Http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();
        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(cancellationToken));
        while (await reader.ReadLineAsync(cancellationToken) is { } line)
        {
            if (!line.StartsWith("data: ", StringComparison.Ordinal) || line == "data: [DONE]") continue;
            var delta = JsonNode.Parse(line[6..])?["choices"]?[0]?["delta"];
            foreach (var field in new[] { "reasoning_content", "content" })
            {
                if (delta?[field]?.GetValue<string>() is { Length: > 0 } text) yield return (field, text);
            }
        }
    }

    /// <summary>One client's socket; sends are one at a time.</summary>
    private sealed class Client(WebSocket socket)
    {
        private readonly SemaphoreSlim _send = new(1, 1);

        public WebSocket Socket => socket;

        public async Task SendAsync(SessionFrame frame)
        {
            await _send.WaitAsync();
            try
            {
                await socket.SendAsync(JsonSerializer.SerializeToUtf8Bytes(frame, Json), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                _send.Release();
            }
        }

        public async IAsyncEnumerable<SessionFrame> ReadAsync()
        {
            var buffer = new byte[8192];
            while (socket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    try
                    {
                        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    }
                    catch (WebSocketException)
                    {
                        yield break;
                    }

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        try { await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None); }
                        catch (WebSocketException) { }
                        yield break;
                    }

                    message.Write(buffer, 0, result.Count);
                }
                while (!result.EndOfMessage);

                SessionFrame? frame = null;
                try
                {
                    frame = JsonSerializer.Deserialize<SessionFrame>(message.ToArray(), Json);
                }
                catch (JsonException)
                {
                    // A malformed frame is dropped.
                }

                if (frame is not null) yield return frame;
            }
        }
    }

    /// <summary>A session the server holds, with the clients attached to it and what it waits on.</summary>
    private sealed class Hosted(string id)
    {
        private readonly List<Client> _clients = [];
        private readonly SemaphoreSlim _outbox = new(1, 1);
        private readonly Lock _gate = new();
        private TaskCompletionSource<string>? _awaiting;
        private SessionFrame? _question;
        private CancellationTokenSource? _turn;

        public Session Session { get; } = new() { Id = id, Placement = SessionPlacement.Server };
        public DateTime UpdatedAtUtc { get; private set; } = DateTime.UtcNow;
        public SemaphoreSlim TurnGate { get; } = new(1, 1);

        /// <summary>The sequence the block being streamed will get.</summary>
        public long NextSequence
        {
            get { lock (_gate) return SessionRules.NextSequence(Session.LastSequence); }
        }

        public JsonObject Row()
        {
            lock (_gate)
            {
                return new JsonObject
                {
                    ["id"] = Session.Id,
                    ["title"] = Session.Title,
                    ["preview"] = SessionRules.PreviewFrom(Session),
                    ["placement"] = "server",
                    ["state"] = Session.State.ToString(),
                    ["lastSequence"] = Session.LastSequence,
                    ["blockCount"] = Session.Blocks.Count,
                    ["updatedAtUtc"] = UpdatedAtUtc,
                };
            }
        }

        /// <summary>The user and assistant blocks as chat messages for the AI provider.</summary>
        public JsonArray History()
        {
            lock (_gate)
            {
                return new JsonArray(Session.Blocks.Where(b => b.Role is "user" or "assistant")
                    .Select(b => (JsonNode?)new JsonObject { ["role"] = b.Role, ["content"] = b.Content }).ToArray());
            }
        }

        public void Append(string role, string content, string? thinking)
        {
            lock (_gate)
            {
                Session.LastSequence = SessionRules.NextSequence(Session.LastSequence);
                Session.Blocks.Add(new SessionBlock { Id = $"b{Session.LastSequence}", Sequence = Session.LastSequence, Role = role, Content = content, ThinkingContent = thinking });
                UpdatedAtUtc = DateTime.UtcNow;
            }
        }

        public CancellationTokenSource BeginTurn(string prompt)
        {
            Append("user", prompt, null);
            lock (_gate)
            {
                if (Session.Title.Length == 0) Session.Title = prompt.Length <= 60 ? prompt : prompt[..60];
                Session.State = SessionState.Running;
                return _turn = new CancellationTokenSource();
            }
        }

        public async Task EndTurnAsync()
        {
            lock (_gate)
            {
                Session.State = SessionState.Idle;
                _turn = null;
            }

            await BroadcastAsync(SessionFrame.Snapshot(Session, Session.LastSequence));
        }

        public void Interrupt()
        {
            lock (_gate) _turn?.Cancel();
        }

        /// <summary>Sends the question or approval request and waits for its answer (a choice id, or "approve"/"reject").</summary>
        public async Task<string> AskAsync(SessionFrame question, SessionState state, CancellationToken cancellationToken)
        {
            question.SessionId = Session.Id;
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_gate)
            {
                (_awaiting, _question, Session.State) = (answer, question, state);
            }

            await BroadcastAsync(question);
            try
            {
                return await answer.Task.WaitAsync(cancellationToken);
            }
            finally
            {
                lock (_gate)
                {
                    (_awaiting, _question, Session.State) = (null, null, SessionState.Running);
                }
            }
        }

        public void Answer(string? questionId, string choiceId)
        {
            lock (_gate)
            {
                if (_question is not null && (_question.ApprovalId ?? _question.QuestionId) == questionId) _awaiting?.TrySetResult(choiceId);
            }
        }

        /// <summary>Replays the blocks after the client's sequence, and what the session waits on.</summary>
        public async Task AttachAsync(Client client, long lastSeenSequence)
        {
            await _outbox.WaitAsync();
            try
            {
                SessionFrame snapshot;
                SessionFrame? question;
                lock (_gate)
                {
                    _clients.Add(client);
                    snapshot = SessionFrame.Snapshot(Session, lastSeenSequence);
                    question = _question;
                }

                await client.SendAsync(snapshot);
                if (question is not null) await client.SendAsync(question);
            }
            finally
            {
                _outbox.Release();
            }
        }

        public void Detach(Client client)
        {
            lock (_gate) _clients.Remove(client);
        }

        public async Task BroadcastAsync(SessionFrame frame)
        {
            await _outbox.WaitAsync();
            try
            {
                Client[] clients;
                lock (_gate) clients = [.. _clients];
                foreach (var client in clients)
                {
                    try
                    {
                        await client.SendAsync(frame);
                    }
                    catch (Exception ex) when (ex is WebSocketException or ObjectDisposedException)
                    {
                        Detach(client);
                    }
                }
            }
            finally
            {
                _outbox.Release();
            }
        }
    }
}
