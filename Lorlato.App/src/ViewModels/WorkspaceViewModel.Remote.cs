using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Client;
using Lorlato.Client.Pairing;
using Lorlato.Client.Sessions;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The paired servers (the settings "paired-servers", "active-server" and "share-session-remotely")
/// and the session placed on one: pairing from a URL and token or a pasted lorlato://pair link, the
/// pairing QR's text, the remote session's messages and approval card in the chat, and the server's
/// sessions in the history.
/// </summary>
public partial class WorkspaceViewModel
{
    /// <summary>The servers paired with, newest first, as PairedServersCodec keeps them.</summary>
    public ObservableCollection<PairedDevice> PairedServers { get; } = [];

    /// <summary>The active server's pairing link, drawn as the pairing QR; it names the session on show while shared.</summary>
    public string PairingLink => ActiveServer is null ? string.Empty : new PairingOffer
    {
        ServerUrl = ActiveServer.ServerUrl,
        Token = ActiveServer.Token,
        Name = ActiveServer.Name,
        SessionId = ShareSessionRemotely ? RemoteSession?.SessionId ?? string.Empty : string.Empty,
    }.ToPairingString();

    /// <summary>Pairs the server in the form (or in the pasted link) once it takes the token, and makes it the active one.</summary>
    [RelayCommand]
    private async Task PairServerAsync()
    {
        var offer = PairingOffer.TryParse(NewServerUrl)
            ?? new PairingOffer { ServerUrl = NewServerUrl.Trim(), Token = NewServerToken.Trim(), Name = NewServerName.Trim() };
        if (string.IsNullOrWhiteSpace(offer.ServerUrl) || string.IsNullOrWhiteSpace(offer.Token))
        {
            ServerStatusText = "Enter the server's URL and token, or paste its lorlato://pair link.";
            return;
        }

        var server = PairedDevice.FromOffer(offer);
        try
        {
            // The server checks the token as the socket opens; attaching to no session opens nothing there.
            await using var check = await LorlatoServerClient.ConnectAsync(server.ServerUrl, server.Token, string.Empty);
        }
        catch (Exception ex)
        {
            ServerStatusText = $"{server.Name} refused the pairing: {ex.Message}";
            return;
        }

        ShowPairedServers(PairedServersCodec.AddOrReplace(PairedServers, server));
        ActiveServer = server;
        NewServerUrl = NewServerToken = NewServerName = string.Empty;
        ServerStatusText = $"Paired with {server.Name}.";
        await SavePairedServersAsync();
        if (!string.IsNullOrWhiteSpace(offer.SessionId))
        {
            await AttachRemoteSessionAsync(offer.SessionId);
        }
    }

    [RelayCommand]
    private async Task UnpairServerAsync(PairedDevice? server)
    {
        if (server is null)
        {
            return;
        }

        ShowPairedServers(PairedServersCodec.Remove(PairedServers, server.ServerUrl));
        if (ActiveServer is null || !PairedServers.Contains(ActiveServer))
        {
            ActiveServer = PairedServers.FirstOrDefault();
        }

        ServerStatusText = $"Unpaired {server.Name}.";
        await SavePairedServersAsync();
    }

    /// <summary>Brings the list to the codec's result in place, so the server picker keeps its selection.</summary>
    private void ShowPairedServers(List<PairedDevice> servers)
    {
        foreach (var gone in PairedServers.Except(servers).ToList())
        {
            PairedServers.Remove(gone);
        }

        for (var i = 0; i < servers.Count; i++)
        {
            if (!PairedServers.Contains(servers[i])) PairedServers.Insert(i, servers[i]);
        }
    }

    private async Task SavePairedServersAsync()
    {
        await _workspaceService.SaveAppSettingAsync(PairedServersSettingKey, PairedServersCodec.Serialize(PairedServers));
        await _workspaceService.SaveAppSettingAsync(ActiveServerSettingKey, JsonSerializer.Serialize(ActiveServer?.ServerUrl));
    }

    private async Task LoadPairedServersAsync()
    {
        ShowPairedServers(PairedServersCodec.Deserialize(await _workspaceService.LoadAppSettingAsync(PairedServersSettingKey)));
        var active = await _workspaceService.LoadAppSettingAsync(ActiveServerSettingKey) is { Length: > 0 } json
            ? JsonSerializer.Deserialize<string>(json)
            : null;
        ActiveServer = PairedServers.FirstOrDefault(s => s.ServerUrl == active);
        ShareSessionRemotely = await _workspaceService.LoadAppSettingAsync(ShareRemotelySettingKey) == "true";
    }

    partial void OnActiveServerChanged(PairedDevice? value)
    {
        PersistSetting(ActiveServerSettingKey, JsonSerializer.Serialize(value?.ServerUrl));
        OnPropertyChanged(nameof(PairingLink));
    }

    partial void OnShareSessionRemotelyChanged(bool value)
    {
        PersistSetting(ShareRemotelySettingKey, value ? "true" : "false");
        OnPropertyChanged(nameof(PairingLink));
    }

    partial void OnRemoteSessionChanged(DesktopRemoteSession? value) => OnPropertyChanged(nameof(PairingLink));

    /// <summary>The active server's sessions as history items ("remote:" ids) beside the local ones.</summary>
    private async Task<IEnumerable<ConversationSessionItem>> RemoteHistoryAsync() => ActiveServer is { } server
        ? (await LorlatoServerClient.ListSessionsAsync(server.ServerUrl, server.Token)).Select(s => RemoteHistoryMapper.ToHistoryItem(s, server.Name))
        : [];

    /// <summary>Attaches to the session on the active server; its messages take the chat's place.</summary>
    private async Task AttachRemoteSessionAsync(string sessionId)
    {
        if (ActiveServer is not { } server)
        {
            return;
        }

        await DetachRemoteSessionCoreAsync();
        var session = new DesktopRemoteSession(server.ServerUrl, server.Token);
        var context = SynchronizationContext.Current;
        void OnUi(Action action)
        {
            if (context is null) action();
            else context.Post(_ => action(), null);
        }

        session.Changed += () =>
        {
            // Taken on the receive loop between two frames, so the rows and their messages agree.
            var rows = session.State.Rows;
            var messages = session.Messages.ToList();
            for (var i = 0; i < messages.Count; i++)
            {
                if (rows[i].Kind == ChatRowKind.Approval && rows[i].ApprovalId == session.State.PendingApprovalId)
                {
                    messages[i].HasPendingRemoteApproval = true;
                    messages[i].PendingRemoteApproval = PendingRemoteApproval.FromSessionState(session.State.PendingApprovalId, rows);
                }
            }

            var streaming = session.State.IsStreaming;
            OnUi(() => ShowRemoteMessages(session, messages, streaming));
        };
        session.ConnectionChanged += () =>
        {
            var connected = session.IsConnected;
            OnUi(() =>
            {
                if (RemoteSession == session) ServerStatusText = connected ? $"Session {sessionId} on {server.Name}" : $"Lost {server.Name} — reconnecting…";
            });
        };

        ChatMessages.Clear();
        _currentConversation = null;
        RemoteSession = session;
        try
        {
            await session.AttachAsync(sessionId);
        }
        catch (Exception ex)
        {
            RemoteSession = null;
            ServerStatusText = $"Could not attach to {server.Name}: {ex.Message}";
        }
    }

    private void ShowRemoteMessages(DesktopRemoteSession session, List<ChatMessage> messages, bool streaming)
    {
        if (RemoteSession != session)
        {
            return;
        }

        // The rows carry no times: a message keeps the one it was first shown with.
        for (var i = 0; i < Math.Min(messages.Count, ChatMessages.Count); i++)
        {
            messages[i].Timestamp = ChatMessages[i].Timestamp;
        }

        ChatMessages.Clear();
        foreach (var message in messages)
        {
            ChatMessages.Add(message);
        }

        if (streaming != IsThinking)
        {
            ThinkingStatus = streaming ? $"Streaming from {ActiveServer?.Name}…" : "Ready";
            SetActivity(streaming ? AgentActivity.Writing : session.State.NeedsUser ? AgentActivity.WaitingForYou : AgentActivity.Done);
        }

        IsThinking = streaming;
    }

    /// <summary>Answers the remote session's question with the id of the option picked.</summary>
    private Task AnswerRemoteQuestionAsync(string questionId, AgentQuestionOption option)
    {
        var choice = RemoteSession!.State.Rows.FirstOrDefault(r => r.Id == questionId)?.Choices.FirstOrDefault(c => c.Label == option.Title);
        return RemoteSession.AnswerAsync(questionId, choice?.Id ?? option.Title);
    }
}
