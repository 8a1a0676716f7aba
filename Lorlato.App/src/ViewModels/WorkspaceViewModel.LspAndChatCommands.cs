/*
 * Implements the workspace's commands. It covers editor language features, the chat and agent
 * flow, diff acceptance, tabs, the command palette, theme switching and toolchain repair.
 * Language-feature commands ask a language-server client for results about SelectedTab and copy
 * them into observable collections, status texts and version counters. Rename, code action and
 * format results become WorkspaceChange lists for ApplyWorkspaceEditAsync, and any undo entry it
 * returns is inserted at the front of UndoEntries, so the newest edit comes first. Chat input runs
 * through ExecutePromptAsync, which either answers a pending agent question or starts a new
 * prompt. After a question is answered it shows an approval request or refreshes git status.
 */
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
using Lorlato.Client;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Lsp;
using Lorlato.Server.Contracts;
using Iciclecreek.Avalonia.Terminal;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel
{
    [RelayCommand]
    private async Task ApplyRenameAsync()
    {
        // Rename needs both an open tab and the panel to be open. A blank new name returns
        // silently and leaves the panel open.
        if (SelectedTab is null || IsRenamePanelOpen is false)
            return;
        if (string.IsNullOrWhiteSpace(RenameNewName))
            return;

        try
        {
            // The tab's caret is 1-based, while the Language Server Protocol counts lines and
            // characters from zero. That is why one is subtracted from each position.
            var workspaceEdit = await (await OpenTabsLspClientAsync()).GetRenameAsync(
                SelectedTab.FilePath,
                SelectedTab.CaretLine - 1,
                SelectedTab.CaretColumn - 1,
                RenameNewName!);

            // A null edit, a null change map and an empty change map are all treated alike: a
            // terminal message and no edit.
            if (workspaceEdit?.Changes is null || workspaceEdit.Changes.Count == 0)
            {
                TerminalOutput += "Rename: no changes returned.\n";
                return;
            }

            var changeList = new List<WorkspaceChange>();
            // The server keys its changes by document URI. Each key becomes a file path, and its
            // edits are copied into a new list so one WorkspaceChange describes each file.
            foreach (var kvp in workspaceEdit.Changes)
            {
                var filePath = LspClient.ToPath(kvp.Key);
                var edits = new List<LspTextEdit>();
                foreach (var edit in kvp.Value)
                    edits.Add(edit);
                changeList.Add(new WorkspaceChange(filePath, edits));
            }

            // Every file is edited as a single labelled batch, so a rename touching several files
            // is undone as one entry.
            var undoEntry = await ApplyWorkspaceEditAsync(changeList, "Rename symbol");
            if (undoEntry is not null)
                UndoEntries.Insert(0, undoEntry);

            // The panel is closed and the typed name cleared only after a successful apply. On an
            // exception the panel stays open with the name intact, and the message goes to the
            // terminal.
            IsRenamePanelOpen = false;
            RenameNewName = null;

            // The status is built after RenameNewName has been cleared, so it reads
            // RenameCurrentName rather than the typed name.
            RenameStatusText = $"renamed: {RenameCurrentName}";
        }
        catch (Exception exception)
        {
            TerminalOutput += $"Rename failed: {exception.Message}\n";
        }
    }

    [RelayCommand]
    private void CancelRename()
    {
        IsRenamePanelOpen = false;
        // Clearing the name means a reopened panel starts empty.
        RenameNewName = null;
    }

    [RelayCommand]
    public void OpenRenamePanel()
    {
        if (SelectedTab is null)
            return;

        // The name under the caret is read when the panel opens.
        OnPropertyChanged(nameof(RenameCurrentName));
        // The current-name notification is raised before the panel becomes visible, so the panel
        // shows a freshly read name when it appears.
        IsRenamePanelOpen = true;
    }

    [RelayCommand]
    private async Task RequestCodeActionsAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            // The client is awaited once and kept, because it is needed again for resolving each
            // action in the loop below.
            var client = await OpenTabsLspClientAsync();
            var items = await client.GetCodeActionsAsync(
                SelectedTab.FilePath,
                SelectedTab.CaretLine - 1,
                SelectedTab.CaretColumn - 1);

            // The old list is cleared before the result is checked, so an empty answer never
            // leaves stale actions on screen.
            CodeActions.Clear();
            if (items is null || items.Count == 0)
            {
                IsCodeActionsPanelOpen = false;
                CodeActionsStatusText = "no code actions";
                return;
            }

            // Actions are resolved one at a time in server order. Any that resolve to null are
            // dropped, so the list can end up shorter than the server's answer, or empty.
            foreach (var item in items)
            {
                // An action whose edit the server deferred is resolved now, so it can be applied.
                var action = await client.ResolveCodeActionAsync(item);
                if (action is not null)
                    CodeActions.Add(action);
            }

            // The panel's anchor keeps the 1-based caret, with the column as X and the line as Y,
            // as it was when the request was made.
            LspCaretX = SelectedTab.CaretColumn;
            LspCaretY = SelectedTab.CaretLine;
            // The panel opens only if at least one action survived resolution.
            IsCodeActionsPanelOpen = CodeActions.Count > 0;
            CodeActionsStatusText = CodeActions.Count > 0
                ? $"{CodeActions.Count} code action(s)"
                : "no code actions";
        }
        catch (Exception exception)
        {
            CodeActionsStatusText = $"code actions: {exception.Message}";
            IsCodeActionsPanelOpen = false;
        }
    }

    [RelayCommand]
    private async Task ApplyCodeActionAsync(LspCodeAction action)
    {
        // The panel closes first, so it is closed on every path below, including the early
        // returns.
        IsCodeActionsPanelOpen = false;

        // An action that carries a command is only written to the terminal output. It returns
        // before its edit is looked at, so that edit is not applied.
        if (action.Command is not null)
        {
            TerminalOutput += $"Code action: {action.Command}\n";
            return;
        }

        if (action.Edit is null || action.Edit.Changes.Count == 0)
        {
            CodeActionsStatusText = "code action has no edits";
            return;
        }

        var changeList = new List<WorkspaceChange>();
        // The edit is converted exactly as in rename: each URI key becomes a file path with its
        // own list of edits.
        foreach (var kvp in action.Edit.Changes)
        {
            var filePath = LspClient.ToPath(kvp.Key);
            var edits = new List<LspTextEdit>();
            foreach (var edit in kvp.Value)
                edits.Add(edit);
            changeList.Add(new WorkspaceChange(filePath, edits));
        }

        // The action's title labels the undo entry. A null title falls back to a fixed label.
        var undoEntry = await ApplyWorkspaceEditAsync(
            changeList, action.Title ?? "Code action");
        if (undoEntry is not null)
            UndoEntries.Insert(0, undoEntry);

        CodeActionsStatusText = $"applied: {action.Title}";
    }

    [RelayCommand]
    private void CloseCodeActionsPanel()
    {
        IsCodeActionsPanelOpen = false;
    }

    [RelayCommand]
    private async Task FormatDocumentAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            // Formatting asks for edits to the whole document of the selected tab, not only to a
            // selection.
            var textEdits = await (await SelectedTabLspClientAsync()).GetFormattingAsync(SelectedTab.FilePath);
            if (textEdits is null || textEdits.Count == 0)
            {
                FormatStatusText = "no format edits";
                return;
            }

            var workspaceChanges = new List<WorkspaceChange>();
            // The edits go to the tab's text, the one the server formatted, and from it to the file.
            workspaceChanges.Add(new WorkspaceChange(
                SelectedTab.FilePath,
                textEdits.ToList()));

            var undoEntry = await ApplyWorkspaceEditAsync(
                workspaceChanges, "Format document");
            // The folding-range version is bumped after every apply, even when no undo entry comes
            // back, because formatting shifts the offsets that earlier ranges were computed for.
            LspFoldingRangesVersion++;
            if (undoEntry is not null)
                UndoEntries.Insert(0, undoEntry);

            FormatStatusText = $"formatted ({textEdits.Count} edit(s))";
        }
        catch (Exception exception)
        {
            FormatStatusText = $"format: {exception.Message}";
        }
    }

    [RelayCommand]
    private async Task RefreshDocumentSymbolsAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            // The request is made before anything is cleared, so a failing request leaves the
            // previous symbols and filter as they were.
            var items = await (await SelectedTabLspClientAsync()).GetDocumentSymbolsAsync(SelectedTab.FilePath);
            DocumentSymbols.Clear();
            // The filter is reset together with the list, so a new list is never shown through an
            // old filter.
            DocumentSymbolFilter = null;

            // A null result leaves the list empty without a status message. SymbolsStatusText is
            // only written on failure.
            if (items is null)
                return;

            foreach (var item in items)
                DocumentSymbols.Add(item);
        }
        catch (Exception exception)
        {
            SymbolsStatusText = $"document symbols: {exception.Message}";
        }
    }

    [RelayCommand]
    private void GoToSymbol(LspDocumentSymbol symbol)
    {
        if (SelectedTab is null)
            return;

        // The line break forms are normalised first so that each break counts as exactly one
        // character in the offset. For example, with lines "ab" and "cde", line 2 column 3 gives
        // offset (2 + 1) + 2 = 5. An offset computed this way matches the raw buffer only when the
        // buffer itself uses single-character line breaks.
        var lines = SelectedTab.Content
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n');
        var offset = 0;
        // Line numbers are 1-based, so the lengths of the lines before the target are summed. The
        // loop also stops at the last line, so a line number past the end ends up at the text's
        // end rather than throwing.
        for (var i = 0; i < symbol.Line - 1 && i < lines.Length; ++i)
            offset += lines[i].Length + 1;

        // Column 1 and below add nothing. A larger column is capped at the target line's length.
        // For example, column 9 on "cde" adds 3. The line index itself is clamped to the last
        // line.
        if (symbol.Column > 1)
            offset += Math.Min(symbol.Column - 1, lines[Math.Min(symbol.Line - 1, lines.Length - 1)].Length);

        GoToOffset(offset);
    }

    [RelayCommand]
    private async Task SearchWorkspaceSymbolsAsync()
    {
        try
        {
            var query = WorkspaceSymbolQuery?.Trim();
            var items = await (await SelectedTabLspClientAsync()).GetWorkspaceSymbolsAsync(query ?? string.Empty);
            WorkspaceSymbols.Clear();

            if (items is null || items.Count == 0)
            {
                WorkspaceSymbolsStatusText = "no workspace symbols";
                return;
            }

            foreach (var item in items)
                WorkspaceSymbols.Add(item);

            WorkspaceSymbolsStatusText = $"{WorkspaceSymbols.Count} workspace symbol(s)";
        }
        catch (Exception exception)
        {
            WorkspaceSymbolsStatusText = $"workspace symbols: {exception.Message}";
        }
    }

    [RelayCommand]
    private void GoToWorkspaceSymbol(LspWorkspaceSymbol symbol)
    {
        // An open tab is reused when its path matches ignoring case. Only otherwise is a new tab
        // opened, and the tab becomes selected before the caret moves.
        var tab = OpenTabs.FirstOrDefault(candidate =>
            string.Equals(candidate.FilePath, symbol.FilePath, StringComparison.OrdinalIgnoreCase));
        if (tab is null)
            tab = OpenTab(symbol.FilePath);

        SelectedTab = tab;

        // The offset is computed from the tab's own content, with the same normalisation, line
        // walk and clamping as GoToSymbol.
        var lines = tab.Content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var offset = 0;
        for (var i = 0; i < symbol.Line - 1 && i < lines.Length; ++i)
            offset += lines[i].Length + 1;

        if (symbol.Column > 1)
            offset += Math.Min(symbol.Column - 1, lines[Math.Min(symbol.Line - 1, lines.Length - 1)].Length);

        GoToOffset(offset);
    }

    [RelayCommand]
    private async Task RefreshFoldingRangesAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            // The request comes before the clear, so a failed request keeps the previous list.
            var items = await (await SelectedTabLspClientAsync()).GetFoldingRangesAsync(SelectedTab.FilePath);
            FoldingRanges.Clear();

            // When the answer is empty, only the list is cleared. The provider is updated only
            // when there are ranges to give it.
            if (items is null || items.Count == 0)
            {
                FoldingStatusText = "no folding ranges";
                return;
            }

            foreach (var item in items)
                FoldingRanges.Add(item);

            // The provider receives the whole list. After that, the collapsed-version counter
            // changes so views reading the collapsed state pick up the new ranges.
            FoldingProvider.SetRanges(FoldingRanges);
            FoldingCollapsedVersion++;
            // The count comes from the provider rather than from FoldingRanges.
            FoldingStatusText = $"{FoldingProvider.AllFoldingRanges.Count} folding range(s)";
        }
        catch (Exception exception)
        {
            FoldingStatusText = $"folding ranges: {exception.Message}";
        }
    }

    [RelayCommand]
    private void ToggleFold(LspFoldingRange foldingRange)
    {
        // A fold is identified by its start offset, so toggling acts on whichever provider range
        // begins there.
        FoldingProvider.ToggleFold(foldingRange.StartOffset);
        FoldingCollapsedVersion++;
        // The state is read back after the toggle, so the status reports the result rather than
        // the request.
        FoldingStatusText = FoldingProvider.IsCollapsed(foldingRange.StartOffset)
            ? "collapsed"
            : "expanded";
    }

    [RelayCommand]
    private void CollapseAllFolds()
    {
        FoldingProvider.CollapseAll();
        // Each fold command increments the same counter, which is the single signal that the
        // collapsed state changed.
        FoldingCollapsedVersion++;
        FoldingStatusText = "all collapsed";
    }

    [RelayCommand]
    private void ExpandAllFolds()
    {
        FoldingProvider.ExpandAll();
        FoldingCollapsedVersion++;
        FoldingStatusText = "all expanded";
    }

    [RelayCommand]
    private async Task ExpandSelectionAsync()
    {
        if (SelectedTab is null)
            return;

        var selectionStart = SelectionStart;
        var selectionEnd = SelectionEnd;

        // Expansion needs a non-empty selection. A bare caret is rejected before the server is
        // asked.
        if (selectionStart == selectionEnd)
        {
            SelectionRangeStatusText = "no selection to expand";
            return;
        }

        try
        {
            // Only the selection's start position is sent to the server. Containment is then
            // checked against both ends in character offsets.
            var (line, column) = PositionAt(SelectedTab.Content, selectionStart);
            var items = await (await SelectedTabLspClientAsync()).GetSelectionRangesAsync(
                SelectedTab.FilePath, line, column);

            if (items is null || items.Count == 0)
            {
                SelectionRangeStatusText = "no selection ranges";
                return;
            }

            // The next step outward is the smallest of the server's ranges that holds the selection
            // and is larger than it.
            var outer = items
                .Select(ParseProtocolSelectionRange)
                .Where(range => range.Start <= selectionStart && range.End >= selectionEnd
                    && range.End - range.Start > selectionEnd - selectionStart)
                .OrderBy(range => range.End - range.Start)
                .Select(range => (LspTextRange?)range)
                .FirstOrDefault();

            // The pattern both unwraps the nullable range and catches the case where no range
            // holds the selection, for example when every range is smaller or lies elsewhere.
            if (outer is not { } next)
            {
                SelectionRangeStatusText = "no selection ranges";
                return;
            }

            // A selection that is not the stack's top starts the stack afresh, so shrinking leads
            // back to it. Each entry also carries the range inside it.
            var current = new LspTextRange(selectionStart, selectionEnd);
            // Example: expanding 10-14 to 8-20 gives a stack of (10-14, inner null) and (8-20,
            // inner 10-14). Expanding again from 8-20 appends to that stack. If the user has
            // selected 30-35 by hand in between, the stack is rebuilt from 30-35.
            if (SelectionRangeStack.Count == 0 || SelectionRangeStack[^1].Range != current)
            {
                SelectionRangeStack.Clear();
                SelectionRangeStack.Add((current, CreateSelectionLabel(current), null));
            }

            SelectionRangeStack.Add((next, CreateSelectionLabel(next), current));
            // The stack is updated before the selection moves, so the selection always equals the
            // top of the stack when this method finishes.
            SelectionStart = next.Start;
            SelectionEnd = next.End;
            SelectionRangeStatusText = $"selection expanded to {next.Start}-{next.End}";
        }
        catch (Exception exception)
        {
            SelectionRangeStatusText = $"selection range: {exception.Message}";
        }
    }

    [RelayCommand]
    private void ShrinkSelection()
    {
        // The first entry is the selection the expansion started from, so a stack of one entry or
        // less has nothing to shrink back to.
        if (SelectionRangeStack.Count <= 1)
        {
            SelectionRangeStatusText = "no further shrink available";
            return;
        }

        // Removing the top entry makes the previous range current. Its Range is restored, while
        // the stored inner range is not read here.
        SelectionRangeStack.RemoveAt(SelectionRangeStack.Count - 1);
        var selected = SelectionRangeStack[^1];
        SelectionStart = selected.Range.Start;
        SelectionEnd = selected.Range.End;
        SelectionRangeStatusText = $"shrunk selection to {selected.Range.Start}-{selected.Range.End}";
    }

    [RelayCommand]
    private async Task RefreshSemanticTokensAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            // The server's answer is encoded. The provider decodes it, and TokenCount reports the
            // count after decoding.
            var encoded = await (await SelectedTabLspClientAsync()).GetSemanticTokensAsync(SelectedTab.FilePath);

            // An empty answer returns before the provider is touched, so the tokens it already
            // held stay in place.
            if (encoded is null || encoded.Count == 0)
            {
                SemanticTokensStatusText = "no semantic tokens";
                return;
            }

            SemanticTokenProvider.SetTokens(encoded);
            // Incrementing the version tells the views that the tokens have changed.
            LspSemanticTokensVersion++;
            SemanticTokensStatusText = $"{SemanticTokenProvider.TokenCount} semantic token(s)";
        }
        catch (Exception exception)
        {
            // The file shows no tokens rather than those of the file before.
            SemanticTokenProvider.SetTokens([]);
            LspSemanticTokensVersion++;
            SemanticTokensStatusText = $"semantic tokens: {exception.Message}";
        }
    }

    [RelayCommand]
    private async Task RefreshInlayHintsAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            var items = await (await SelectedTabLspClientAsync()).GetInlayHintsAsync(
                SelectedTab.FilePath, 0, SelectedTab.Content?.Split('\n').Length ?? 0);

            // In each outcome, whether empty, filled or failed, the old hints are cleared, so
            // hints from another file never linger.
            if (items is null || items.Count == 0)
            {
                InlayHints.Clear();
                InlayHintsStatusText = "no inlay hints";
                return;
            }

            InlayHints.Clear();
            foreach (var item in items)
                InlayHints.Add(item);

            InlayHintsStatusText = $"{InlayHints.Count} inlay hint(s)";
        }
        catch (Exception exception)
        {
            InlayHints.Clear();
            InlayHintsStatusText = $"inlay hints: {exception.Message}";
        }
    }

    [RelayCommand]
    private async Task ToggleInlayHintsAsync()
    {
        // The flag flips first, so the refresh condition below sees the new state.
        ShowInlayHints = !ShowInlayHints;

        // Hints are fetched only when they are being turned on and none are cached. Going through
        // the generated command keeps its execution state in step with other callers.
        if (ShowInlayHints && SelectedTab is not null && InlayHints.Count == 0)
            await RefreshInlayHintsCommand.ExecuteAsync(null);

        // The version counter changes in every case, so views redraw both when hints are hidden
        // and when they are shown.
        LspInlayHintsVersion++;
    }

    [RelayCommand]
    private async Task ShowCallHierarchyAsync()
    {
        if (SelectedTab is null)
            return;

        try
        {
            var client = await SelectedTabLspClientAsync();
            // Only the first item the server prepares is used, even if several are returned at the
            // caret.
            var node = (await client.PrepareCallHierarchyAsync(
                SelectedTab.FilePath,
                SelectedTab.CaretLine - 1, SelectedTab.CaretColumn - 1)).FirstOrDefault();

            // The old hierarchy is cleared only after the prepare request returns. If that request
            // throws, the previous entries stay and HasCallHierarchy becomes false.
            CallHierarchyRoot = null;
            CallHierarchyEntries.Clear();

            if (node is null)
            {
                HasCallHierarchy = false;
                CallHierarchyStatusText = "no call hierarchy";
                return;
            }

            // The root is the item its calls are asked for; the list shows it first as an entry.
            CallHierarchyRoot = node;

            // The root row has empty strings in the two fields that child entries fill in, which
            // marks it apart from the calls after it.
            CallHierarchyEntries.Add(new LspCallHierarchyEntry(
                node.Name, node.FilePath, node.Line, node.Column,
                string.Empty, string.Empty, node.Detail));

            // Incoming calls are listed before outgoing ones. Both requests are awaited before
            // anything is added.
            var children = (await client.GetIncomingCallsAsync(node)).Concat(await client.GetOutgoingCallsAsync(node));
            foreach (var child in children)
                CallHierarchyEntries.Add(child);

            HasCallHierarchy = true;
            // One is subtracted to leave out the root row. For example, 2 incoming and 3 outgoing
            // calls give 6 entries and "5 call(s)".
            CallHierarchyStatusText = $"call hierarchy: {CallHierarchyEntries.Count - 1} call(s)";
        }
        catch (Exception exception)
        {
            CallHierarchyStatusText = $"call hierarchy: {exception.Message}";
            HasCallHierarchy = false;
        }
    }

    [RelayCommand]
    private void GoToCallHierarchyEntry(LspCallHierarchyEntry entry)
    {
        // The tab is found or opened by path ignoring case, then selected, so GoToOffset acts on
        // that tab.
        var tab = OpenTabs.FirstOrDefault(candidate =>
            string.Equals(candidate.FilePath, entry.FilePath, StringComparison.OrdinalIgnoreCase));
        if (tab is null)
            tab = OpenTab(entry.FilePath);

        SelectedTab = tab;

        // The position is turned into an offset by the same rule as the two symbol navigators:
        // 1-based lines, the line clamped to the text and the column clamped to the line.
        var lines = tab.Content
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n');
        var offset = 0;
        for (var i = 0; i < entry.Line - 1 && i < lines.Length; ++i)
            offset += lines[i].Length + 1;

        if (entry.Column > 1)
            offset += Math.Min(entry.Column - 1, lines[Math.Min(entry.Line - 1, lines.Length - 1)].Length);

        GoToOffset(offset);
    }

    [RelayCommand]
    private void SelectPrimaryAgent(AgentCard agent)
    {
        // An agent that is not usable is ignored, and the current primary stays as it was.
        if (agent.IsUsable is false)
            return;

        PrimaryAgent = agent;

        // Reference equality ensures that exactly one card, the one chosen, is marked primary,
        // even if two cards would compare equal.
        foreach (var candidate in Agents)
            candidate.IsPrimary = object.ReferenceEquals(candidate, agent);
    }

    [RelayCommand]
    private async Task InstallAgentAsync(AgentCard agent)
    {
        // On platforms other than Windows, no install is attempted and the card is marked not
        // installed.
        if (OperatingSystem.IsWindows() is false)
        {
            agent.IsInstalled = false;
            return;
        }

        try
        {
            var response = await InstallRuntimeAsync(agent.Definition);

            // The agent counts as installed if the runtime binary is there, even when the install
            // step itself reports failure.
            agent.IsInstalled = response.RuntimeBinaryAvailable || response.Success;

            // Statuses are refreshed only after the install call returns. An exception skips the
            // refresh and marks the card not installed.
            await RefreshRuntimeStatusesAsync();
        }
        catch
        {
            agent.IsInstalled = false;
        }
    }

    /// <summary>
    /// Concurrent runs are allowed, so a new message can be sent while an earlier one is still
    /// running.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task SendMessageAsync()
    {
        if (CanSend is false)
            return;

        // The input box is cleared and the prompt recorded before the prompt runs, so the box is
        // free at once and a failing run still keeps the prompt in history.
        var prompt = InputPrompt.Trim();
        InputPrompt = "";
        RememberPrompt(prompt);
        await ExecutePromptAsync(prompt);
    }

    private async Task ExecutePromptAsync(string prompt)
    {
        // The pending question is read once at the start. The typed text then either answers that
        // question or becomes a new prompt, never both.
        var pendingTask = PendingAgentQuestion;
        if (pendingTask is not null)
        {
            FinishPendingQuestion(skipped: false, userResponse: prompt);

            // The answer runs through the prompt pipeline, which adds it and the streamed reply
            // to the chat.
            await ResumeAfterAnswerAsync(pendingTask, prompt);

            // When a run needs approval, the method returns before the git state is read again.
            // The reply therefore stays open until its diff chunks are accepted or rejected.
            if (PendingApproval is not null)
            {
                ApprovalRequest = PendingApproval;
                CurrentActivity = AgentActivity.WaitingForYou;
                return;
            }

            // Git status is read again only when no approval is waiting, and the request shown is
            // cleared as well.
            await RefreshGitStatusAsync();
            ApprovalRequest = null;
            return;
        }

        // SendPromptAsync takes no argument, so the trimmed prompt is put back into the input
        // property before the pipeline runs.
        InputPrompt = prompt;

        // The automatic chat title is attempted before the prompt is sent, so it runs while the
        // prompt is in InputPrompt.
        await TryAutoGenerateChatTitleAsync();

        // The prompt pipeline adds the prompt and the reply it streams to the chat.
        await SendPromptAsync();

        // This follows the same approval rule as the answer branch: a waiting approval is shown,
        // and git status is refreshed only when there is none.
        if (PendingApproval is not null)
        {
            ApprovalRequest = PendingApproval;
            CurrentActivity = AgentActivity.WaitingForYou;
            return;
        }

        await RefreshGitStatusAsync();
        ApprovalRequest = null;
    }

    [RelayCommand]
    private async Task AnswerQuestionAsync(AgentQuestionOption option)
    {
        // A question of the session on a server is answered there.
        if (RemoteSession?.State.PendingQuestionId is { } remoteQuestionId)
        {
            // The remote branch wins whenever the remote session has a pending question id, and
            // the local pending question is not looked at.
            await AnswerRemoteQuestionAsync(remoteQuestionId, option);
            return;
        }

        var pendingTask = PendingAgentQuestion;
        if (pendingTask is null)
            return;

        // The question is closed before the task is resumed, so a second click cannot find it
        // still pending. The option's title is sent as the answer.
        FinishPendingQuestion(skipped: false, userResponse: option.Title);
        await ResumeAfterAnswerAsync(pendingTask, option.Title);
    }

    [RelayCommand]
    private async Task SubmitQuestionTextAsync(ChatMessage message)
    {
        var pendingTask = PendingAgentQuestion;
        if (pendingTask is null)
            return;

        // A null or blank answer is ignored, and the question stays open.
        var answer = message.QuestionAnswerText?.Trim() ?? "";
        if (answer.Length is 0)
            return;

        // The message's answer box is cleared before the question is closed and the task resumed.
        message.QuestionAnswerText = "";
        FinishPendingQuestion(skipped: false, userResponse: answer);
        await ResumeAfterAnswerAsync(pendingTask, answer);
    }

    [RelayCommand]
    private void SkipQuestion(ChatMessage message)
    {
        var pendingTask = PendingAgentQuestion;
        if (pendingTask is null)
            return;

        FinishPendingQuestion(skipped: true, userResponse: null);
        // The resume is started but not awaited, with a null answer standing for a skip.
        // Exceptions from it are not observed here.
        _ = ResumeAfterAnswerAsync(pendingTask, null);
    }

    [RelayCommand]
    public async Task ApplyDiffChunkAsync(UnifiedDiffChunk chunk)
    {
        // Applying needs a workspace root, because the chunk's target path is resolved against it.
        if (Workspace is null)
            return;

        // The chunk is written to its own file. When it does not match the file, the text stays
        // unchanged, no undo entry is recorded and the panel simply closes.
        var undoEntry = await ApplyFileEditAsync($"Accept diff in {chunk.TargetFilePath}", [chunk.TargetFilePath],
            () => _diffApplier.ApplyDiffChunkAsync(Workspace.RootPath, chunk));
        if (undoEntry is not null)
            UndoEntries.Insert(0, undoEntry);

        IsDiffPanelVisible = false;
    }

    [RelayCommand]
    public async Task RejectDiffChunkAsync(UnifiedDiffChunk chunk)
    {
        // Rejecting a chunk takes it back out of its file when it was applied, and marks it
        // rejected either way.
        var undoEntry = await ApplyFileEditAsync($"Reject diff in {chunk.TargetFilePath}", [chunk.TargetFilePath],
            () => _diffApplier.RejectDiffChunkAsync(chunk));
        if (undoEntry is not null)
            UndoEntries.Insert(0, undoEntry);

        // The diff panel closes after either outcome, whether an undo entry was returned or not.
        IsDiffPanelVisible = false;
    }

    [RelayCommand]
    private async Task OptimizePromptAsync()
    {
        if (string.IsNullOrWhiteSpace(InputPrompt))
            return;

        // The previous suggestion is dropped first, so a failed request leaves no suggestion on
        // screen.
        PromptOptimizerDiff = null;
        try
        {
            // The current input is sent as it stands, without trimming.
            var result = await _promptOptimizer.OptimizePromptAsync(InputPrompt);
            PromptOptimizerDiff = result;
        }
        catch (Exception exception)
        {
            TerminalOutput += $"Optimizer failed: {exception.Message}\n";
        }
    }

    [RelayCommand]
    private void AcceptPromptOptimization()
    {
        if (PromptOptimizerDiff is null)
            return;

        // The rewrite is the diff's new side: its added and unchanged lines.
        InputPrompt = string.Join("\n", PromptOptimizerDiff.Lines.Where(line => line.Type != DiffLineType.Deletion).Select(line => line.Content));
        PromptOptimizerDiff = null;
    }

    [RelayCommand]
    private void RejectPromptOptimization()
    {
        PromptOptimizerDiff = null;
    }

    [RelayCommand]
    public async Task UndoAgentRunAsync()
    {
        // A run is undone by restoring the git checkpoint the prompt pipeline took before it.
        if (Workspace is null || string.IsNullOrEmpty(ActiveCheckpointStashId))
            return;

        try
        {
            // A false result is turned into an exception, so a refused rollback and a thrown error
            // are reported the same way.
            if (await _gitService.RollbackToCheckpointAsync(Workspace.RootPath, ActiveCheckpointStashId) is false)
                throw new InvalidOperationException("the checkpoint could not be restored");
            // The terminal text is appended to, not replaced. The checkpoint id is left as it is
            // after the rollback.
            TerminalOutput = $"{TerminalOutput}Reverted last agent batch.\n";
        }
        catch (Exception exception)
        {
            TerminalOutput = $"{TerminalOutput}Undo failed: {exception.Message}\n";
        }
    }

    [RelayCommand]
    private void OpenFile(string? filePath)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            return;

        // The tab OpenTab returns is discarded, since nothing else is done with it here.
        _ = OpenTab(filePath!);
    }

    [RelayCommand]
    private void CloseTab(EditorTab? tab)
    {
        // A tab that is null or not open is ignored, so closing the same tab twice is harmless.
        if (tab is null || OpenTabs.Contains(tab) is false)
            return;

        // Unsaved edits are written to the file, and the open tabs are saved with the workspace
        // once the tab is gone.
        if (tab.IsDirty)
            _ = SaveTabAsync(tab);
        OpenTabs.Remove(tab);
        // The selection moves to the first remaining tab, or to null when none remain, rather than
        // to a neighbour.
        SelectedTab = OpenTabs.FirstOrDefault();
        _ = SaveOpenTabsAsync();
    }

    [RelayCommand]
    private async Task SendTerminalInputAsync()
    {
        if (IsTerminalInputPending is false)
            return;

        // A null input is sent as an empty string, and the box is cleared before sending.
        var response = TerminalInput ?? "";
        TerminalInput = null;
        // The pending flag is false while the send is awaited, so the guard above rejects a second
        // send during that time. It is set back only after the send completes.
        IsTerminalInputPending = false;
        await _terminalBridge.SendAsync(response);
        IsTerminalInputPending = true;
    }

    [RelayCommand]
    private void SwitchTheme(string? theme)
    {
        // A name not in the theme list is ignored, and so is null. The comparison ignores case.
        if (Themes.ThemeManager.AvailableThemes.Contains(theme, StringComparer.OrdinalIgnoreCase) is false)
            return;

        // The stored name is taken from the list's own spelling. For example, "dark" becomes
        // whatever casing the list has.
        CurrentThemeName = Themes.ThemeManager.AvailableThemes.First(name => string.Equals(name, theme, StringComparison.OrdinalIgnoreCase));
        // The theme is applied to the running app and saved with the appearance for the next start.
        Themes.ThemeManager.ApplyTheme(CurrentThemeName);
        PersistAppearance();
    }

    [RelayCommand]
    private void CloseAllTabs()
    {
        if (OpenTabs.Count is 0)
            return;

        // Unlike CloseTab, this does not start saving dirty tabs or persist the tab list.
        OpenTabs.Clear();
        SelectedTab = null;
    }

    [RelayCommand]
    private void ClearChatHistory()
    {
        ChatMessages.Clear();
    }

    [RelayCommand]
    private void OpenCommandPalette()
    {
        CommandPaletteQuery = "";
        // The first item is preselected. With no items the palette does not open at all.
        SelectedCommandPaletteItem = PaletteItems.Count > 0 ? PaletteItems[0] : null;
        IsCommandPaletteOpen = PaletteItems.Count > 0;
    }

    [RelayCommand]
    private void CloseCommandPalette()
    {
        IsCommandPaletteOpen = false;
    }

    [RelayCommand]
    public void ToggleCommandPalette()
    {
        // Both branches go through the generated commands, so toggling behaves exactly like
        // opening or closing directly.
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
        // The selection is read before the query is cleared, since clearing it may change the item
        // list.
        var selected = SelectedCommandPaletteItem;
        CommandPaletteQuery = null;
        // The palette closes before the item runs, so the action runs with the palette closed.
        IsCommandPaletteOpen = false;

        // Every palette row is a command that runs its own action.
        if (selected is not null)
            await selected.ExecuteAsync();
    }

    [RelayCommand]
    private void SelectNextPaletteItem()
    {
        if (PaletteItems.Count is 0)
            return;

        // No selection gives index -1, so the next item is the first. With 3 items, index 2 wraps
        // to 0.
        var currentIndex = SelectedCommandPaletteItem is null ? -1 : PaletteItems.IndexOf(SelectedCommandPaletteItem);
        SelectedCommandPaletteItem = PaletteItems[(currentIndex + 1 + PaletteItems.Count) % PaletteItems.Count];
    }

    [RelayCommand]
    private void SelectPreviousPaletteItem()
    {
        if (PaletteItems.Count is 0)
            return;

        var currentIndex = SelectedCommandPaletteItem is null ? -1 : PaletteItems.IndexOf(SelectedCommandPaletteItem);
        // No selection starts from the last item. With 3 items, index 0 gives -1, and (-1 + 3) % 3
        // = 2, the last.
        var normalizedIndex = currentIndex < 0 ? PaletteItems.Count - 1 : currentIndex - 1;
        SelectedCommandPaletteItem = PaletteItems[(normalizedIndex + PaletteItems.Count) % PaletteItems.Count];
    }

    [RelayCommand]
    private void CyclePipelineMode()
    {
        // This cycles forward through the enum. From Debugger or Custom it restarts at
        // FullAutonomous, which relies on the declared order of the enum members. Any other value
        // advances by one.
        SelectedPipelineMode = SelectedPipelineMode is DagPipelineMode.Debugger or DagPipelineMode.Custom
            ? DagPipelineMode.FullAutonomous
            : SelectedPipelineMode + 1;
    }

    [RelayCommand]
    private void SetPipelineMode(DagPipelineMode mode)
    {
        SelectedPipelineMode = mode;
    }

    [RelayCommand]
    private async Task DetectToolchainsAsync()
    {
        // The repair panel opens and the busy flag is set before probing, so progress shows at
        // once. The finally block clears the flag on every path.
        IsRepairPanelOpen = true;
        IsDetectingToolchains = true;
        PathRepairStatus = null;
        try
        {
            // The toolchain list is replaced only after probing succeeds, so a failure keeps the
            // previous entries.
            var snapshots = await ProbeToolchainsAsync();
            Toolchains.Clear();
            foreach (var snapshot in snapshots)
                Toolchains.Add(snapshot);
            // The status reports the count of the new list, or a fixed text when it is empty.
            PathRepairStatus = Toolchains.Count is 0 ? "No toolchains detected." : $"{Toolchains.Count} toolchains detected.";
        }
        catch (Exception exception)
        {
            PathRepairStatus = $"Detection failed: {exception.Message}";
        }
        finally
        {
            IsDetectingToolchains = false;
        }
    }

    [RelayCommand]
    private async Task RepairPathAsync()
    {
        // Repair works on the last chat message. With no messages it does nothing, and neither
        // busy flag is set.
        var lastMessage = ChatMessages.LastOrDefault();
        if (lastMessage is null)
            return;

        // Both the message's own flag and the view model's flag are set, and the finally block
        // clears both on every path.
        lastMessage.IsRepairInFlight = true;
        IsRepairInFlight = true;
        try
        {
            // The last message's content and the selected tab go to the repair service with active
            // set to false.
            var execution = await RepairOrchestratorService.RepairAsync(lastMessage.Content, SelectedTab, active: false);
            var strategyName = RepairStrategyFactory.GetStrategy(execution).Name;
            // A blocked file rewrite takes precedence over the strategy. Otherwise the strategy's
            // name picks the summary, and unknown names use the last arm.
            var summary = execution.BlockedFileRewrite
                ? "Blocked raw file rewrite. Returning a safe repair plan."
                : strategyName switch
                {
                    "Toolchain" => "Selecting repair path using probed toolchains.",
                    "Fault" => "Auto-repairing detected code-fault signature.",
                    "Terminal" => "Auto-repairing terminal command failure.",
                    _ => "Auto-repairing with least-privilege path."
                };

            PathRepairStatus = execution.Details is null
                ? summary
                : $"{summary}\n\n{execution.Details}";
            // The nonce changes even when the repair returns no details, so the file viewer is
            // asked to refresh after every completed repair.
            FileViewerRefreshNonce++;
        }
        catch (Exception exception)
        {
            PathRepairStatus = $"Failed to auto-repair: {exception.Message}";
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
        // The navigation strip toggles only in mobile portrait layout. Elsewhere the command does
        // nothing.
        if (IsMobilePortrait is false)
        {
            return;
        }

        IsNavStripVisible = !IsNavStripVisible;
    }

}
