using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.Input;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
    // =========================================================================
    // AI chat pipeline
    // =========================================================================

    [RelayCommand]
    public async Task SendPromptAsync()
    {
        // Whitespace-only input is dropped before anything else, so neither the composer nor the
        // queue is touched and no turn starts.
        if (string.IsNullOrWhiteSpace(InputPrompt)) return;

        var userPrompt = InputPrompt;
        // The prompt is copied and the composer cleared first, so every branch below (remote,
        // queued, normal) leaves the composer empty for the next message.
        InputPrompt = string.Empty;

        // A live remote session takes the prompt directly.
        if (RemoteSession != null)
        {
            ChatMessages.Add(new ChatMessage { Role = ChatRole.User, Content = userPrompt, Timestamp = DateTime.UtcNow });
            try
            {
                await RemoteSession.SendPromptAsync(userPrompt, CancellationToken.None);
            }
            catch (Exception ex)
            {
                SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [REMOTE] Could not send to the remote session: {ex.Message}\n";
            }

            // The remote path returns before IsThinking is set, so nothing is queued, compacted,
            // checkpointed or routed locally, and the finally block does not run.
            return;
        }

        // While the agent is working, do NOT cancel it and do NOT block the composer:
        // the prompt is queued and it is sent as soon as the agent stops talking. A queued
        // prompt sent now (SendQueuedMessageNow) starts its turn at once instead.
        if (IsThinking && !_sendingNow)
        {
            // The early return here means the finally block never runs for a queued prompt;
            // draining is left to the turn already in flight.
            QueuedMessages.Add(new QueuedMessage { Content = userPrompt, QueuedAt = DateTime.UtcNow });
            NotifyQueueChanged();
            SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [QUEUE] Message queued (position {QueuedMessages.Count}) — the agent is still working.\n";
            return;
        }

        // A fresh, interactive prompt starts a new chain: reset the AUTO-CONTINUE
        // step counter so steps from previous prompts don't accumulate and kill chains.
        if (!userPrompt.StartsWith("Continue with the next feature", StringComparison.OrdinalIgnoreCase))
            _autoContinueCoordinator.Reset();

        // userMsg is kept as a reference so the history sent to the model can leave out this same
        // message, because it already goes as UserPrompt.
        var userMsg = new ChatMessage { Role = ChatRole.User, Content = userPrompt, Timestamp = DateTime.UtcNow };
        ChatMessages.Add(userMsg);

        // IsThinking must be set before the first await; a prompt sent during any later await is
        // then queued instead of starting a second turn. A turn sent now beside a running one shares
        // its cancellation, so Stop ends both.
        var cancellation = _turnCancellation =
            IsThinking && _turnCancellation is { IsCancellationRequested: false } running ? running : new CancellationTokenSource();
        IsThinking = true;
        _runningTurns++;
        ThinkingStatus = $"Compacting repository context via {SelectedCompactorType}...";
        StartActivityTicker();
        SetActivity(AgentActivity.Thinking);
        ChatMessage? assistantMsg = null;

        try
        {
            // 1. Collect the included context files and the open editor tabs
            var contextPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // The set ignores case, so a file that is both included and open in a tab is sent to
            // the compactor only once.
            foreach (var file in IncludedContextFiles)
            {
                if (!string.IsNullOrWhiteSpace(file.FullPath))
                    contextPaths.Add(file.FullPath);
            }

            foreach (var tab in OpenTabs)
            {
                if (!string.IsNullOrWhiteSpace(tab.FilePath))
                    contextPaths.Add(tab.FilePath);
            }

            var compactorInput = new CompactorInput
            {
                WorkspaceRoot = Workspace?.RootPath ?? string.Empty,
                SelectedFilePaths = contextPaths.ToList()
            };

            // 2. Execute the selected compaction
            var compaction = await _compactorPipeline.ExecuteCompactionAsync(SelectedCompactorType, compactorInput, CancellationToken.None);
            CompactedContextPreview = compaction.CompactedContent;
            UpdateTokenGauge();

            // 3. Take automatic pre-action git stash checkpoint snapshot
            ActiveCheckpointStashId = await _gitService.CreateCheckpointStashAsync(
                Workspace?.RootPath ?? string.Empty,
                $"Pre-run snapshot for prompt: {WorkspaceHelpers.SafeTruncate(userPrompt, 30)}");

            // 4. Execute fallback resilient cloud/local tiered router
            var firstTier = FallbackTiers.FirstOrDefault(t => t.IsEnabled);
            // A tier with a model wins; the FallbackModeIndex switch is used only when no enabled
            // tier has a model. Index 0 and any value outside 1 to 3 give the default.
            var targetCloudModel = (firstTier != null && !string.IsNullOrWhiteSpace(firstTier.Model))
                ? firstTier.Model
                : (FallbackModeIndex switch { 1 => "gpt-4o", 2 => "claude-3-5-sonnet", 3 => "ollama-deepseek-r1", _ => "gemini-2.5-flash" });

            // When AutoRouterEnabled is off, the profile is forced to LocalOnly whatever profile
            // is selected.
            var routerOptions = new AiRouterOptions
            {
                Profile = AutoRouterEnabled ? SelectedRouterProfile : AiRouterProfile.LocalGpuOnly,
                // The chain the user configured on this page IS the tier list.
                Tiers = FallbackTiers.Where(t => t.IsEnabled).Select(t => new RouteCandidate
                {
                    ProviderName = t.ProviderName,
                    Model = t.Model,
                    BaseUrl = t.BaseUrl,
                    ApiKey = t.ApiKey ?? string.Empty,
                    IsLocal = WorkspaceHelpers.IsLocalProvider(t.ProviderName, t.BaseUrl),
                    // Rank inside a tier by known price, cheapest first.
                    PromptCostPerMillion = ModelPricing.PromptCostPerMillion(t.Model),
                    CompletionCostPerMillion = ModelPricing.CompletionCostPerMillion(t.Model),
                    IsEnabled = true
                }).ToList(),
                // The cloud fallback is only the first enabled tier + FallbackEnabled.
                FallbackCloudModel = FallbackEnabled ? targetCloudModel : string.Empty,
                Reasoning = firstTier?.EffectiveReasoning(EffectiveReasoning())
            };

            // Manual mode: pin exactly the configured (first enabled) tier primary.
            if (FallbackEnabled && firstTier != null && !string.IsNullOrWhiteSpace(firstTier.Model))
            {
                // Pinning happens only when FallbackEnabled is set and the first enabled tier has
                // a model. Otherwise ForcedModel stays unset and the router chooses.
                routerOptions.ForcedModel = firstTier.Model;
                routerOptions.ForcedEndpoint = firstTier.BaseUrl;
                routerOptions.ForcedApiKey = firstTier.ApiKey;
            }

            // This base text starts the system prompt. The agent and marketplace sections are
            // appended after it, so it always comes first.
            var systemPromptBuilder = new StringBuilder("You are Lorlato AI. Return explanations and code diffs formatted cleanly.");

            if (PrimaryAgent != null && !string.IsNullOrWhiteSpace(PrimaryAgent.Definition.PromptDirective))
            {
                systemPromptBuilder.AppendLine($"\n\n### ACTIVE AGENT: {PrimaryAgent.Name}");
                systemPromptBuilder.AppendLine(PrimaryAgent.Definition.PromptDirective);
                systemPromptBuilder.AppendLine(PrimaryAgent.HasIdeAccess
                    ? "This agent has access to all of Lorlato IDE through its MCP bridge — editor, diffs, terminal, explorer, diagnostics and git checkpoints are all available as tools."
                    : "This agent runs outside Lorlato IDE; IDE actions are performed by relaying the exact commands/files to the user.");
            }

            // Inject enabled AGENT and PROMPT-category marketplace items, excluding the selected agent itself.
            var activeDirectives = MarketplaceItems
                .Where(m => (m.Category == MarketplaceCategory.AutonomousAgent || m.Category == MarketplaceCategory.AgentSkill) && m.IsInstalled && m.IsEnabledInPrompt)
                .Where(m => !string.Equals(m.Id, PrimaryAgent?.Id, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (activeDirectives.Count > 0)
            {
                systemPromptBuilder.AppendLine("\n\n### ACTIVE AGENT SKILLS & DIRECTIVES:");
                foreach (var directive in activeDirectives)
                {
                    // A directive's name and description are always listed. Its PromptDirective
                    // line is added only when it is not blank.
                    systemPromptBuilder.AppendLine($"- [{directive.Name}]: {directive.Description}");
                    if (!string.IsNullOrWhiteSpace(directive.PromptDirective))
                    {
                        systemPromptBuilder.AppendLine($"  {directive.PromptDirective}");
                    }
                }
            }

            // History is built from ChatMessages at this point, before the empty assistant message
            // is added, so it never contains the reply being streamed.
            var aiRequest = new AiPromptRequest
            {
                UserPrompt = userPrompt,
                CompactedContext = compaction.CompactedContent,
                History = ChatMessages.Where(m => m != userMsg).ToList(),
                SystemPrompt = systemPromptBuilder.ToString(),
                Reasoning = EffectiveReasoning()
            };

            var decision = await _aiRouter.RouteRequestAsync(aiRequest, routerOptions, cancellation.Token);
            ThinkingStatus = $"Waiting for {decision.SelectedProvider} ({decision.SelectedModel})...";
            SetActivity(AgentActivity.Writing);

            // Start empty assistant message and begin live token streaming
            assistantMsg = new ChatMessage
            {
                Role = ChatRole.Assistant,
                Content = string.Empty,
                Timestamp = DateTime.UtcNow
            };
            ChatMessages.Add(assistantMsg);

            var answerBuilder = new StringBuilder();
            var thinkingBuilder = new StringBuilder();
            // Thinking tokens and answer tokens go to separate builders, so reasoning text never
            // reaches Content, which is what the diffs and questions are parsed from.
            await foreach (var token in _aiRouter.StreamResponseAsync(aiRequest, decision, cancellation.Token))
            {
                // The router names the tier that answers once it answers; a tier that failed
                // before it is passed over.
                ThinkingStatus = $"Streaming from {decision.SelectedProvider} ({decision.SelectedModel})...";
                if (token.IsThinking)
                {
                    thinkingBuilder.Append(token.Content);
                    assistantMsg.ThinkingContent = thinkingBuilder.ToString();
                }
                else
                {
                    answerBuilder.Append(token.Content);
                    assistantMsg.Content = answerBuilder.ToString();
                }

                // Raise the change notification on the Avalonia UI thread
                Dispatcher.UIThread.Post(() => OnPropertyChanged(nameof(ChatMessages)));
            }

            // Provider and model are set only after the stream ends. A stream that throws leaves
            // the partial assistant message without them.
            assistantMsg.Provider = decision.SelectedProvider;
            assistantMsg.Model = decision.SelectedModel;
            SetActiveModel(decision.SelectedProvider, decision.SelectedModel);

            // The length is taken before the question block is stripped. The warnings below judge
            // the raw reply, while the log can show both raw and displayed sizes.
            var rawAnswerLength = assistantMsg.Content.Length;

            // CLIENT AGENT QUESTIONS (marker protocol): the turn may end with a hidden
            // question block that becomes native options in the chat instead of text.
            if (AgentQuestionParser.TryParse(assistantMsg.Content, out var agentQuestion, out var cleanAnswer))
            {
                assistantMsg.Content = cleanAnswer;
                assistantMsg.Question = agentQuestion;
                SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [AGENT] Question card raised ({agentQuestion.Options.Count} options) — waiting for the user.\n";
            }

            // Visible diagnostic for empty and short replies.
            if (rawAnswerLength == 0)
                SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [CHAT] WARNING: empty reply from {decision.SelectedModel} — check the fallback tier key and endpoint.\n";
            else if (rawAnswerLength < 200)
            {
                var preview = assistantMsg.Content.Replace("\r", " ").Replace("\n", " ").Trim();
                SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [CHAT] Short reply ({rawAnswerLength} chars) via {decision.SelectedModel}: \"{preview}\"\n";
            }
            else
                SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [CHAT] Reply: {rawAnswerLength} raw chars → {assistantMsg.Content.Length} displayed{(assistantMsg.Question != null ? " + question card" : string.Empty)} via {decision.SelectedModel}.\n";

            // Accounting & persistence
            await RecordModelCallAsync(decision.SelectedProvider, decision.SelectedModel, userPrompt);
            // The conversation is saved before the diffs are parsed and applied, so a failure
            // while applying still leaves the reply stored.
            await SaveCurrentConversationAsync();

            // Parse diffs and apply them if AutoApply is toggled
            var diffs = _diffApplier.ParseDiffs(assistantMsg.Content, Workspace?.RootPath ?? string.Empty);
            // Chunks are attached to the message even when AutoApply is off, so they can still be
            // applied by hand later.
            if (diffs.Count > 0)
            {
                foreach (var chunk in diffs)
                {
                    assistantMsg.DiffChunks.Add(chunk);
                }

                if (PermissionMode == PermissionMode.AutoApply)
                {
                    SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [PERMISSIONS] AutoApply active: safely writing {diffs.Count} diff chunk(s) to disk.\n";
                    foreach (var diff in diffs)
                    {
                        // Chunks are applied one at a time in the order they were parsed. Later
                        // chunks for the same file then see the earlier changes already written.
                        await ApplyDiffChunkAsync(diff);
                    }
                }
            }

            // AUTO-CONTINUE: chain further steps while the coordinator allows it.
            // A pending agent question STOPS the chain — the user must answer first.
            // MaxIterations is copied from the config before ShouldContinue is checked.
            _autoContinueCoordinator.MaxIterations = AutoContinueConfig.MaxIterations;
            if (assistantMsg.Question != null)
            {
                SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [AUTO-CONTINUE] Paused — the agent asked a question; waiting for the user.\n";
            }
            else if (AutoContinue && _autoContinueCoordinator.ShouldContinue(assistantMsg.Content))
            {
                var nextPrompt = _autoContinueCoordinator.GetNextContinuationPrompt();
                nextPrompt = !string.IsNullOrWhiteSpace(AutoContinueConfig.CustomDirectives)
                    ? $"{nextPrompt} [Directive: {AutoContinueConfig.CustomDirectives}]"
                    : nextPrompt;

                // A running workflow steers every subsequent step the same way the
                // directives do: the phase checklist re-enters each prompt.
                if (ActiveWorkflow != null)
                    nextPrompt += "\n\n" + ActiveWorkflow.BuildDirective();

                SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [AUTO-CONTINUE] Step {_autoContinueCoordinator.CurrentIteration}/{_autoContinueCoordinator.MaxIterations} queued.\n";
                // The directives text is cut to 80 characters for the log line.
                await RecordAutoContinueStepAsync($"Step {_autoContinueCoordinator.CurrentIteration}/{_autoContinueCoordinator.MaxIterations} queued — {WorkspaceHelpers.SafeTruncate(AutoContinueConfig.CustomDirectives, 80)}…");

                // The next step is fire-and-forget. The 500 ms delay gives this turn's finally
                // block time to clear IsThinking; otherwise the recursive call would only queue
                // the prompt.
                // The step resumes on this turn's context, the UI thread in the app.
                _ = ContinueAfterDelayAsync();
                async Task ContinueAfterDelayAsync()
                {
                    await Task.Delay(500);
                    InputPrompt = nextPrompt;
                    // This continuation prompt is built by GetNextContinuationPrompt. If it does
                    // not begin with "Continue with the next feature", the recursive call resets
                    // the step counter.
                    await SendPromptAsync();
                }
            }
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            // Stopped: what was received stays, a reply that had not begun leaves no bubble, and
            // the turn ends without an error.
            if (assistantMsg is { Content.Length: 0, ThinkingContent: null or "" })
                ChatMessages.Remove(assistantMsg);
            SetActivity(AgentActivity.Idle);
        }
        catch (Exception ex)
        {
            // Any other failure, including one from compaction, the checkpoint or routing, ends as a
            // visible error message in the chat rather than an exception from the command.
            ChatMessages.Add(new ChatMessage { Role = ChatRole.Assistant, Content = $"[Execution error: {ex.Message}]", Timestamp = DateTime.UtcNow });
            SetActivity(AgentActivity.Failed);
        }
        finally
        {
            // A turn sent now may still stream beside this one: the last running turn ends the thinking.
            IsThinking = --_runningTurns > 0;
            if (!IsThinking) ThinkingStatus = "Ready";
            // Keep a terminal badge (Failed/WaitingForApproval) or a stopped turn's Ready visible;
            // otherwise Done.
            if (!IsThinking && CurrentActivity is not (AgentActivity.Failed or AgentActivity.Idle))
            {
                // This checks the last chat message, which after a normal turn is the assistant
                // reply just added. A raised question card turns into WaitingForApproval instead
                // of Done.
                var asked = ChatMessages.LastOrDefault()?.Question != null;
                SetActivity(asked ? AgentActivity.WaitingForYou : AgentActivity.Done);
            }
            UpdateTokenGauge();

            // Queued messages are sent once the agent is idle.
            TryDrainQueuedMessages();
        }
    }
}
