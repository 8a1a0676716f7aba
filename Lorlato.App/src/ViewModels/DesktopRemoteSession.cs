using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Lorlato.Client;
using Lorlato.Client.Sessions;
using Lorlato.Core.Models;
using Lorlato.Server.Contracts;

namespace Lorlato.App.ViewModels;

/// <summary>
/// One read+send session for a served conversation on the desktop, built on the shared
/// <see cref="MobileSessionState"/> projection. One long-lived authenticated connection: the
/// receive loop applies each frame to the projection and republishes the Messages collection,
/// and send/answer/approve/interrupt commands go back over the same connection.
/// </summary>
public sealed class DesktopRemoteSession : IAsyncDisposable
{
    private LorlatoServerClient? _client;
    private readonly object _gate = new();
    private CancellationTokenSource? _loop;
    private Task? _receiveTask;

    public DesktopRemoteSession(string serverUrl, string token)
    {
        ServerUrl = serverUrl;
        Token = token;
    }

    public string ServerUrl { get; }
    public string Token { get; }

    /// <summary>The shared session projection the frames are applied to.</summary>
    public MobileSessionState State { get; } = new();

    /// <summary>The rendering (cards + the optimistic tail), projected 1:1 from the shared state.</summary>
    public ObservableCollection<ChatMessage> Messages { get; } = new();

    public string? SessionId => State.SessionId;
    public bool IsConnected { get; private set; }

    /// <summary>Fires on connect/disconnect so the view can enable/disable send, Stop and the queue.</summary>
    public event Action? ConnectionChanged;

    /// <summary>Fires after every applied frame, so the view can re-render the transcript.</summary>
    public event Action? Changed;

    /// <summary>Subscribe to a conversation and start applying its replayed/live frames.</summary>
    public async Task AttachAsync(string sessionId, long lastSeenSequence = 0, CancellationToken cancellationToken = default)
    {
        // Attaching always tears down any previous loop and connection first, so two receive loops
        // never share the projection.
        await DetachAsync().ConfigureAwait(false);
        await OpenAsync(sessionId, lastSeenSequence, cancellationToken).ConfigureAwait(false);
        // The loop starts only after the connection opens, so a failed first connect throws to the
        // caller instead of retrying.
        StartReceiveLoop();
    }

    /// <summary>Send a typed follow-up prompt, echoed optimistically so it appears instantly.</summary>
    public async Task SendPromptAsync(string text, CancellationToken cancellationToken = default)
    {
        if (_client is null || string.IsNullOrWhiteSpace(text)) return;
        // The echo gets a unique optimistic key so its row exists before the server confirms it.
        lock (_gate)
        {
            State.EchoPrompt(text, $"optimistic:{Guid.NewGuid():N}");
            SyncMessages();
        }
        await _client.PromptAsync(State.SessionId, text, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Answer an interaction question with the chosen option.</summary>
    public async Task AnswerAsync(string questionId, string choiceId, CancellationToken cancellationToken = default)
    {
        if (_client is null) return;
        // The answer is marked locally before relaying it, so the choice shows even while the send
        // is in flight.
        lock (_gate)
        {
            State.MarkAnswered(questionId, choiceId);
            SyncMessages();
        }
        await _client.AnswerAsync(State.SessionId, choiceId, questionId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Record an approve/deny choice for a pending approval, then relay it. A second actor's tap is a clean no-op.</summary>
    public async Task RespondToApprovalAsync(string approvalId, bool approved, CancellationToken cancellationToken = default)
    {
        if (_client is null) return;
        // The request may already have been handled elsewhere; then nothing is relayed.
        lock (_gate)
        {
            if (!State.MarkApprovalAnswered(approvalId, approved))
            {
                State.AppendNotice("That request was already handled — nothing was run.", isError: false);
                SyncMessages();
                return;
            }

            SyncMessages();
        }
        await _client.RespondToApprovalAsync(State.SessionId, approved, approvalId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Stop the running turn.</summary>
    public async Task StopAsync(CancellationToken cancellationToken = default)
    {
        if (_client is null) return;
        await _client.InterruptAsync(State.SessionId, cancellationToken).ConfigureAwait(false);
    }

    private void StartReceiveLoop()
    {
        _loop = new CancellationTokenSource();
        var token = _loop.Token;
        _receiveTask = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Reconnect assigns a fresh client, so each pass reads from whichever
                    // connection is current.
                    if (_client is null) break;
                    await foreach (var frame in _client.ReadFramesAsync(token).ConfigureAwait(false))
                    {
                        // Messages and Changed update only when Apply reports a change, avoiding
                        // needless re-renders for ignored frames.
                        // Changed fires under the gate too: its handler reads Rows and Messages.
                        lock (_gate)
                        {
                            if (State.Apply(frame))
                            {
                                SyncMessages();
                                Changed?.Invoke();
                            }
                        }
                    }
                }
                catch (OperationCanceledException) { break; }
                catch
                {
                    // Connection lost: surface it and keep trying.
                }

                // A stream that ended normally also reconnects unless detach was requested.
                if (token.IsCancellationRequested) break;
                SetConnected(false);
                lock (_gate)
                {
                    State.AppendNotice("Lost the connection — reconnecting…", isError: false);
                    SyncMessages();
                    Changed?.Invoke();
                }
                try
                {
                    // Reconnect resumes from the last applied sequence, so only frames after it
                    // are replayed.
                    await OpenAsync(State.SessionId, State.LastSequence, token).ConfigureAwait(false);
                }
                catch
                {
                    // A failed reconnect waits 5 seconds before the next attempt; cancellation
                    // during the wait stops the loop.
                    try { await Task.Delay(TimeSpan.FromSeconds(5), token).ConfigureAwait(false); }
                    catch (OperationCanceledException) { break; }
                }
            }
        }, token);
    }

    private async Task OpenAsync(string sessionId, long lastSeenSequence, CancellationToken cancellationToken)
    {
        var previous = _client;
        _client = await LorlatoServerClient.ConnectAsync(ServerUrl, Token, sessionId, lastSeenSequence, cancellationToken).ConfigureAwait(false);
        if (previous is not null)
        {
            try { await previous.DisposeAsync().ConfigureAwait(false); } catch { }
        }
        SetConnected(true);
    }

    private void SyncMessages()
    {
        // The collection is rebuilt in full from State.Rows so it always mirrors the projection
        // one-to-one.
        Messages.Clear();
        foreach (var row in State.Rows)
        {
            Messages.Add(DesktopRemoteRowMapper.ToMessage(row));
        }
    }

    private void SetConnected(bool connected)
    {
        // Events fire only on a real change, so repeated drops during retries raise
        // ConnectionChanged once.
        if (IsConnected == connected) return;
        IsConnected = connected;
        ConnectionChanged?.Invoke();
    }

    /// <summary>Cancel the receive loop and close the connection.</summary>
    public async Task DetachAsync()
    {
        // Cancel first, then await the loop, so the loop cannot reopen a client after it is
        // disposed below.
        try { _loop?.Cancel(); } catch { }
        if (_receiveTask is not null)
        {
            try { await _receiveTask.ConfigureAwait(false); } catch { }
            _receiveTask = null;
        }
        if (_client is not null)
        {
            try { await _client.DisposeAsync().ConfigureAwait(false); } catch { }
            _client = null;
        }
        _loop?.Dispose();
        _loop = null;
        // Connected state drops last, after the client is gone, so observers never see a live flag
        // with no client.
        SetConnected(false);
    }

    public async ValueTask DisposeAsync() => await DetachAsync().ConfigureAwait(false);
}
