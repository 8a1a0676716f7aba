using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Input;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.App.Services;
using Lorlato.Client;
using Lorlato.Core.Channels;
using Lorlato.Core.Models;
using Lorlato.Server.Contracts;
using Iciclecreek.Avalonia.Terminal;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel
{
    [RelayCommand]
    private async Task ApplyRenameAsync()
    {
        if (SelectedTab is null || IsRenamePanelVisible is false)
            return;
        if (string.IsNullOrWhiteSpace(RenameNewName))
            return;

        try
        {
            var renameResponse = await rpcClient.LspRenameAsync(
                SelectedTab.Icon,
                SelectedTab.FilePath,
                CaretLine,
                CaretColumn,
                RenameNewName!);

            if (renameResponse.Success is false)
            {
                TerminalBuffer += $"Rename: {renameResponse.Content}\n";
                return;
            }

            var workspaceEdit = System.Text.Json.JsonSerializer.Deserialize<WorkspaceEditContract>(
                renameResponse.Content);
            // A null edit or an empty change map ends the rename without an error, and the panel
            // stays open.
            if (workspaceEdit?.Changes is null || workspaceEdit.Changes.Count == 0)
            {
                TerminalBuffer += "Rename: no changes returned.\n";
                return;
            }

            var changeList = new List<WorkspaceChange>();
            foreach (var kvp in workspaceEdit.Changes)
            {
                // The server keys changes by document URI, so each key is turned into a file path
                // before edits are applied.
                var filePath = LorlatoLanguageServerClient.UriToFilePath(kvp.Key);
                var edits = new List<TextEdit>();
                foreach (var edit in kvp.Value)
                    edits.Add(new TextEdit(
                        edit.Range.Start.Line, edit.Range.Start.Character,
                        edit.Range.End.Line, edit.Range.End.Character,
                        edit.NewText));
                changeList.Add(new WorkspaceChange(filePath, edits));
            }

            // The undo entry goes at the front of the list, keeping the newest entry first. A null
            // entry means nothing was recorded.
            var undoEntry = await undoRedo.ApplyWorkspaceEditAsync(changeList, "Rename symbol");
            if (undoEntry is not null)
                UndoEntries.Insert(0, undoEntry);

            IsRenamePanelVisible = false;
            RenameNewName = null;

            LspStatus = $"renamed: {RenameCurrentName}";
        }
        catch (Exception exception)
        {
            TerminalBuffer += $"Rename failed: {exception.Message}\n";
        }
    }

    [RelayCommand]
    private void CancelRename()
    {
        IsRenamePanelVisible = false;
        RenameNewName = null;
    }

    [RelayCommand]
    private void OpenRenamePanel()
    {
        if (SelectedTab is null)
            return;

        IsRenamePanelVisible = true;
    }

    [RelayCommand]
    private async Task RequestCodeActionsAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            var result = await rpcClient.LspCodeActionsAsync(
                SelectedTab.Icon,
                SelectedTab.FilePath,
                SelectedTab.DocumentStart,
                SelectedTab.DocumentEnd);

            // Earlier actions are cleared even when the new request returns nothing, so stale
            // actions are never offered.
            CodeActions.Clear();
            if (string.IsNullOrWhiteSpace(result))
            {
                IsCodeActionPopupVisible = false;
                return;
            }

            var items = System.Text.Json.JsonSerializer.Deserialize<JsonElement[]>(result);
            if (items is null || items.Length == 0)
            {
                IsCodeActionPopupVisible = false;
                return;
            }

            foreach (var item in items)
            {
                var action = ParseLspCodeActionElement(item);
                if (action is not null)
                    CodeActions.Add(action);
            }

            // The popup is anchored at the caret position captured when the actions arrived.
            LspCaretX = CaretColumn;
            LspCaretY = CaretLine;
            IsCodeActionPopupVisible = CodeActions.Count > 0;
            LspStatus = CodeActions.Count > 0
                ? $"{CodeActions.Count} code action(s)"
                : "no code actions";
        }
        catch (Exception exception)
        {
            LspStatus = $"code actions: {exception.Message}";
            IsCodeActionPopupVisible = false;
        }
    }

    [RelayCommand]
    private async Task ApplyCodeActionAsync(LspCodeAction action)
    {
        IsCodeActionPopupVisible = false;

        // Actions that carry a command are only logged, so their command is not run and any edit
        // they also hold is not applied.
        if (action.Command is not null)
        {
            TerminalBuffer += $"Code action: {action.Command}\n";
            return;
        }

        if (action.Edit is null || action.Edit.Changes.Count == 0)
        {
            LspStatus = "code action has no edits";
            return;
        }

        var changeList = new List<WorkspaceChange>();
        foreach (var kvp in action.Edit.Changes)
        {
            var filePath = LorlatoLanguageServerClient.UriToFilePath(kvp.Key);
            var edits = new List<TextEdit>();
            foreach (var edit in kvp.Value)
                edits.Add(new TextEdit(
                    edit.Range.Start.Line, edit.Range.Start.Character,
                    edit.Range.End.Line, edit.Range.End.Character,
                    edit.NewText));
            changeList.Add(new WorkspaceChange(filePath, edits));
        }

        var undoEntry = await undoRedo.ApplyWorkspaceEditAsync(
            changeList, action.Title ?? "Code action");
        if (undoEntry is not null)
            UndoEntries.Insert(0, undoEntry);

        LspStatus = $"applied: {action.Title}";
    }

    [RelayCommand]
    private void CloseCodeActionsPanel()
    {
        IsCodeActionPopupVisible = false;
    }

    [RelayCommand]
    private async Task FormatDocumentAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            var format = await rpcClient.LspFormatDocumentAsync(
                SelectedTab.Icon, SelectedTab.FilePath);

            if (format.Success is false)
            {
                LspStatus = $"format: {format.Content}";
                return;
            }

            var edits = System.Text.Json.JsonSerializer.Deserialize<JsonElement[]>(format.Content);
            if (edits is null || edits.Length == 0)
            {
                LspStatus = "no format edits";
                return;
            }

            var textEdits = new List<ProtocolTextEdit>();
            foreach (var item in edits)
            {
                // Entries that are not JSON objects are skipped. A well-formed object that lacks
                // "range", "start", "end", "line", "character" or "newText" makes GetProperty
                // throw. That exception aborts the whole format, and the buffer is left untouched
                // because nothing has been applied yet.
                if (item.ValueKind != JsonValueKind.Object)
                    continue;
                var rangeEl = item.GetProperty("range");
                var startEl = rangeEl.GetProperty("start");
                var endEl = rangeEl.GetProperty("end");
                var start = new ProtocolPosition(
                    startEl.GetProperty("line").GetInt32(),
                    startEl.GetProperty("character").GetInt32());
                var end = new ProtocolPosition(
                    endEl.GetProperty("line").GetInt32(),
                    endEl.GetProperty("character").GetInt32());
                // A null newText is treated as an empty string, so that edit deletes its range.
                var newText = item.GetProperty("newText").GetString() ?? "";
                textEdits.Add(new ProtocolTextEdit(
                    new ProtocolRange(start, end), newText));
            }

            var changedBuffer = SelectedTab.Buffer;
            // Edits are applied from the last one back to the first so that each edit still sees
            // the line and character positions the server computed against the unmodified buffer.
            // Applying them in forward order would shift every later range by the length change of
            // the earlier ones. This relies on the server listing the edits in ascending document
            // order.
            for (var i = textEdits.Count - 1; i >= 0; --i)
            {
                var edit = textEdits[i];
                changedBuffer = ApplyPositionedTextEdit(changedBuffer, edit.Range, edit.NewText);
            }

            var workspaceChanges = new List<WorkspaceChange>();
            // The new text goes into the editor before the undo entry is recorded. The workspace
            // change built below carries the same edits in their original order, so the undo
            // service receives the positions as the server reported them, not positions adjusted
            // for the reverse application.
            SetBuffer(changedBuffer);
            workspaceChanges.Add(new WorkspaceChange(
                SelectedTab.FilePath,
                textEdits.Select(edit => new TextEdit(
                    edit.Range.Start.Line,
                    edit.Range.Start.Character,
                    edit.Range.End.Line,
                    edit.Range.End.Character,
                    edit.NewText)).ToList()));

            // Bumping the version tells folding consumers that the text changed under them,
            // because formatting can move or remove the regions they track.
            LspFoldingRangesVersion++;

            var undoEntry = await undoRedo.ApplyWorkspaceEditAsync(
                workspaceChanges, "Format document");
            if (undoEntry is not null)
                UndoEntries.Insert(0, undoEntry);

            LspStatus = $"formatted ({textEdits.Count} edit(s))";
        }
        catch (Exception exception)
        {
            LspStatus = $"format: {exception.Message}";
        }
    }

    [RelayCommand]
    private async Task RefreshDocumentSymbolsAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            var signature = await rpcClient.LspDocumentSymbolsAsync(
                SelectedTab.Icon, SelectedTab.FilePath);
            DocumentSymbols.Clear();
            DocumentSymbolFilter = null;

            if (string.IsNullOrWhiteSpace(signature))
                return;

            var items = System.Text.Json.JsonSerializer.Deserialize<JsonElement[]>(signature);
            if (items is null)
                return;

            foreach (var item in items)
                DocumentSymbols.Add(ParseDocumentSymbol(item));
        }
        catch (Exception exception)
        {
            LspStatus = $"document symbols: {exception.Message}";
        }
    }

    [RelayCommand]
    private void GoToSymbol(LspDocumentSymbol symbol)
    {
        if (SelectedTab is null)
            return;

        // The line break forms are normalised first so that each break counts as exactly one
        // character in the offset. For example, with lines "ab" and "cde", line 1 column 2 gives
        // offset (2 + 1) + 2 = 5. An offset computed this way matches the raw buffer only when the
        // buffer itself uses single-character line breaks.
        var lines = SelectedTab.Buffer
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n');
        var offset = 0;
        // A symbol line past the end of the file stops at the last line instead of throwing, so
        // navigation lands near the end of the buffer.
        for (var i = 0; i < symbol.Line && i < lines.Length; ++i)
            offset += lines[i].Length + 1;

        // The column is clamped to the length of the target line. The line index is clamped in the
        // same way, so an out-of-range position from the server cannot index past the array.
        if (symbol.Column > 0)
            offset += Math.Min(symbol.Column, lines[Math.Min(symbol.Line, lines.Length - 1)].Length);

        GoToOffset(offset);
    }

    [RelayCommand]
    private async Task SearchWorkspaceSymbolsAsync()
    {
        try
        {
            var query = WorkspaceSymbolQuery?.Trim();
            var json = await rpcClient.LspWorkspaceSymbolsAsync(query);
            WorkspaceSymbols.Clear();

            if (string.IsNullOrWhiteSpace(json))
            {
                LspStatus = "no workspace symbols";
                return;
            }

            var items = System.Text.Json.JsonSerializer.Deserialize<JsonElement[]>(json);
            if (items is null)
                return;

            foreach (var item in items)
                WorkspaceSymbols.Add(ParseWorkspaceSymbol(item));

            LspStatus = $"{WorkspaceSymbols.Count} workspace symbol(s)";
        }
        catch (Exception exception)
        {
            LspStatus = $"workspace symbols: {exception.Message}";
        }
    }

    [RelayCommand]
    private void GoToWorkspaceSymbol(LspWorkspaceSymbol symbol)
    {
        // The path is compared case-insensitively, so a server URI whose casing differs from the
        // open tab still reuses that tab instead of opening a duplicate.
        var tab = Tabs.FirstOrDefault(candidate =>
            string.Equals(candidate.FilePath, symbol.FilePath, StringComparison.OrdinalIgnoreCase));
        if (tab is null)
            tab = OpenTab(symbol.FilePath);

        // The tab must be selected before the offset is computed and applied, because GoToOffset
        // acts on the selected tab.
        SelectedTab = tab;

        // This uses the same line-to-offset conversion as GoToSymbol, so the two must stay in step
        // if that conversion changes.
        var lines = tab.Buffer.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var offset = 0;
        for (var i = 0; i < symbol.Line && i < lines.Length; ++i)
            offset += lines[i].Length + 1;

        if (symbol.Column > 0)
            offset += Math.Min(symbol.Column, lines[Math.Min(symbol.Line, lines.Length - 1)].Length);

        GoToOffset(offset);
    }

    [RelayCommand]
    private async Task RefreshFoldingRangesAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            var json = await rpcClient.LspFoldingRangesAsync(
                SelectedTab.Icon, SelectedTab.FilePath);
            FoldingRanges.Clear();

            if (string.IsNullOrWhiteSpace(json))
            {
                LspStatus = "no folding ranges";
                return;
            }

            var items = System.Text.Json.JsonSerializer.Deserialize<JsonElement[]>(json);
            if (items is not null)
            {
                foreach (var item in items)
                    FoldingRanges.Add(ParseProtocolFoldingRange(item));
            }

            // The provider gets the full parsed set before the version is bumped, so listeners
            // that react to the bump read the new ranges. When the response is empty, the method
            // returns earlier and the provider keeps its old ranges even though FoldingRanges has
            // been cleared.
            FoldingProvider.SetRanges(FoldingRanges);
            FoldingCollapsedVersion++;
            LspStatus = $"{FoldingProvider.AllFoldingRanges.Count} folding range(s)";
        }
        catch (Exception exception)
        {
            LspStatus = $"folding ranges: {exception.Message}";
        }
    }

    [RelayCommand]
    private void ToggleFold(LspFoldingRange foldingRange)
    {
        // Folds are keyed by start offset, so two ranges that begin at the same offset toggle
        // together.
        FoldingProvider.ToggleFold(foldingRange.StartOffset);
        FoldingCollapsedVersion++;
        LspStatus = FoldingProvider.IsCollapsed(foldingRange.StartOffset)
            ? "collapsed"
            : "expanded";
    }

    [RelayCommand]
    private void CollapseAllFolds()
    {
        FoldingProvider.CollapseAll();
        FoldingCollapsedVersion++;
        LspStatus = "all collapsed";
    }

    [RelayCommand]
    private void ExpandAllFolds()
    {
        FoldingProvider.ExpandAll();
        FoldingCollapsedVersion++;
        LspStatus = "all expanded";
    }

    [RelayCommand]
    private async Task ExpandSelectionAsync()
    {
        if (SelectedTab is null)
            return;

        var selectionStart = SelectionStart;
        var selectionEnd = SelectionEnd;

        // A collapsed selection, where start equals end, is rejected before any server call is
        // made. Only selectionStart is sent as the position to expand around.
        if (selectionStart == selectionEnd)
        {
            LspStatus = "no selection to expand";
            return;
        }

        try
        {
            var json = await rpcClient.LspSelectionRangeAsync(
                SelectedTab.Icon, SelectedTab.FilePath,
                SelectedTab.Buffer, selectionStart);

            if (string.IsNullOrWhiteSpace(json))
            {
                LspStatus = "no selection ranges";
                return;
            }

            var items = System.Text.Json.JsonSerializer.Deserialize<JsonElement[]>(json);
            if (items is null || items.Length == 0)
            {
                LspStatus = "no selection ranges";
                return;
            }

            // Ranges whose start is after their end are dropped. The rest are ordered by start, so
            // the range with the smallest start, usually the outermost one, comes first and
            // becomes the initial selection.
            var ranges = items
                .Select(ParseProtocolSelectionRange)
                .Where(range => range.Start <= range.End)
                .OrderBy(range => range.Start)
                .Select(range => new LspSelectionRange(range, CreateSelectionLabel(range)))
                .ToList();

            if (ranges.Count == 0)
            {
                LspStatus = "no selection ranges";
                return;
            }

            SelectionRangeStack.Clear();
            // Each stack entry also carries the range that follows it, which links an outer range
            // to the next inner one.
            for (var index = 0; index < ranges.Count; ++index)
            {
                var current = ranges[index];
                var next = index + 1 < ranges.Count ? ranges[index + 1].Range : (LspTextRange?)null;
                SelectionRangeStack.Add(new LspSelectionRange(current.Range, CreateSelectionLabel(current.Range), next));
            }

            var outer = ranges[0].Range;
            SelectionStart = outer.Start;
            SelectionEnd = outer.End;
            LspStatus = $"selection expanded to {outer.Start}-{outer.End}";
        }
        catch (Exception exception)
        {
            LspStatus = $"selection range: {exception.Message}";
        }
    }

    [RelayCommand]
    private void ShrinkSelection()
    {
        // At least one entry always stays on the stack. Shrinking pops the last entry and selects
        // the one that is then on top.
        if (SelectionRangeStack.Count <= 1)
        {
            LspStatus = "no further shrink available";
            return;
        }

        SelectionRangeStack.RemoveAt(SelectionRangeStack.Count - 1);
        var selected = SelectionRangeStack[^1];
        SelectionStart = selected.Range.Start;
        SelectionEnd = selected.Range.End;
        LspStatus = $"shrunk selection to {selected.Range.Start}-{selected.Range.End}";
    }

    [RelayCommand]
    private async Task RefreshSemanticTokensAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            var encoded = await rpcClient.LspSemanticTokensAsync(
                SelectedTab.Icon, SelectedTab.FilePath);

            if (string.IsNullOrWhiteSpace(encoded))
            {
                LspStatus = "no semantic tokens";
                return;
            }

            SemanticTokenProvider.SetEncodedData(encoded);
            LspSemanticTokensVersion++;
            LspStatus = $"{SemanticTokenProvider.Spans.Count} semantic token(s)";
        }
        catch (Exception exception)
        {
            LspStatus = $"semantic tokens: {exception.Message}";
        }
    }

    [RelayCommand]
    private async Task RefreshInlayHintsAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            var json = await rpcClient.LspInlayHintsAsync(
                SelectedTab.Icon, SelectedTab.FilePath);

            if (string.IsNullOrWhiteSpace(json))
            {
                InlayHints.Clear();
                LspStatus = "no inlay hints";
                return;
            }

            InlayHints.Clear();
            var items = System.Text.Json.JsonSerializer.Deserialize<JsonElement[]>(json);
            if (items is not null)
                foreach (var item in items)
                    InlayHints.Add(ParseProtocolInlayHint(item));

            LspStatus = $"{InlayHints.Count} inlay hint(s)";
        }
        catch (Exception exception)
        {
            LspStatus = $"inlay hints: {exception.Message}";
        }
    }

    [RelayCommand]
    private async Task ToggleInlayHintsAsync()
    {
        IsInlayHintsEnabled = !IsInlayHintsEnabled;

        // Hints are fetched only when the feature is switched on and none are cached yet.
        // Switching it off keeps the cached hints for the next time it is switched on.
        if (IsInlayHintsEnabled && SelectedTab is not null && InlayHints.Count == 0)
            await RefreshInlayHintsCommand.ExecuteAsync(null);

        // The version is bumped in both directions so the editor redraws with hints shown or
        // hidden.
        LspInlayHintsVersion++;
    }

    [RelayCommand]
    private async Task ShowCallHierarchyAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            var json = await rpcClient.LspCallHierarchyAsync(
                SelectedTab.Icon, SelectedTab.FilePath,
                CaretLine, CaretColumn);

            // The previous hierarchy is cleared before the response is checked, so an empty or
            // null result leaves no stale entries behind.
            CallHierarchyRoot = null;
            CallHierarchyEntries.Clear();

            if (string.IsNullOrWhiteSpace(json))
            {
                IsCallHierarchyVisible = false;
                LspStatus = "no call hierarchy";
                return;
            }

            var node = System.Text.Json.JsonSerializer.Deserialize<CallHierarchyNodeContract>(json);
            if (node is null)
            {
                IsCallHierarchyVisible = false;
                LspStatus = "no call hierarchy";
                return;
            }

            CallHierarchyRoot = new LspCallHierarchyEntry(
                node.Name, node.FilePath, node.Line, node.Column,
                node.Direction, EntryKindToString(node.Kind), node.Detail);

            CallHierarchyEntries.Add(CallHierarchyRoot);

            if (node.Children is not null)
                foreach (var child in node.Children)
                    CallHierarchyEntries.Add(new LspCallHierarchyEntry(
                        child.Name, child.FilePath, child.Line, child.Column,
                        child.Direction, EntryKindToString(child.Kind), child.Detail));

            IsCallHierarchyVisible = true;
            // The root entry is the first item and is not counted as a call, so the count is the
            // number of children.
            LspStatus = $"call hierarchy: {CallHierarchyEntries.Count - 1} call(s)";
        }
        catch (Exception exception)
        {
            LspStatus = $"call hierarchy: {exception.Message}";
            IsCallHierarchyVisible = false;
        }
    }

    [RelayCommand]
    private void GoToCallHierarchyEntry(LspCallHierarchyEntry entry)
    {
        var tab = Tabs.FirstOrDefault(candidate =>
            string.Equals(candidate.FilePath, entry.FilePath, StringComparison.OrdinalIgnoreCase));
        if (tab is null)
            tab = OpenTab(entry.FilePath);

        SelectedTab = tab;

        // This uses the same line-to-offset conversion as GoToSymbol and GoToWorkspaceSymbol.
        var lines = tab.Buffer
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n');
        var offset = 0;
        for (var i = 0; i < entry.Line && i < lines.Length; ++i)
            offset += lines[i].Length + 1;

        if (entry.Column > 0)
            offset += Math.Min(entry.Column, lines[Math.Min(entry.Line, lines.Length - 1)].Length);

        GoToOffset(offset);
    }

    [RelayCommand]
    private void SelectPrimaryAgent(AgentCard agent)
    {
        // Only ready agents can become primary. Exactly one card is flagged, compared by
        // reference.
        if (agent.Status != AgentStatus.Ready)
            return;

        PrimaryAgent = agent;

        foreach (var candidate in Agents)
            candidate.IsPrimary = object.ReferenceEquals(candidate, agent);
    }

    [RelayCommand]
    private async Task InstallAgentAsync(AgentCard agent)
    {
        // Installation is supported only on Windows. On other platforms the agent is marked
        // unavailable without a server call.
        if (OperatingSystem.IsWindows() is false)
        {
            agent.Status = AgentStatus.Unavailable;
            return;
        }

        agent.Status = AgentStatus.Installing;

        try
        {
            var response = await rpcClient.InstallRuntimeAsync(agent.RuntimeId);

            // A runtime binary that is already present counts as ready even when the install call
            // reports failure.
            agent.Status = response.RuntimeBinaryAvailable || response.Success
                ? AgentStatus.Ready
                : AgentStatus.Unavailable;

            // Any failure, including the status refresh, marks the agent unavailable without
            // giving a message.
            await RefreshRuntimeStatusesAsync();
        }
        catch
        {
            agent.Status = AgentStatus.Unavailable;
        }
    }

    [RelayCommand]
    private async Task SendMessageAsync()
    {
        if (CanSend is false)
            return;

        var prompt = PromptText.Trim();
        PromptText = "";
        await ExecutePromptAsync(prompt);
    }

    private async Task ExecutePromptAsync(string prompt)
    {
        // A pending agent question takes priority over a new prompt. The typed text becomes the
        // answer, and the paused task is resumed rather than starting a new one.
        var pendingTask = PendingAgentQuestion?.TaskReference;
        if (pendingTask is not null)
        {
            FinishPendingQuestion(skipped: false, userResponse: prompt);
            var answerMessage = new ChatMessage(ChatRole.You, prompt);
            Messages.Add(answerMessage);
            TurnAnswers.Add(answerMessage);

            // Progress callbacks are posted to the UI thread because chunks can arrive on other
            // threads and AppendAssistantChunk touches bound collections.
            var resumeProgress = new Progress<StreamChunk>(chunk =>
                Dispatcher.UIThread.Post(() => AppendAssistantChunk(chunk)));

            var resumeResult = await taskService.ResumeTaskAsync(
                pendingTask, prompt, resumeProgress, CurrentCts.Token);

            // When a run needs approval, the method returns before the completion chunk is
            // appended. The reply therefore stays open until the approval path finishes it.
            if (resumeResult.RequiresApproval)
            {
                TerminalBuffer = $"{TerminalBuffer}{resumeResult.Message}\n";
                ApprovalRequest = taskService.PendingApproval;
                AgentState = AgentState.WaitingApproval;
                AgentStateLabel = "Waiting for approval";
                AgentStateSinceUtc = DateTimeOffset.UtcNow;
                return;
            }

            await UpdateGitBranchAsync();
            AppendAssistantChunk(StreamChunk.Completed());
            ApprovalRequest = null;
            ReattachQuestionHandler();
            return;
        }

        PromptText = "";
        IsBusy = true;
        TracePhase = "planning";
        TerminalStatus = "running";

        // Preset scripts run in order before the prompt is sent. Their replay output goes to the
        // terminal, and the terminal is then cleared below.
        var presetScripts = SelectedPreset?.Scripts ?? Array.Empty<string>();
        if (presetScripts.Count > 0)
            foreach (var script in presetScripts)
                await VfsService.ExecuteScriptAsync(script, replayLines => TerminalBuffer += replayLines);

        TerminalBuffer = "";

        var userMessage = new ChatMessage(ChatRole.You, prompt);
        Messages.Add(userMessage);
        TurnAnswers.Add(userMessage);

        await TryAutoGenerateChatTitleAsync();

        // The empty assistant message is added before the task starts, so streamed chunks have a
        // message to append to.
        var agentReply = new ChatMessage(ChatRole.Assistant);
        Messages.Add(agentReply);
        TurnAnswers.Add(agentReply);

        // The token source is disposed when this method returns, while CurrentCts still refers to
        // it. A later resume that uses CurrentCts.Token then gets a token from a disposed source.
        using var cts = new CancellationTokenSource();
        CurrentCts = cts;
        var progress = new Progress<StreamChunk>(chunk =>
            Dispatcher.UIThread.Post(() => AppendAssistantChunk(chunk)));

        var result = await taskService.ExecuteTaskAsync(PrimaryAgent.Id, prompt, progress, cts.Token);

        if (result.RequiresApproval)
        {
            TerminalBuffer = $"{TerminalBuffer}{result.Message}\n";
            ApprovalRequest = taskService.PendingApproval;
            AgentState = AgentState.WaitingApproval;
            AgentStateLabel = "Waiting for approval";
            AgentStateSinceUtc = DateTimeOffset.UtcNow;
            return;
        }

        await UpdateGitBranchAsync();
        AppendAssistantChunk(StreamChunk.Completed());
        ApprovalRequest = null;
        ReattachQuestionHandler();
    }

    [RelayCommand]
    private async Task AnswerQuestionAsync(AgentQuestionOption option)
    {
        var pendingTask = PendingAgentQuestion?.TaskReference;
        if (pendingTask is null)
            return;

        var userMessage = new ChatMessage(ChatRole.You, option.Label);
        Messages.Add(userMessage);
        TurnAnswers.Add(userMessage);
        // The question is closed before the task is resumed, so a second click cannot find it
        // still pending. The option's Response is sent if present, otherwise its label is sent.
        FinishPendingQuestion(skipped: false, userResponse: option.Label);
        await ResumeAfterAnswerAsync(pendingTask, option.Response ?? option.Label);
    }

    [RelayCommand]
    private async Task SubmitQuestionTextAsync(ChatMessage message)
    {
        var pendingTask = PendingAgentQuestion?.TaskReference;
        if (pendingTask is null)
            return;

        var answer = message.QuestionTextInput?.Trim() ?? "";
        if (answer.Length is 0)
            return;

        // The input box is cleared before awaiting, so the same text cannot be submitted twice
        // while the task resumes.
        message.QuestionTextInput = "";
        var userMessage = new ChatMessage(ChatRole.You, answer);
        Messages.Add(userMessage);
        TurnAnswers.Add(userMessage);
        FinishPendingQuestion(skipped: false, userResponse: answer);
        await ResumeAfterAnswerAsync(pendingTask, answer);
    }

    [RelayCommand]
    private void SkipQuestion(ChatMessage message)
    {
        var pendingTask = PendingAgentQuestion?.TaskReference;
        if (pendingTask is null)
            return;

        FinishPendingQuestion(skipped: true, userResponse: null);
        // The task is resumed without being awaited, so exceptions from ResumeAfterAnswerAsync are
        // not observed here. A null answer signals that the question was skipped.
        _ = ResumeAfterAnswerAsync(pendingTask, null);
    }

    [RelayCommand]
    private async Task ApplyDiffChunkAsync(UnifiedDiffChunk chunk)
    {
        if (SelectedTab is null)
            return;

        var next = ApplyPositionedTextEdit(SelectedTab.Buffer, chunk.Range, chunk.NewCode);
        // When the chunk leaves the text unchanged, no undo entry is recorded and the panel simply
        // closes.
        if (string.Equals(next, SelectedTab.Buffer, StringComparison.Ordinal))
        {
            IsDiffPanelVisible = false;
            return;
        }

        SetBuffer(next);
        var workspaceChanges = new List<WorkspaceChange>
        {
            new(
                SelectedTab.FilePath,
                new List<TextEdit>
                {
                    new(
                        chunk.Range.Start.Line,
                        chunk.Range.Start.Character,
                        chunk.Range.End.Line,
                        chunk.Range.End.Character,
                        chunk.NewCode)
                })
        };
        var undoEntry = await undoRedo?.ApplyWorkspaceEditAsync(workspaceChanges, $"Accept diff in {SelectedTab.FilePath}")!;
        if (undoEntry is not null)
            UndoEntries.Insert(0, undoEntry);

        IsDiffPanelVisible = false;
    }

    [RelayCommand]
    private async Task RejectDiffChunkAsync(UnifiedDiffChunk chunk)
    {
        // Rejecting a chunk undoes the most recent undo entry, whatever it was, rather than
        // anything tied to this chunk.
        var undoEntry = await undoRedo?.UndoAsync()!;
        if (undoEntry is not null)
            UndoEntries.Insert(0, undoEntry);

        IsDiffPanelVisible = false;
    }

    [RelayCommand]
    private async Task OptimizePromptAsync()
    {
        if (string.IsNullOrWhiteSpace(PromptText))
            return;

        OptimizedPromptText = null;
        try
        {
            var result = await rpcClient.AgentOptimizationAsync(
                PromptText,
                ContextPaste,
                SelectedTab?.FilePath,
                new[] { "no exposed secrets", "material: material3", "max-width: 44rem" });
            OptimizedPromptText = result;
        }
        catch (Exception exception)
        {
            TerminalBuffer += $"Optimizer failed: {exception.Message}\n";
        }
    }

    [RelayCommand]
    private void AcceptPromptOptimization()
    {
        if (string.IsNullOrWhiteSpace(OptimizedPromptText))
            return;

        PromptText = OptimizedPromptText;
        OptimizedPromptText = null;
    }

    [RelayCommand]
    private void RejectPromptOptimization()
    {
        OptimizedPromptText = null;
    }

    [RelayCommand]
    private async Task UndoAgentRunAsync()
    {
        if (taskService is null)
            return;

        try
        {
            await taskService.UndoLastRunAsync();
            TerminalBuffer = $"{TerminalBuffer}Reverted last agent batch.\n";
        }
        catch (Exception exception)
        {
            TerminalBuffer = $"{TerminalBuffer}Undo failed: {exception.Message}\n";
        }
    }

    [RelayCommand]
    private void OpenFile(string? filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            return;

        _ = OpenTab(filePath!);
    }

    [RelayCommand]
    private void CloseTab(EditorTab? tab)
    {
        if (tab is null || Tabs.Contains(tab) is false)
            return;

        Tabs.Remove(tab);
        // After closing a tab, the first remaining tab is selected, or none when the list is
        // empty.
        SelectedTab = Tabs.FirstOrDefault();
    }

    [RelayCommand]
    private async Task SendTerminalInputAsync()
    {
        if (IsTerminalInputPending is false)
            return;

        // The input box and the pending flag are reset before sending, so a repeated command while
        // awaiting returns early.
        var response = TerminalInput ?? "";
        TerminalInput = null;
        IsTerminalInputPending = false;
        await rpcClient.SendTerminalInputAsync(response);
    }

    [RelayCommand]
    private void SwitchTheme(string? theme)
    {
        if (AgentThemeCatalog.IsKnown(theme) is false)
            return;

        ActiveTheme = AgentThemeCatalog.Normalize(theme);
    }

    [RelayCommand]
    private void CloseAllTabs()
    {
        if (Tabs.Count is 0)
            return;

        Tabs.Clear();
        SelectedTab = null;
    }

    [RelayCommand]
    private void ClearChatHistory()
    {
        Messages.Clear();
        TurnAnswers.Clear();
    }

    [RelayCommand]
    private void OpenCommandPalette()
    {
        PaletteQuery = "";
        SelectedPaletteItem = PaletteItems.Count > 0 ? PaletteItems[0] : null;
        // The palette opens only when it has items. With an empty list, the query is reset but the
        // palette stays closed.
        IsCommandPaletteOpen = PaletteItems.Count > 0;
    }

    [RelayCommand]
    private void CloseCommandPalette()
    {
        IsCommandPaletteOpen = false;
    }

    [RelayCommand]
    private void ToggleCommandPalette()
    {
        if (IsCommandPaletteOpen)
        {
            CloseCommandPaletteCommand.Execute(null);
            return;
        }

        OpenCommandPaletteCommand.Execute(null);
    }

    [RelayCommand]
    private async Task ExecuteSelectedPaletteItemAsync()
    {
        var selected = SelectedPaletteItem;
        // The selection is captured before the palette closes, so clearing the query, which may
        // rebuild the items, cannot lose the chosen item.
        PaletteQuery = null;
        IsCommandPaletteOpen = false;

        switch (selected?.Kind)
        {
            case CommandPaletteKind.Tab:
                // These casts rely on Value holding an EditorTab for Tab items and a
                // CommandPaletteCommand for Command items.
                SelectedTab = (EditorTab)selected.Value;
                break;
            case CommandPaletteKind.Command:
                await ((CommandPaletteCommand)selected.Value).Run();
                break;
        }
    }

    [RelayCommand]
    private void SelectNextPaletteItem()
    {
        if (PaletteItems.Count is 0)
            return;

        var currentIndex = SelectedPaletteItem is null ? -1 : PaletteItems.IndexOf(SelectedPaletteItem);
        // This wraps forward. With no selection the index is -1, so the first item is chosen. From
        // the last item it goes back to index 0.
        SelectedPaletteItem = PaletteItems[(currentIndex + 1 + PaletteItems.Count) % PaletteItems.Count];
    }

    [RelayCommand]
    private void SelectPreviousPaletteItem()
    {
        if (PaletteItems.Count is 0)
            return;

        var currentIndex = SelectedPaletteItem is null ? -1 : PaletteItems.IndexOf(SelectedPaletteItem);
        // With no selection, this steps back to the last item. Otherwise it moves back by one, and
        // from index 0 it wraps to Count - 1.
        var normalizedIndex = currentIndex < 0 ? PaletteItems.Count - 1 : currentIndex - 1;
        SelectedPaletteItem = PaletteItems[(normalizedIndex + PaletteItems.Count) % PaletteItems.Count];
    }

    [RelayCommand]
    private void CyclePipelineMode()
    {
        // This cycles forward through the enum. From QuickFire or PingPong it restarts at
        // SelfCheck, which relies on the declared order of the enum members. Any other value
        // advances by one.
        PipelineMode = PipelineMode is DagPipelineMode.QuickFire or DagPipelineMode.PingPong
            ? DagPipelineMode.SelfCheck
            : PipelineMode + 1;
    }

    [RelayCommand]
    private void SetPipelineMode(DagPipelineMode mode)
    {
        PipelineMode = mode;
    }

    [RelayCommand]
    private async Task DetectToolchainsAsync()
    {
        IsRepairPanelOpen = true;
        IsToolchainsLoading = true;
        RepairOutput = null;
        try
        {
            var response = await rpcClient.AutoRepairGetToolchainsAsync();
            if (response.Success is false)
            {
                RepairOutput = response.Content;
                return;
            }

            // A JSON null body becomes an empty list. The toolchain list is replaced only after
            // parsing succeeds, so a parse failure keeps the previous entries.
            var snapshots = System.Text.Json.JsonSerializer.Deserialize<ToolchainSnapshot[]>(response.Content)
                            ?? Array.Empty<ToolchainSnapshot>();
            Toolchains.Clear();
            foreach (var snapshot in snapshots)
                Toolchains.Add(snapshot);
            RepairOutput = Toolchains.Count is 0 ? "No toolchains detected." : $"{Toolchains.Count} toolchains detected.";
        }
        catch (Exception exception)
        {
            RepairOutput = $"Detection failed: {exception.Message}";
        }
        finally
        {
            IsToolchainsLoading = false;
        }
    }

    [RelayCommand]
    private async Task RepairPathAsync()
    {
        // Repair works on the content of the last chat message. The flag on that message is
        // cleared in finally, even when the repair fails.
        var lastMessage = Messages.LastOrDefault();
        if (lastMessage is null)
            return;

        lastMessage.IsRepairInFlight = true;
        IsRepairInFlight = true;
        try
        {
            var execution = await RepairOrchestratorService.RepairAsync(lastMessage.Content, SelectedTab, active: false);
            var strategyName = RepairStrategyFactory.GetStrategy(execution).Name;
            var summary = execution.BlockedFileRewrite
                ? "Blocked raw file rewrite. Returning a safe repair plan."
                : strategyName switch
                {
                    "Toolchain" => "Selecting repair path using probed toolchains.",
                    "Fault" => "Auto-repairing detected code-fault signature.",
                    "Terminal" => "Auto-repairing terminal command failure.",
                    _ => "Auto-repairing with least-privilege path."
                };

            RepairOutput = execution.Details is null
                ? summary
                : $"{summary}\n\n{execution.Details}";
            // The nonce is bumped only after a successful repair, which makes the file viewer
            // reload files the repair may have changed.
            FileViewerRefreshNonce++;
        }
        catch (Exception exception)
        {
            RepairOutput = $"Failed to auto-repair: {exception.Message}";
        }
        finally
        {
            lastMessage.IsRepairInFlight = false;
            IsRepairInFlight = false;
        }
    }

    [RelayCommand]
    private void ToggleNavStrip()
    {
        if (IsMobilePortrait is false)
        {
            return;
        }

        IsNavStripVisible = !IsNavStripVisible;
    }

}
