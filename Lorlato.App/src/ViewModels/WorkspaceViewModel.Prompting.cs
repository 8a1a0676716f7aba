using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Client;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// What the chat pipeline of WorkspaceViewModel.ChatPipeline.cs and the chat commands of .GitAndAiCommands work on: the
/// conversation and its saving, the activity badge, the token gauge, the queue, context selection
/// and compaction, the paired remote session, and the usage records with their spend rows.
/// </summary>
public partial class WorkspaceViewModel
{
    /// <summary>The messages of the conversation on show.</summary>
    public ObservableCollection<ChatMessage> ChatMessages { get; } = [];

    [ObservableProperty] private string _thinkingStatus = "Ready";

    /// <summary>Off routes every prompt to models on this machine.</summary>
    [ObservableProperty] private bool _autoRouterEnabled = true;

    /// <summary>Chains further steps after a reply while the coordinator allows it.</summary>
    [ObservableProperty] private bool _autoContinue;

    /// <summary>The auto-continue limits as edited; SaveAutoContinueConfig puts them in force.</summary>
    [ObservableProperty] private int _autoContinueMaxTurns = new AutoContinueConfiguration().MaxIterations;

    [ObservableProperty] private int _autoContinueStuckThreshold = new AutoContinueConfiguration().StuckThreshold;

    /// <summary>A served conversation this window is paired to; prompts go there instead.</summary>
    [ObservableProperty] private DesktopRemoteSession? _remoteSession;

    [ObservableProperty] private string _compactedContextPreview = string.Empty;

    /// <summary>The conversation the messages are saved under; null until the first save.</summary>
    private ConversationSessionItem? _currentConversation;

    private readonly object queueLock = new();

    private readonly CancellationTokenSource compactContextCts = new();

    /// <summary>Cancels the turn in flight; a new one is made for each turn.</summary>
    private CancellationTokenSource? _turnCancellation;

    /// <summary>The turns running; more than one after Send now.</summary>
    private int _runningTurns;

    /// <summary>Stops the reply that streams; what has come so far stays in the chat.</summary>
    [RelayCommand]
    private void StopPrompt()
    {
        _turnCancellation?.Cancel();
        _ = RemoteSession?.StopAsync();
    }

    /// <summary>The app-wide reasoning dial.</summary>
    private ReasoningSetting EffectiveReasoning() => new() { Thinking = SelectedThinkingMode, Effort = SelectedReasoningEffort };

    private void SetActivity(AgentActivity activity)
    {
        CurrentActivity = activity;
        if (!ChatStatusAnimator.IsBusy(activity))
        {
            _activityTimer?.Stop();
        }
    }

    /// <summary>Animates the activity text while a turn runs; SetActivity stops it once the turn ends.</summary>
    private void StartActivityTicker()
    {
        _activityTimer ??= new Avalonia.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(400),
            Avalonia.Threading.DispatcherPriority.Background, (_, _) => ActivityStep++);
        _activityTimer.Start();
    }

    private void SetActiveModel(string provider, string model)
    {
        ActiveProviderName = provider;
        ActiveModelName = model;
    }

    /// <summary>
    /// Measures the next prompt against the context budget: the agent's directive, the compacted
    /// context, the history (the messages picked for context, or all of them when none is picked)
    /// and the composer's draft.
    /// </summary>
    private void UpdateTokenGauge()
    {
        var history = ChatMessages.Any(m => m.IsSelectedForContext) ? ChatMessages.Where(m => m.IsSelectedForContext) : ChatMessages;
        TokenBudget = _tokenizer.CalculateBreakdown(PrimaryAgent.Definition.PromptDirective, CompactedContextPreview,
            string.Join("\n", history.Select(m => m.Content)), InputPrompt, ContextBudgetConfig.MaxContextTokens);
    }

    private void ClearContextSelectionCore()
    {
        foreach (var message in ChatMessages)
        {
            message.IsSelectedForContext = false;
        }

        UpdateContextSelectionState();
    }

    private void UpdateContextSelectionState() => UpdateTokenGauge();

    // ---- Queue ------------------------------------------------------------------------------

    private void NotifyQueueChanged() => OnPropertyChanged(nameof(QueuedMessages));

    /// <summary>Sends the oldest queued message once no turn runs.</summary>
    private void TryDrainQueuedMessages()
    {
        QueuedMessage next;
        lock (queueLock)
        {
            if (IsThinking || QueuedMessages.Count == 0)
            {
                return;
            }

            next = QueuedMessages[0];
            QueuedMessages.RemoveAt(0);
        }

        NotifyQueueChanged();
        _ = ExecuteTurnAsync(next.Content, next.Attachments);
    }

    /// <summary>True while SendQueuedMessageNow starts its turn, which then runs even while a reply does.</summary>
    private bool _sendingNow;

    /// <summary>
    /// Runs a turn for the text and files given; the composer keeps its draft. A turn sent now
    /// starts at once, beside a reply in flight, instead of being queued again.
    /// </summary>
    private Task ExecuteTurnAsync(string content, IEnumerable<string> attachments, bool now = false)
    {
        AddAttachments(attachments.Select(AttachmentDraft.FromQueueAttachment));
        var draft = InputPrompt;
        InputPrompt = content;
        // SendPromptAsync takes the prompt out of the composer, and reads _sendingNow, before its
        // first await.
        _sendingNow = now;
        var turn = SendPromptAsync();
        _sendingNow = false;
        InputPrompt = draft;
        return turn;
    }

    private void AddAttachments(IEnumerable<AttachmentDraft> attachments)
    {
        foreach (var attachment in attachments)
        {
            AttachFilePathToContext(attachment.FilePath);
        }
    }

    // ---- Conversations ------------------------------------------------------------------------

    /// <summary>Saves the messages under the current conversation, starting one on the first save.</summary>
    private async Task SaveCurrentConversationAsync()
    {
        if (Workspace is null || ChatMessages.Count == 0)
        {
            return;
        }

        var session = _currentConversation ??= new ConversationSessionItem
        {
            Title = WorkspaceHelpers.SafeTruncate(ChatMessages[0].Content, 60),
        };
        session.LastUpdatedAt = DateTime.UtcNow;
        session.MessageCount = ChatMessages.Count;
        session.PreviewSnippet = WorkspaceHelpers.SafeTruncate(ChatMessages[^1].Content, 120);
        session.CheckpointStashSha = ActiveCheckpointStashId;
        await _workspaceService.SaveConversationSessionAsync(Workspace.Id, session, ChatMessages.ToList());
        await RefreshConversationHistoryAsync();
    }

    private async Task RefreshConversationHistoryAsync()
    {
        if (Workspace is not null)
        {
            ConversationHistory = new ObservableCollection<ConversationSessionItem>(
                (await _workspaceService.GetConversationSessionsAsync(Workspace.Id)).Concat(await RemoteHistoryAsync()));
        }
    }

    private async Task StartNewConversationAsync()
    {
        await DetachRemoteSessionCoreAsync();
        ChatMessages.Clear();
        _currentConversation = null;
        SelectedConversationSession = null;
        ActiveCheckpointStashId = null;
        _autoContinueCoordinator.Reset();
        UpdateTokenGauge();
        await RefreshConversationHistoryAsync();
        // With server placement on, the new session runs on the active server.
        if (IsServerPlacement)
        {
            await AttachRemoteSessionAsync(Guid.NewGuid().ToString("N"));
        }
    }

    private async Task LoadConversationSessionAsync(ConversationSessionItem? session)
    {
        if (session is null)
        {
            return;
        }

        // A server's session opens by attaching to it.
        if (RemoteHistoryMapper.RemoteIdFrom(session.Id) is { } remoteId)
        {
            await AttachRemoteSessionAsync(remoteId);
            return;
        }

        await DetachRemoteSessionCoreAsync();
        var messages = await _workspaceService.GetConversationMessagesAsync(session.Id);
        ChatMessages.Clear();
        foreach (var message in messages)
        {
            // A reply's diff chunks are parsed from its text again, as the turn parsed them.
            if (message.Role == ChatRole.Assistant)
            {
                foreach (var chunk in _diffApplier.ParseDiffs(message.Content, Workspace?.RootPath ?? string.Empty))
                {
                    message.DiffChunks.Add(chunk);
                }
            }

            ChatMessages.Add(message);
        }

        _currentConversation = session;
        SelectedConversationSession = session;
        ActiveCheckpointStashId = session.CheckpointStashSha;
        UpdateTokenGauge();
    }

    // ---- Context compaction ---------------------------------------------------------------------

    private Task RunActiveCompactorNowCoreAsync() => CompactContextAsync(compactContextCts.Token);

    /// <summary>Compacts the files picked for context and the open tabs with the chosen compactor.</summary>
    private async Task CompactContextAsync(CancellationToken cancellationToken)
    {
        IsCompactingContextNow = true;
        try
        {
            var paths = IncludedContextFiles.Select(f => f.FullPath).Concat(OpenTabs.Select(t => t.FilePath))
                .Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            var result = await _compactorPipeline.ExecuteCompactionAsync(SelectedCompactorType, new CompactorInput
            {
                WorkspaceRoot = Workspace?.RootPath ?? string.Empty,
                SelectedFilePaths = paths,
                MaxTokenTarget = ContextBudgetConfig.MaxContextTokens,
            }, cancellationToken);
            CompactedContextPreview = result.CompactedContent;
            LastCompactionSummary = result.Success
                ? $"{result.CompactorUsed}: {result.OriginalTokenCount:N0} → {result.CompactedTokenCount:N0} tokens ({result.SavingsPercentage:F0}% saved)"
                : $"Compaction failed: {result.ErrorMessage}";
            UpdateTokenGauge();
        }
        finally
        {
            IsCompactingContextNow = false;
        }
    }

    // ---- Remote session -------------------------------------------------------------------------

    /// <summary>Approves or denies the tool call the paired session waits on.</summary>
    private async Task RespondToPendingToolCallAsync(bool isApproved)
    {
        if (RemoteSession is null)
        {
            return;
        }

        _pendingRemoteApproval = PendingRemoteApproval.FromSessionState(RemoteSession.State.PendingApprovalId, RemoteSession.State.Rows);
        if (_pendingRemoteApproval is null)
        {
            return;
        }

        await RemoteSession.RespondToApprovalAsync(_pendingRemoteApproval.ApprovalId, isApproved);
        _pendingRemoteApproval = null;
    }

    private async Task DetachRemoteSessionCoreAsync()
    {
        if (RemoteSession is null)
        {
            return;
        }

        await RemoteSession.DetachAsync();
        RemoteSession = null;
        IsThinking = false;
        ThinkingStatus = "Ready";
        SetActivity(AgentActivity.Idle);
        ChatMessages.Clear();
        ServerStatusText = "Detached; the session stays on the server, in History.";
        await RefreshConversationHistoryAsync();
    }

    // ---- Usage and credits --------------------------------------------------------------------

    private const string ProviderCreditsSettingKey = "provider-credits";

    /// <summary>The provider the credit form and new fallback tiers use.</summary>
    [ObservableProperty] private string? _selectedProvider;

    [ObservableProperty] private string _providerCreditInput = string.Empty;

    /// <summary>One spend row per provider of the model calls that match UsageSearch, in UsageSortMode order.</summary>
    public ObservableCollection<SpendSummaryRow> ProviderCosts { get; } = [];

    private List<ProviderCredit> _providerCredits = [];

    /// <summary>Each credited provider's spend and what is left, as FetchLiveBalance last found them.</summary>
    public ObservableCollection<ProviderBalanceRow> ProviderBalances { get; } = [];

    /// <summary>
    /// Logs the model call of the turn just answered (or of a pipeline task, with its answer as the
    /// reply), with its tokens and estimated cost.
    /// </summary>
    private async Task RecordModelCallAsync(string provider, string model, string prompt, string? reply = null)
    {
        reply ??= ChatMessages.LastOrDefault(m => m.Role == ChatRole.Assistant)?.Content ?? string.Empty;
        var inputTokens = _tokenizer.CountTokens(prompt);
        var outputTokens = _tokenizer.CountTokens(reply);
        var local = WorkspaceHelpers.IsLocalProvider(provider, FallbackTiers.FirstOrDefault(t => t.ProviderName == provider)?.BaseUrl);
        ModelActivity.Insert(0, await _activityLog.RecordAsync(new ActivityRecord
        {
            Kind = ActivityKind.ModelCall,
            Provider = provider,
            Model = model,
            InputTokens = inputTokens,
            OutputTokens = outputTokens,
            CostUsd = WorkspaceHelpers.EstimateCostUsd(model, inputTokens, outputTokens),
            ExecutionMode = local ? "Local" : "Cloud",
            Description = WorkspaceHelpers.SafeTruncate(prompt, 80),
        }));
        RebuildUsageSummaries();
    }

    private async Task RecordAutoContinueStepAsync(string description)
    {
        AutoContinueActivity.Insert(0, await _activityLog.RecordAsync(new ActivityRecord
        {
            Kind = ActivityKind.AutoContinueStep,
            ExecutionMode = "Auto-continue",
            Description = description,
        }));
    }

    private void RebuildUsageSummaries()
    {
        var records = ModelActivity.Where(r => WorkspaceHelpers.MatchesSearch(UsageSearch, r.Provider, r.Model, r.Description));
        ProviderCosts.Clear();
        foreach (var group in WorkspaceHelpers.SortUsageGroups(records.GroupBy(r => r.Provider), UsageSortMode))
        {
            ProviderCosts.Add(WorkspaceHelpers.BuildSpendRow(group.Key, group, _providerCredits));
        }
    }

    /// <summary>Records credit bought from the provider; it counts on the provider's spend row.</summary>
    private async Task AddCreditAsync(string provider, DateTimeOffset at, double amountUsd)
    {
        _providerCredits.Add(new ProviderCredit { Provider = provider, AmountUsd = (decimal)amountUsd, Timestamp = at.UtcDateTime });
        await _workspaceService.SaveAppSettingAsync(ProviderCreditsSettingKey, JsonSerializer.Serialize(_providerCredits));
        RebuildUsageSummaries();
    }

    /// <summary>
    /// Reads the logged calls, steps and credits again and reports what is left of the selected
    /// provider's credit after its spend.
    /// </summary>
    private async Task FetchLiveBalanceCoreAsync()
    {
        ModelActivity = new ObservableCollection<ActivityRecord>(await _activityLog.GetRecordsAsync(ActivityKind.ModelCall));
        AutoContinueActivity = new ObservableCollection<ActivityRecord>(await _activityLog.GetRecordsAsync(ActivityKind.AutoContinueStep));
        _providerCredits = await _workspaceService.LoadAppSettingAsync(ProviderCreditsSettingKey) is { } json
            ? JsonSerializer.Deserialize<List<ProviderCredit>>(json) ?? []
            : [];
        RebuildUsageSummaries();
        ProviderBalances.Clear();
        foreach (var credited in ProviderCosts.Where(r => r.CreditsUsd > 0))
        {
            ProviderBalances.Add(new ProviderBalanceRow(credited.Name, $"fetched {DateTime.Now:HH:mm:ss}", credited.CostUsd, $"{credited.BalanceText} left"));
        }
        if (SelectedProvider is not null && ProviderCosts.FirstOrDefault(r => WorkspaceHelpers.CreditMatchesProvider(r.Name, SelectedProvider)) is { } row)
        {
            SetStatus($"{row.Name}: ${row.CreditsUsd - row.CostUsd:N2} left of ${row.CreditsUsd:N2} credit.");
        }
    }
}
