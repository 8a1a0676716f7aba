using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The editor's language features: each asks the language server of the selected tab's file
/// (through LspManager) at the tab's caret, after sending it the tab's current text.
/// </summary>
public partial class WorkspaceViewModel
{
    /// <summary>Symbols of the selected tab's file, outermost first.</summary>
    [ObservableProperty] public partial ObservableCollection<LspDocumentSymbol> DocumentSymbols { get; set; } = [];

    /// <summary>Symbols matching WorkspaceSymbolQuery across the workspace.</summary>
    [ObservableProperty] public partial ObservableCollection<LspWorkspaceSymbol> WorkspaceSymbols { get; set; } = [];

    /// <summary>Foldable regions of the selected tab's file.</summary>
    [ObservableProperty] public partial ObservableCollection<LspFoldingRange> FoldingRanges { get; set; } = [];

    /// <summary>The incoming and outgoing calls of CallHierarchyRoot.</summary>
    [ObservableProperty] public partial ObservableCollection<LspCallHierarchyEntry> CallHierarchyEntries { get; set; } = [];

    /// <summary>The selection-ladder step the editor shows; null when no ladder is being walked.</summary>
    [ObservableProperty] public partial LspSelectionRange? CurrentSelectionRange { get; set; }

    /// <summary>The enclosing ranges at the caret, innermost first, as the server gave them.</summary>
    private List<LspSelectionRange> _selectionLadder = [];

    /// <summary>
    /// The running server for the selected tab's file with the tab's text sent to it; null when
    /// no tab is open or no installed server handles the file. The problems become the ones the
    /// server last published for the file.
    /// </summary>
    private async Task<(ILspClient Client, EditorTab Tab)?> PrepareLspAsync()
    {
        if (SelectedTab is not { FilePath.Length: > 0 } tab)
        {
            return null;
        }
        var root = Workspace?.RootPath ?? Path.GetDirectoryName(tab.FilePath)!;
        var client = await _lspManager.GetClientAsync(tab.FilePath, root);
        if (client is null)
        {
            return null;
        }
        var text = tab.Content ?? (File.Exists(tab.FilePath) ? await File.ReadAllTextAsync(tab.FilePath) : string.Empty);
        if (_lspOpenedDocuments.Add(tab.FilePath))
        {
            await client.OpenDocumentAsync(tab.FilePath, text);
        }
        else
        {
            await client.ChangeDocumentAsync(tab.FilePath, text);
        }
        Problems = new ObservableCollection<LspDiagnostic>(await client.GetDiagnosticsAsync(tab.FilePath));
        return (client, tab);
    }

    private readonly HashSet<string> _lspOpenedDocuments = new(StringComparer.Ordinal);

    /// <summary>The whole identifier under the caret, or empty.</summary>
    private static string WordAtCaret(EditorTab tab)
    {
        var line = LineAt(tab.Content ?? string.Empty, tab.CaretLine);
        var end = Math.Clamp(tab.CaretColumn - 1, 0, line.Length);
        while (end < line.Length && (char.IsLetterOrDigit(line[end]) || line[end] == '_'))
        {
            end++;
        }
        var start = Math.Clamp(tab.CaretColumn - 1, 0, line.Length);
        while (start > 0 && (char.IsLetterOrDigit(line[start - 1]) || line[start - 1] == '_'))
        {
            start--;
        }
        return line[start..end];
    }

    private static string LineAt(string text, int line)
    {
        var lines = text.Split('\n');
        return line >= 1 && line <= lines.Length ? lines[line - 1].TrimEnd('\r') : string.Empty;
    }

    /// <summary>The hover text of the symbol at the caret; null when there is no server.</summary>
    public async Task<LspHover?> GetHoverAtCaretAsync()
    {
        if (await PrepareLspAsync() is not var (client, tab))
        {
            return null;
        }
        CurrentHover = await client.GetHoverAsync(tab.FilePath, tab.CaretLine - 1, tab.CaretColumn - 1);
        return CurrentHover;
    }

    /// <summary>Asks for the signature of the call being typed at the caret.</summary>
    public async Task RefreshSignatureHelpAsync()
    {
        if (await PrepareLspAsync() is not var (client, tab))
        {
            return;
        }
        var help = await client.GetSignatureHelpAsync(tab.FilePath, tab.CaretLine - 1, tab.CaretColumn - 1);
        SignatureHelp = string.IsNullOrEmpty(help.Label) ? null : help;
    }

    public void ClearSignatureHelp() => SignatureHelp = null;

    /// <summary>Opens the rename panel with the identifier under the caret as the new name to edit.</summary>
    public void OpenRenamePanel()
    {
        if (SelectedTab is not { } tab)
        {
            return;
        }
        RenameNewName = WordAtCaret(tab);
        RenamePreview = null;
        RenameStatusText = string.Empty;
        IsRenamePanelOpen = true;
    }

    [RelayCommand]
    private async Task RequestCodeActionsAsync()
    {
        if (await PrepareLspAsync() is not var (client, tab))
        {
            CodeActionsStatusText = "No language server for this file.";
            return;
        }
        CodeActions = new ObservableCollection<LspCodeAction>(
            await client.GetCodeActionsAsync(tab.FilePath, tab.CaretLine - 1, tab.CaretColumn - 1));
        CodeActionsStatusText = CodeActions.Count == 0 ? "No code actions here." : $"{CodeActions.Count} code actions";
        IsCodeActionsPanelOpen = CodeActions.Count > 0;
    }

    [RelayCommand]
    private async Task FormatDocumentAsync()
    {
        if (await PrepareLspAsync() is not var (client, tab))
        {
            FormatStatusText = "No language server for this file.";
            return;
        }
        var edits = await client.GetFormattingAsync(tab.FilePath);
        if (edits.Count > 0)
        {
            tab.Content = _textEditApplier.Apply(tab.Content ?? string.Empty, edits);
            tab.IsDirty = true;
        }
        FormatStatusText = edits.Count == 0 ? "Already formatted." : $"Formatted ({edits.Count} edits).";
    }

    [RelayCommand]
    private async Task SearchWorkspaceSymbolsAsync()
    {
        if (await PrepareLspAsync() is not var (client, _))
        {
            WorkspaceSymbolsStatusText = "No language server for this file.";
            return;
        }
        IsSearchingWorkspaceSymbols = true;
        try
        {
            WorkspaceSymbols = new ObservableCollection<LspWorkspaceSymbol>(await client.GetWorkspaceSymbolsAsync(WorkspaceSymbolQuery ?? string.Empty));
            HasWorkspaceSymbols = WorkspaceSymbols.Count > 0;
            WorkspaceSymbolsStatusText = $"{WorkspaceSymbols.Count} symbols";
        }
        finally
        {
            IsSearchingWorkspaceSymbols = false;
        }
    }

    [RelayCommand]
    private async Task ShowCallHierarchyAsync()
    {
        if (await PrepareLspAsync() is not var (client, tab))
        {
            CallHierarchyStatusText = "No language server for this file.";
            return;
        }
        var root = (await client.PrepareCallHierarchyAsync(tab.FilePath, tab.CaretLine - 1, tab.CaretColumn - 1)).FirstOrDefault();
        CallHierarchyRoot = root;
        CallHierarchyEntries.Clear();
        if (root is not null)
        {
            foreach (var entry in (await client.GetIncomingCallsAsync(root)).Concat(await client.GetOutgoingCallsAsync(root)))
            {
                CallHierarchyEntries.Add(entry);
            }
        }
        HasCallHierarchy = root is not null;
        CallHierarchyStatusText = root is null ? "No function at the caret." : $"{root.Name}: {CallHierarchyEntries.Count} calls";
    }

    /// <summary>
    /// Widens the selection one step, reusing the ladder already fetched while it has a wider
    /// step (SelectionLadder decides).
    /// </summary>
    [RelayCommand]
    private async Task ExpandSelectionAsync()
    {
        if (SelectionLadder.NextExpandAction(_selectionLadder.Count, SelectionRangeIndex) == SelectionLadder.ExpandAction.FetchLadder)
        {
            if (await PrepareLspAsync() is not var (client, tab))
            {
                return;
            }
            var innermost = (await client.GetSelectionRangesAsync(tab.FilePath, tab.CaretLine - 1, tab.CaretColumn - 1)).FirstOrDefault();
            _selectionLadder = [];
            for (var range = innermost; range is not null; range = range.Parent)
            {
                _selectionLadder.Add(range);
            }
            HasSelectionRanges = _selectionLadder.Count > 0;
            if (!HasSelectionRanges)
            {
                SelectionRangeStatusText = "No selection ranges here.";
                return;
            }
            SelectionRangeIndex = 0;
            SelectionRangeStatusText = SelectionLadder.FreshLadderStatus(_selectionLadder.Count);
        }
        else
        {
            SelectionRangeIndex++;
            SelectionRangeStatusText = SelectionLadder.StepStatus(SelectionRangeIndex, _selectionLadder.Count, _selectionLadder[SelectionRangeIndex]);
        }
        CurrentSelectionRange = _selectionLadder[SelectionRangeIndex];
    }

    [RelayCommand]
    private void ShrinkSelection()
    {
        if (!SelectionLadder.CanShrink(_selectionLadder.Count, SelectionRangeIndex))
        {
            SelectionRangeStatusText = SelectionLadder.SmallestStatus;
            return;
        }
        SelectionRangeIndex--;
        CurrentSelectionRange = _selectionLadder[SelectionRangeIndex];
        SelectionRangeStatusText = SelectionLadder.StepStatus(SelectionRangeIndex, _selectionLadder.Count, CurrentSelectionRange);
    }

    /// <summary>Reloads the outline of the selected tab's file.</summary>
    private async Task RefreshDocumentSymbolsAsync()
    {
        if (await PrepareLspAsync() is not var (client, tab))
        {
            DocumentSymbols.Clear();
            HasDocumentSymbols = false;
            return;
        }
        DocumentSymbols = new ObservableCollection<LspDocumentSymbol>(await client.GetDocumentSymbolsAsync(tab.FilePath));
        HasDocumentSymbols = DocumentSymbols.Count > 0;
        SymbolsStatusText = $"{DocumentSymbols.Count} symbols";
    }

    /// <summary>Reloads the foldable regions of the selected tab's file.</summary>
    private async Task RefreshFoldingRangesAsync()
    {
        if (await PrepareLspAsync() is not var (client, tab))
        {
            FoldingRanges.Clear();
            HasFoldingRanges = false;
            return;
        }
        FoldingRanges = new ObservableCollection<LspFoldingRange>(await client.GetFoldingRangesAsync(tab.FilePath));
        HasFoldingRanges = LspEditorHelpers.HasFoldableBlocks(FoldingRanges);
        FoldingStatusText = $"{FoldingRanges.Count} folding ranges";
    }
}
