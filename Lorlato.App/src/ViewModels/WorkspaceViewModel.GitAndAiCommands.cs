/*
 * Holds the command handlers of the workspace view model. The handlers cover chat context
 * selection, Git staging and commits, conversation and remote tool-call actions, MCP servers,
 * presets for auto-continue, router and fallback settings, queued messages and usage metrics.
 * CommunityToolkit's [RelayCommand] turns each handler into a generated command property that the
 * view binds to, and many handlers only forward to Core methods elsewhere in the partial class.
 * Each Git command resolves the working directory on every call, does its work through the Git
 * service, then reloads GitStatus so the panel shows the result. Queue commands hold queueLock
 * only while they change QueuedMessages, and the config saves block on async service calls and
 * report through SetStatus.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;

using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Channels;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Folding;
using AvaloniaEdit.Highlighting;
using Iciclecreek.Avalonia.Terminal;

using Avalonia.Platform.Storage;
using Lorlato.Client;
using Lorlato.Core.Models;
using Lorlato.McpServer;
using Lorlato.Server.Contracts;
using AvaloniaEdit.TextMate;
using TextMateSharp.Grammars;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using System.IO.Compression;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel
{
    // Name is what the preset buttons show.
    public sealed record AutoContinuePreset(string Id, string Label)
    {
        /// <summary>
        /// Name returns Label, so binding to Name or Label shows the same text.
        /// </summary>
        public string Name => Label;
    }

    /// <summary>
    /// ProfileQuota is kept as an int so it can go straight into RouterProfileIndex, and is cast to
    /// AiRouterProfile only for display.
    /// </summary>
    public sealed record RouterPreset(string Label, int ProfileQuota, int MaxRetries)
    {
        public string Name => Label;
        /// <summary>
        /// Formats the int through the enum, so a value that matches a member prints that member's
        /// name and any other value prints as the number, for example "7, 3 retries".
        /// </summary>
        public string Description => $"{(AiRouterProfile)ProfileQuota}, {MaxRetries} retries";
    }

    /// <summary>
    /// Fallback preset chosen by its Id in ApplyFallbackPreset; an Id that matches no case leaves
    /// all settings unchanged.
    /// </summary>
    public sealed record FallbackPreset(string Id, string Label, string Description)
    {
        public string Name => Label;
    }

    // Context selection

    [RelayCommand]
    private void ClearContextSelection()
    {
        ClearContextSelectionCore();
    }

    [RelayCommand]
    private void SelectAllForContext()
    {
        // Marks every chat message, then recomputes the selection state once rather than once per
        // message.
        foreach (var message in ChatMessages)
        {
            message.IsSelectedForContext = true;
        }

        UpdateContextSelectionState();
    }

    // Git integration

    [RelayCommand]
    public async Task RefreshGitStatusAsync()
    {
        // Without a Git service every Git command quietly does nothing; this guard repeats in each
        // of them.
        if (_gitService is null)
        {
            return;
        }

        var directory = ResolveGitWorkingDirectory();
        // Replaces GitStatus as a whole, so bindings see a single change per refresh.
        GitStatus = await _gitService.GetRepositoryStatusAsync(directory);
    }

    [RelayCommand]
    private async Task SelectGitChangeAsync(GitChangeItem? change)
    {
        if (change is null || _gitService is null)
        {
            return;
        }

        var directory = ResolveGitWorkingDirectory();
        // The HEAD version and the working-tree version of the same path feed the two sides of the
        // diff view.
        var originalText = await _gitService.GetFileContentAsync(directory, GitDiffRevision.HeadCommit, change.FilePath);
        var modifiedText = await _gitService.GetFileContentAsync(directory, GitDiffRevision.WorkingTree, change.FilePath);

        // The properties are set only after both reads finish, so the view never pairs a new path
        // with old content.
        SelectedGitFilePath = change.FilePath;
        OriginalGitDiffContent = originalText;
        ModifiedGitDiffContent = modifiedText;
    }

    [RelayCommand]
    private async Task StageFileAsync(GitChangeItem? change)
    {
        if (change is null || _gitService is null)
        {
            return;
        }

        var directory = ResolveGitWorkingDirectory();
        await _gitService.StageFileAsync(directory, change.FilePath);
        // Each staging change is followed by a refresh so the staged and unstaged lists match the
        // repository.
        await RefreshGitStatusAsync();
    }

    [RelayCommand]
    private async Task UnstageFileAsync(GitChangeItem? change)
    {
        if (change is null || _gitService is null)
        {
            return;
        }

        var directory = ResolveGitWorkingDirectory();
        await _gitService.UnstageFileAsync(directory, change.FilePath);
        await RefreshGitStatusAsync();
    }

    [RelayCommand]
    private async Task StageAllChangesAsync()
    {
        if (_gitService is null)
        {
            return;
        }

        var directory = ResolveGitWorkingDirectory();
        await _gitService.StageAllAsync(directory);
        await RefreshGitStatusAsync();
    }

    [RelayCommand]
    private async Task UnstageAllChangesAsync()
    {
        if (_gitService is null)
        {
            return;
        }

        var directory = ResolveGitWorkingDirectory();
        await _gitService.UnstageAllAsync(directory);
        await RefreshGitStatusAsync();
    }

    [RelayCommand]
    private async Task DiscardFileChangesAsync(GitChangeItem? change)
    {
        if (change is null || _gitService is null)
        {
            return;
        }

        var directory = ResolveGitWorkingDirectory();
        await _gitService.DiscardChangesAsync(directory, change.FilePath);
        // The status is refreshed before the diff is cleared, so the file list drops the reverted
        // file first.
        await RefreshGitStatusAsync();

        // Clears the diff view only if the reverted file is the one shown; the comparison is
        // ordinal and case-sensitive.
        if (string.Equals(SelectedGitFilePath, change.FilePath, StringComparison.Ordinal))
        {
            SelectedGitFilePath = null;
            OriginalGitDiffContent = string.Empty;
            ModifiedGitDiffContent = string.Empty;
        }
    }

    [RelayCommand]
    private async Task CommitChangesAsync()
    {
        // An empty or whitespace-only message makes this return without calling the service.
        if (_gitService is null || string.IsNullOrWhiteSpace(GitCommitMessage))
        {
            return;
        }

        var directory = ResolveGitWorkingDirectory();
        var success = await _gitService.CommitAsync(directory, GitCommitMessage);
        // On a failed commit the message and diff view stay as they are, so the user can retry
        // without retyping.
        if (success)
        {
            GitCommitMessage = string.Empty;
            SelectedGitFilePath = null;
            OriginalGitDiffContent = string.Empty;
            ModifiedGitDiffContent = string.Empty;
            await RefreshGitStatusAsync();
        }
    }

    [RelayCommand]
    private void StartNewConversation()
    {
        // Starts the async work and returns at once; the command does not await it or see its
        // result.
        _ = StartNewConversationAsync();
    }

    [RelayCommand]
    private void LoadConversationSession(ConversationSessionItem? session)
    {
        _ = LoadConversationSessionAsync(session);
    }

    [RelayCommand]
    private Task ApproveRemoteToolCallAsync()
    {
        // Approve and reject share one path and differ only in the flag sent back for the pending
        // tool call.
        return RespondToPendingToolCallAsync(isApproved: true);
    }

    [RelayCommand]
    private Task RejectRemoteToolCallAsync()
    {
        return RespondToPendingToolCallAsync(isApproved: false);
    }

    [RelayCommand]
    private Task DetachRemoteSessionAsync()
    {
        return DetachRemoteSessionCoreAsync();
    }

    [RelayCommand]
    private Task RunActiveCompactorNowAsync()
    {
        return RunActiveCompactorNowCoreAsync();
    }

    // MCP servers

    [RelayCommand]
    private void SelectMcpServer(McpServerCard? card)
    {
        SelectMcpServerCore(card);
    }

    [RelayCommand]
    private void ToggleMcpServerConnection(McpServerCard? card)
    {
        ToggleMcpServerConnectionCore(card);
    }

    [RelayCommand]
    private async Task TestSelectedMcpToolAsync()
    {
        // Nothing happens until a tool is selected; the tool held at this moment is the one
        // tested.
        if (_selectedMcpTool is null)
        {
            return;
        }

        await TestMcpToolCore(_selectedMcpTool);
    }

    [RelayCommand]
    private void SetRouterProfile(int value)
    {
        RouterProfileIndex = value;
    }

    [RelayCommand]
    private void SetCompactorType(CompactorType value)
    {
        SelectedCompactorType = value;
    }

    [RelayCommand]
    public void ApplyAutoContinuePreset(AutoContinuePreset? preset)
    {
        // A null preset or an unknown Id matches no case and changes nothing.
        switch (preset?.Id)
        {
            case "normal":
                AutoContinueMaxTurns = 50;
                AutoContinueStuckThreshold = 3;
                SetStatus("Applied normal auto-continue preset. Save config when ready.");
                break;
            case "long-haul":
                AutoContinueMaxTurns = 150;
                AutoContinueStuckThreshold = 4;
                SetStatus("Applied long-haul auto-continue preset. Save config when ready.");
                break;
            case "short":
                AutoContinueMaxTurns = 8;
                AutoContinueStuckThreshold = 3;
                SetStatus("Applied short auto-continue preset. Save config when ready.");
                break;
            // Unlimited and off both set zero turns and differ only in the stuck threshold, zero
            // here and 3 for off.
            case "unlimited":
                AutoContinueMaxTurns = 0;
                AutoContinueStuckThreshold = 0;
                SetStatus("Applied unlimited auto-continue preset. Save config when ready.");
                break;
            // The values only change in memory; SaveAutoContinueConfig must run before they are
            // stored.
            case "off":
                AutoContinueMaxTurns = 0;
                AutoContinueStuckThreshold = 3;
                SetStatus("Auto-continue disabled. Save config when ready.");
                break;
        }
    }

    [RelayCommand]
    public void ApplyRouterPreset(RouterPreset? preset)
    {
        // The preset's quota becomes the router profile index as is, with no range check here.
        if (preset is not null)
        {
            RouterProfileIndex = preset.ProfileQuota;
            FallbackMaxRetries = preset.MaxRetries;
            SetStatus($"Applied router preset '{preset.Label}'.");
        }
    }

    [RelayCommand]
    public void ApplyFallbackPreset(FallbackPreset? preset)
    {
        // Every preset except disabled turns all tiers on and sets a terminal strategy; a null or
        // unknown Id does nothing.
        switch (preset?.Id)
        {
            case "escalate_on_exhaust":
                FallbackMaxRetries = 8;
                FallbackTerminalStrategy = FallbackTerminalStrategy.Stop;
                foreach (var tier in FallbackTiers)
                {
                    tier.IsEnabled = true;
                }
                SetStatus("Applied escalate-on-exhaust preset.");
                break;
            case "rescue_on_failure":
                FallbackMaxRetries = 3;
                FallbackTerminalStrategy = FallbackTerminalStrategy.UserChoice;
                foreach (var tier in FallbackTiers)
                {
                    tier.IsEnabled = true;
                }
                SetStatus("Applied rescue-on-failure preset.");
                break;
            case "downgrade_as_needed":
                FallbackMaxRetries = 32;
                FallbackTerminalStrategy = FallbackTerminalStrategy.Stop;
                foreach (var tier in FallbackTiers)
                {
                    tier.IsEnabled = true;
                }
                SetStatus("Applied downgrade-as-needed preset.");
                break;
            case "proactive_rescue":
                FallbackMaxRetries = 2;
                FallbackTerminalStrategy = FallbackTerminalStrategy.UserChoice;
                foreach (var tier in FallbackTiers)
                {
                    tier.IsEnabled = true;
                }
                SetStatus("Applied proactive-rescue preset.");
                break;
            // Disabled sets retries to 0 and turns every tier off but keeps the current terminal
            // strategy.
            case "disabled":
                FallbackMaxRetries = 0;
                foreach (var tier in FallbackTiers)
                {
                    tier.IsEnabled = false;
                }
                SetStatus("Applied disabled preset.");
                break;
        }
    }

    [RelayCommand]
    private async Task CompactContextNowAsync()
    {
        // Reads the token from the shared compactContextCts, so cancelling that source elsewhere
        // stops this run.
        var ct = compactContextCts.Token;
        await CompactContextAsync(ct);
    }

    // Queued messages

    [RelayCommand]
    private void EditQueuedMessage(QueuedMessage? message)
    {
        if (message is null)
        {
            return;
        }

        // Removal runs under queueLock; if another path already took the message out, Remove
        // returns false and the edit is dropped.
        lock (queueLock)
        {
            if (!QueuedMessages.Remove(message))
            {
                return;
            }
        }

        // Overwrites any text already in the input box and adds the message's attachments back as
        // drafts.
        InputPrompt = message.Content;
        AddAttachments(message.Attachments.Select(AttachmentDraft.FromQueueAttachment));
    }

    [RelayCommand]
    private void DeleteQueuedMessage(QueuedMessage? message)
    {
        if (message is null)
        {
            return;
        }

        lock (queueLock)
        {
            if (!QueuedMessages.Remove(message))
            {
                return;
            }
        }

        SetStatus("Queued message removed.");
    }

    [RelayCommand]
    private void UndoLastQueuedMessage()
    {
        // The last item is read and removed inside the lock, so a concurrent dequeue cannot take
        // it between the two steps.
        lock (queueLock)
        {
            if (QueuedMessages.Count == 0)
            {
                return;
            }

            var last = QueuedMessages[^1];
            QueuedMessages.RemoveAt(QueuedMessages.Count - 1);
            InputPrompt = last.Content;
            AddAttachments(last.Attachments.Select(AttachmentDraft.FromQueueAttachment));
        }

        SetStatus("Last queued message restored to input.");
    }

    [RelayCommand]
    private void SendQueuedMessageNow(QueuedMessage? message)
    {
        if (message is null)
        {
            return;
        }

        lock (queueLock)
        {
            // A message that is no longer queued, for example one already sent, is not sent twice.
            if (!QueuedMessages.Remove(message))
            {
                return;
            }
        }

        // now: true is passed to ExecuteTurnAsync, which is started without awaiting it.
        _ = ExecuteTurnAsync(message.Content, message.Attachments, now: true);
    }

    // Usage metrics

    [RelayCommand]
    private async Task AddProviderCreditAsync()
    {
        if (SelectedProvider is null || string.IsNullOrWhiteSpace(ProviderCreditInput))
        {
            return;
        }

        // Parsing uses the invariant culture with NumberStyles.Float, so "12.5" is accepted but
        // "12,5" is not; on a parse failure the input stays so it can be corrected.
        if (double.TryParse(ProviderCreditInput, NumberStyles.Float, CultureInfo.InvariantCulture, out var amount))
        {
            // The credit is stamped with the current UTC time.
            await AddCreditAsync(SelectedProvider, DateTimeOffset.UtcNow, amount);
            ProviderCreditInput = string.Empty;
        }
    }

    [RelayCommand]
    private Task FetchLiveBalanceAsync()
    {
        return FetchLiveBalanceCoreAsync();
    }

    [RelayCommand]
    private void ResetUsageMetrics()
    {
        // Clears the in-memory collections at once, while the activity log reset runs without
        // being awaited, so the status appears before it finishes.
        ModelActivity.Clear();
        AutoContinueActivity.Clear();
        ProviderCosts.Clear();
        ProviderBalances.Clear();
        if (_activityLog is not null)
        {
            _ = _activityLog.ResetAsync();
        }

        SetStatus("Usage metrics cleared.");
    }

    // Auto-continue config

    [RelayCommand]
    private void SaveAutoContinueConfig()
    {
        try
        {
            // The save is awaited synchronously on the calling thread; Math.Max clamps negatives
            // to zero before saving, and the status line shows the same clamped values.
            _autoContinueConfigService.SaveAsync(new AutoContinueConfig(
                MaxTurns: Math.Max(0, AutoContinueMaxTurns),
                StuckThreshold: Math.Max(0, AutoContinueStuckThreshold))).GetAwaiter().GetResult();
            SetStatus($"Auto-continue config saved ({Math.Max(0, AutoContinueMaxTurns)} turns, {Math.Max(0, AutoContinueStuckThreshold)} stuck threshold).");
        }
        catch (Exception ex)
        {
            SetStatus($"Failed to save auto-continue config: {ex.Message}");
        }
    }

    [RelayCommand]
    private void ResetAutoContinueConfig()
    {
        try
        {
            // The fields are zeroed before the save, so they stay zeroed even if the save throws
            // and the catch reports the failure.
            AutoContinueMaxTurns = 0;
            AutoContinueStuckThreshold = 0;
            _autoContinueConfigService.SaveAsync(new AutoContinueConfig(0, 0)).GetAwaiter().GetResult();
            SetStatus("Auto-continue config reset to unlimited.");
        }
        catch (Exception ex)
        {
            SetStatus($"Failed to reset auto-continue config: {ex.Message}");
        }
    }

    // Fallback config

    [RelayCommand]
    private void SelectFallbackTier(FallbackTierItem? tier)
    {
        SelectedFallbackTier = tier;
    }

    [RelayCommand]
    private void AddFallbackTier()
    {
        // TierNumber is Count + 1 taken before the add, so with two tiers the new one gets 3; it
        // defaults to the current provider and model, or to fixed values when none is selected.
        FallbackTiers.Add(new FallbackTierItem
        {
            TierNumber = FallbackTiers.Count + 1,
            IsEnabled = true,
            ProviderName = SelectedProvider ?? "OpenAI",
            Model = SelectedModel ?? "gpt-5.5",
            Reasoning = new ReasoningSetting { Effort = ReasoningEffort.Medium }
        });
        // Reindexing after the add keeps every tier's order matching its list position.
        ReindexFallbackTierOrders();
        // The newly added tier is at the end of the list and becomes the selection.
        SelectedFallbackTier = FallbackTiers[^1];
    }

    [RelayCommand]
    private void RemoveFallbackTier(FallbackTierItem? tier)
    {
        if (tier is null)
        {
            return;
        }

        // Clears the selection before removal so nothing stays bound to a tier that is leaving the
        // list.
        if (SelectedFallbackTier == tier)
        {
            SelectedFallbackTier = null;
        }

        FallbackTiers.Remove(tier);
        ReindexFallbackTierOrders();
        // After removal, selects the first tier matching the current provider and model, or null
        // if none matches.
        SelectedFallbackTier = FallbackTiers.FirstOrDefault(t =>
            t.ProviderName == (SelectedProvider ?? "OpenAI") &&
            t.Model == (SelectedModel ?? "gpt-5.5"));
    }

    [RelayCommand]
    private void MoveTierUp(FallbackTierItem? tier)
    {
        // -1 moves the tier up one place and +1 moves it down; both go through MoveFallbackTier.
        MoveFallbackTier(tier, -1);
    }

    [RelayCommand]
    private void MoveTierDown(FallbackTierItem? tier)
    {
        MoveFallbackTier(tier, 1);
    }

    [RelayCommand]
    private void SaveFallbackConfig()
    {
        try
        {
            // Order comes from list position (index 0 becomes 1), so the saved order follows the
            // on-screen order and not any stored tier number.
            var tiers = FallbackTiers.Select((t, index) => new FallbackTierConfigEntry(
                Order: index + 1,
                Provider: t.ProviderName,
                Model: t.Model,
                Reasoning: t.Reasoning,
                Enabled: t.IsEnabled,
                MaxAttempts: t.MaxAttempts,
                BaseUrl: t.BaseUrl,
                ApiKey: t.ApiKey,
                TimeoutSeconds: t.TimeoutSeconds)).ToList();

            var pipeline = FallbackSelectedPipelineName;
            // PipelineName is stored only for a custom pipeline; every other case saves null.
            var config = new FallbackScopeConfig(
                FallbackScope.User,
                FallbackEnabled,
                FallbackMaxRetries,
                FallbackTerminalStrategy,
                tiers,
                PipelineName: IsCustomPipeline ? pipeline : null);

            // A named pipeline is saved under its own name; otherwise the general user-scope
            // fallback config is written.
            if (IsNamedPipeline)
            {
                _fallbackConfigService.SavePipelineAsync(FallbackScope.User, pipeline, config).GetAwaiter().GetResult();
                SetStatus($"Fallback pipeline '{pipeline}' saved.");
            }
            else
            {
                _fallbackConfigService.SaveAsync(config).GetAwaiter().GetResult();
                SetStatus("Fallback config saved.");
            }

            // Listeners are notified only after a successful save, because an exception skips
            // straight to the catch.
            OnFallbackConfigSaved?.Invoke();
        }
        catch (Exception ex)
        {
            SetStatus($"Failed to save fallback config: {ex.Message}");
        }
    }

    [RelayCommand]
    private void ToggleCustomPipelineEditor()
    {
        IsCustomPipelineEditorOpen = !IsCustomPipelineEditorOpen;
        // The pipeline list is loaded only when the editor opens with no entries, so entries
        // already present are not reloaded.
        if (IsCustomPipelineEditorOpen && FallbackPipelineEntries.Count == 0)
        {
            RefreshPipelinesList();
        }
    }

    [RelayCommand]
    private void CreateCustomPipeline()
    {
        IsCustomPipelineEditorOpen = false;
        SelectPipeline(NewCustomPipelineName);
        // Clearing leaves the list empty, so the check below always seeds one default leader entry
        // with a turn budget of 10 and 2 attempts.
        FallbackPipelineEntries.Clear();
        if (FallbackPipelineEntries.Count == 0)
        {
            FallbackPipelineEntries.Add(new FallbackPipelineItem
            {
                Order = 1,
                Enabled = true,
                LeaderTemplate = new ModelTemplate { ProviderId = "openai", Name = "gpt-5.5", ReasoningEffort = "medium" },
                TurnBudgetPerTurn = 10,
                MaxAttempts = 2
            });
        }
        SelectedPipelineEntry = FallbackPipelineEntries.Count > 0 ? FallbackPipelineEntries[0] : null;
        // The active fallback settings are synced to the new pipeline before it is marked unsaved
        // and named.
        SyncActiveFallbackWithPipeline();
        HasUnsavedFallbackChanges = true;
        FallbackSelectedPipelineName = NewCustomPipelineName;
        SetStatus($"Custom pipeline '{NewCustomPipelineName}' created.");
    }

    [RelayCommand]
    private void ToggleInstallMcpPanel()
    {
        IsInstallMcpPanelOpen = !IsInstallMcpPanelOpen;
        // The market filter is applied only on opening, so the list reflects the current filter
        // whenever the panel appears.
        if (IsInstallMcpPanelOpen)
        {
            ApplyMcpMarketFilter();
        }
    }

    [RelayCommand]
    private void InstallCustomMcpServer()
    {
        InstallMcpFromSpec();
    }

    [RelayCommand]
    private void InstallMcpFromMarket(McpMarketEntry? entry)
    {
        if (entry is null)
        {
            return;
        }

        InstallMcpFromMarketCore(entry);
    }

    [RelayCommand]
    private void InstallMcpFromGitHub()
    {
        InstallMcpFromGitHubCore();
    }

    [RelayCommand]
    private void CycleRoleReasoningEffort(AgentModelAssignment? assignment)
    {
        // Started without awaiting; the command returns before the reasoning effort has changed.
        _ = CycleAgentReasoningEffortAsync(assignment);
    }

    [RelayCommand]
    private void BeginModelPick(AgentModelAssignment? assignment)
    {
        _ = InvokeOpenModelPickRequestedAsync(assignment);
    }

    [RelayCommand]
    private void AssignModelToMode(string? mode)
    {
        AssignModelToModeCore(mode);
    }

    [RelayCommand]
    private void CancelModelPick()
    {
        // Clearing the pending assignment ends the pick and makes no model change.
        PendingModelAssignment = null;
    }
}
