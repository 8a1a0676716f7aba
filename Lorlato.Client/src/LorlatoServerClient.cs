using System.IO;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Lorlato.Server.Contracts;

namespace Lorlato.Client;

/// <summary>
/// The desktop's connection to a detached Lorlato Server.
///
/// It opens one real-time WebSocket and speaks the session protocol
/// (<see cref="SessionFrame"/>): it attaches to a session, streams prompts /
/// answers / approvals / interrupts out, and reads the agent's request-scoped
/// message flow back in.
///
/// This is deliberately thin — every behavioural rule (sequencing, auth, what
/// may be prompted, approvals) lives on the server. The client only carries
/// frames. Because the Server owns the work, a dropped connection here does not
/// stop the agent: the client just attaches again and replays what it missed.
/// </summary>
public sealed class LorlatoServerClient : IAsyncDisposable
{
    /// <summary>
    /// One socket per client: ClientWebSocket cannot be reconnected once closed, so a reconnect
    /// builds a new client through ConnectAsync rather than reopening this one.
    /// </summary>
    private readonly ClientWebSocket _socket = new();
    /// <summary>
    /// Only one send may be in flight on a ClientWebSocket at a time; this gate serialises
    /// SendAsync so two callers never interleave message fragments.
    /// </summary>
    private readonly SemaphoreSlim _sendGate = new(1, 1);
    /// <summary>
    /// The same options the rest of the client uses, so frames written here read back with the same
    /// camelCase names.
    /// </summary>
    private readonly JsonSerializerOptions _json = FrameJson.Options;
    private bool _disposed;

    /// <summary>The base URL this client is connected to.</summary>
    public string ServerUrl { get; }

    /// <summary>Whether the underlying socket is open.</summary>
    public bool IsConnected => _socket.State == WebSocketState.Open;

    /// <summary>
    /// Private so every instance comes from ConnectAsync and is already open and attached when the
    /// caller gets it.
    /// </summary>
    private LorlatoServerClient(string serverUrl)
    {
        ServerUrl = serverUrl;
    }

    /// <summary>
    /// Connects to a server and attaches to a session.
    ///
    /// <paramref name="sessionId"/> and <paramref name="lastSeenSequence"/> are supplied
    /// by the caller, which knows which session it means and what it has already
    /// painted. The server treats both as stateless input and rebuilds the view
    /// from them.
    /// </summary>
    public static async Task<LorlatoServerClient> ConnectAsync(
        string serverUrl,
        string token,
        string sessionId,
        long lastSeenSequence = 0,
        CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(serverUrl))
        {
            throw new ArgumentException("A server URL is required.", nameof(serverUrl));
        }

        if (string.IsNullOrWhiteSpace(token))
        {
            throw new ArgumentException("A token is required.", nameof(token));
        }

        var client = new LorlatoServerClient(serverUrl);
        try
        {
            // The socket must be open before the attach frame goes out; sending on an unopened socket
            // throws.
            await client.OpenAsync(token, cancellationToken).ConfigureAwait(false);
            // Attach is the first frame on every connection, so the server knows which session later
            // prompts belong to and what to replay after lastSeenSequence.
            await client.SendAsync(SessionFrame.Attach(sessionId, lastSeenSequence), cancellationToken)
                .ConfigureAwait(false);
            return client;
        }
        catch
        {
            await client.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>
    /// <see cref="ConnectAsync"/>, retried with back-off per <paramref name="policy"/>.
    ///
    /// Every connection re-attaches with the same token, session, and last sequence,
    /// so reconnecting is exactly "connect again" — nothing server-side changes.
    ///
    /// <paramref name="onRetry"/> is told each attempt so the caller can surface
    /// "reconnecting…" instead of going silent.
    /// </summary>
    public static async Task<LorlatoServerClient> ConnectWithRetryAsync(
        string serverUrl,
        string token,
        string sessionId,
        long lastSeenSequence = 0,
        ReconnectPolicy? policy = null,
        Action<int, string>? onRetry = null,
        CancellationToken cancellationToken = default)
    {
        policy ??= new ReconnectPolicy();
        var failures = new List<Exception>();

        // Math.Max keeps at least one attempt even when MaxAttempts is zero or negative.
        for (var attempt = 1; attempt <= Math.Max(1, policy.MaxAttempts); attempt++)
        {
            try
            {
                return await ConnectAsync(serverUrl, token, sessionId, lastSeenSequence, cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                failures.Add(ex);
                // With the default policy (MaxAttempts 6) attempts 1 to 5 retry and attempt 6
                // breaks out with six recorded failures.
                if (!policy.ShouldRetry(attempt))
                {
                    break;
                }

                onRetry?.Invoke(attempt, policy.DescribeAttempt(attempt));
                // The delay is keyed by the failed attempt, so the first retry waits InitialDelay:
                // 1s, then 2s, 4s, 8s, 16s with the defaults.
                var delay = policy.DelayForAttempt(attempt);
                if (delay > TimeSpan.Zero)
                {
                    // Cancellation during the wait throws OperationCanceledException out of this
                    // method rather than reaching the AggregateException.
                    await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                }
            }
        }

        // Reached only after every allowed attempt failed; the inner exceptions keep each failure
        // in order.
        throw new AggregateException(
            $"Could not reach the Lorlato Server at {serverUrl} after {failures.Count} attempt(s).",
            failures);
    }

    private async Task OpenAsync(string token, CancellationToken cancellationToken)
    {
        // The token is set as a request header before ConnectAsync, because headers cannot be
        // changed once the handshake has started.
        _socket.Options.SetRequestHeader("Authorization", $"Bearer {token}");
        var endpoint = WebSocketEndpoint(ServerUrl);
        await _socket.ConnectAsync(new Uri(endpoint), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Every session the Server holds, for the Desktop's history list.
    ///
    /// This is plain HTTP rather than the socket: the session list needs no part of
    /// the frame protocol, so it has no business opening and holding a WebSocket.
    /// Auth rides the header as it does on the real-time connection.
    ///
    /// Empty, never throwing: history is supplementary, so a failure must not take
    /// the screen down with it.
    /// </summary>
    public static async Task<IReadOnlyList<RemoteSessionInfo>> ListSessionsAsync(
        string serverUrl,
        string token,
        CancellationToken cancellationToken = default)
    {
        // Missing inputs return an empty list rather than throwing, keeping the never-throws
        // promise.
        if (string.IsNullOrWhiteSpace(serverUrl) || string.IsNullOrWhiteSpace(token))
        {
            return [];
        }

        try
        {
            // A fresh HttpClient per call with a 10 second timeout, so an unreachable server
            // returns an empty list quickly instead of hanging the history list.
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var baseUrl = serverUrl.TrimEnd('/')
                .Replace("wss://", "https://", StringComparison.OrdinalIgnoreCase)
                .Replace("ws://", "http://", StringComparison.OrdinalIgnoreCase);
            // A URL naming the socket endpoint, which WebSocketEndpoint accepts, lists from its base.
            if (baseUrl.EndsWith("/ws", StringComparison.OrdinalIgnoreCase))
            {
                baseUrl = baseUrl[..^"/ws".Length];
            }
            var json = await http.GetStringAsync(
                    baseUrl + "/sessions", cancellationToken).ConfigureAwait(false);
            return RemoteSessionListCodec.Parse(json);
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// The server's base URL as its WebSocket endpoint.
    ///
    /// The Desktop is handed the plain HTTP base it is paired on, but the session
    /// channel is a WebSocket. Only the leading scheme is rewritten, so an authority
    /// or path that happens to contain the text is left alone.
    ///
    /// A URL that already names the endpoint passes through untouched.
    /// </summary>
    internal static string WebSocketEndpoint(string? serverUrl)
    {
        // A null or blank URL yields "/ws"; Uri construction in OpenAsync then decides whether
        // that is usable.
        var trimmed = (serverUrl ?? string.Empty).Trim().TrimEnd('/');

        string rewritten;
        if (trimmed.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            rewritten = "wss://" + trimmed["https://".Length..];
        }
        else if (trimmed.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
        {
            rewritten = "ws://" + trimmed["http://".Length..];
        }
        else
        {
            rewritten = trimmed;
        }

        return rewritten.EndsWith("/ws", StringComparison.OrdinalIgnoreCase)
            ? rewritten
            : rewritten + "/ws";
    }

    /// <summary>Sends a frame, serialised so concurrent callers do not interleave bytes.</summary>
    public async Task SendAsync(SessionFrame frame, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(frame);

        // Serialising before taking the gate keeps the lock held only for the socket write.
        var payload = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(frame, _json));

        await _sendGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await _socket
                .SendAsync(payload, WebSocketMessageType.Text, endOfMessage: true, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            _sendGate.Release();
        }
    }

    /// <summary>Sends a prompt for the agent to work on.</summary>
    public Task PromptAsync(string sessionId, string text, CancellationToken cancellationToken = default) =>
        SendAsync(SessionFrame.For(FrameKind.Prompt, sessionId, text), cancellationToken);

    /// <summary>Answers a question the agent asked.</summary>
    public Task AnswerAsync(
        string sessionId,
        string choiceId,
        string? questionId = null,
        CancellationToken cancellationToken = default)
    {
        var frame = SessionFrame.For(FrameKind.Answer, sessionId);
        frame.ChoiceId = choiceId;
        frame.QuestionId = questionId;
        return SendAsync(frame, cancellationToken);
    }

    /// <summary>Approves or rejects a pending request such as a file write.</summary>
    public Task RespondToApprovalAsync(
        string sessionId,
        bool approved,
        string? approvalId = null,
        CancellationToken cancellationToken = default)
    {
        var frame = SessionFrame.For(FrameKind.Approve, sessionId);
        // Approval rides the ChoiceId field as the literal "approve" or "reject".
        frame.ChoiceId = approved ? "approve" : "reject";
        frame.ApprovalId = approvalId;
        return SendAsync(frame, cancellationToken);
    }

    /// <summary>Requests cancellation of the in-flight request.</summary>
    public Task InterruptAsync(string sessionId, CancellationToken cancellationToken = default) =>
        SendAsync(SessionFrame.For(FrameKind.Interrupt, sessionId), cancellationToken);

    /// <summary>
    /// The server's frames, as they arrive.
    ///
    /// This is where request-scoped message flow comes back in: token deltas,
    /// tool calls and outputs, request lifecycle, approvals, questions, and the
    /// authoritative end-of-request signal that clears busy state.
    ///
    /// Ends when the connection closes.
    /// </summary>
    public async IAsyncEnumerable<SessionFrame> ReadFramesAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // 8 KB is only the receive chunk size; larger frames are gathered across chunks into the
        // stream below.
        var buffer = new byte[8192];
        while (_socket.State == WebSocketState.Open && !cancellationToken.IsCancellationRequested)
        {
            using var message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                try
                {
                    // A dropped connection or cancellation ends the sequence quietly instead of
                    // throwing into the caller's await foreach.
                    result = await _socket
                        .ReceiveAsync(new ArraySegment<byte>(buffer), cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (WebSocketException)
                {
                    yield break;
                }
                catch (OperationCanceledException)
                {
                    yield break;
                }

                // A close frame ends the stream; any partial message already gathered is
                // discarded.
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    yield break;
                }

                message.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage);

            // Decoded only once EndOfMessage arrives, so a multi-byte UTF-8 character split across
            // chunks is not broken.
            var text = Encoding.UTF8.GetString(message.ToArray());
            SessionFrame? frame = null;
            try
            {
                frame = JsonSerializer.Deserialize<SessionFrame>(text, _json);
            }
            catch (JsonException)
            {
                // A malformed frame from the server must not end the stream.
            }

            if (frame is not null)
            {
                yield return frame;
            }
        }
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // Repeated disposal is a no-op, so the socket and gate are disposed only once.
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        try
        {
            if (_socket.State == WebSocketState.Open)
            {
                // CancellationToken.None so the close handshake is still attempted when the
                // caller's token has already fired.
                await _socket
                    .CloseAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None)
                    .ConfigureAwait(false);
            }
        }
        catch
        {
            // Best effort — the socket may already be gone.
        }
        finally
        {
            _socket.Dispose();
            _sendGate.Dispose();
        }
    }
}
