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

    /// <summary>
    /// The running server for the selected tab's file with the tab's text sent to it; null when
    /// no tab is open or no installed server handles the file. The problems become the ones the
    /// server last published for the file (none without a server), and follow each later publish
    /// for the selected tab.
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
            Problems = [];
            return null;
        }
        if (_lspWatchedClients.Add(client))
        {
            var onUi = OnCallingThread();
            client.DiagnosticsPublished += (path, list) => onUi(() =>
            {
                if (SelectedTab is { FilePath.Length: > 0 } open && Path.GetFullPath(open.FilePath) == path)
                {
                    Problems = new ObservableCollection<LspDiagnostic>(list);
                }
            });
        }
        await SendLspDocumentAsync(client, tab);
        Problems = new ObservableCollection<LspDiagnostic>(await client.GetDiagnosticsAsync(tab.FilePath));
        return (client, tab);
    }

    /// <summary>
    /// The running server for the selected tab's file, with the text of every open tab it handles sent to it,
    /// so the edits of a rename or code action fit each tab's text.
    /// </summary>
    private async Task<ILspClient> OpenTabsLspClientAsync()
    {
        var client = await SelectedTabLspClientAsync();
        foreach (var tab in OpenTabs.Where(t => t != SelectedTab && t.FilePath.Length > 0
                     && client.Definition.Extensions.Contains(Path.GetExtension(t.FilePath), StringComparer.OrdinalIgnoreCase)).ToList())
        {
            await SendLspDocumentAsync(client, tab);
        }
        return client;
    }

    private async Task SendLspDocumentAsync(ILspClient client, EditorTab tab)
    {
        var text = tab.Content ?? (File.Exists(tab.FilePath) ? await File.ReadAllTextAsync(tab.FilePath) : string.Empty);
        // One document message at a time, so a file's didOpen is written before any change or request of a
        // second caller running beside this one (off the UI thread).
        await _lspDocumentLock.WaitAsync();
        try
        {
            if (_lspOpenedDocuments.Add(tab.FilePath))
            {
                await client.OpenDocumentAsync(tab.FilePath, text);
            }
            else
            {
                await client.ChangeDocumentAsync(tab.FilePath, text);
            }
        }
        finally
        {
            _lspDocumentLock.Release();
        }
    }

    private readonly HashSet<string> _lspOpenedDocuments = new(StringComparer.Ordinal);

    private readonly SemaphoreSlim _lspDocumentLock = new(1, 1);

    private readonly HashSet<ILspClient> _lspWatchedClients = [];

    /// <summary>
    /// Runs an action on the thread that asked for this (the UI thread), for the events a server
    /// or adapter raises on its read loop.
    /// </summary>
    private static Action<Action> OnCallingThread()
    {
        var context = SynchronizationContext.Current;
        return action =>
        {
            if (context is null) action();
            else context.Post(_ => action(), null);
        };
    }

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

    /// <summary>The hover text of the symbol at the caret, or at the given 1-based line and column; null when there is no server.</summary>
    public async Task<LspHover?> GetHoverAtCaretAsync(int? line = null, int? column = null)
    {
        if (await PrepareLspAsync() is not var (client, tab))
        {
            return null;
        }
        CurrentHover = await client.GetHoverAsync(tab.FilePath, (line ?? tab.CaretLine) - 1, (column ?? tab.CaretColumn) - 1);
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

    /// <summary>The running server for the selected tab's file, with the tab's text sent to it.</summary>
    private async Task<ILspClient> SelectedTabLspClientAsync()
        => (await PrepareLspAsync())?.Client ?? throw new InvalidOperationException("No language server for this file.");

    /// <summary>The identifier under the caret, the name a rename starts from.</summary>
    public string RenameCurrentName => SelectedTab is { } tab ? WordAtCaret(tab) : string.Empty;

    /// <summary>Where the code-action popup opens: the caret column and line when the actions arrived.</summary>
    [ObservableProperty] public partial int LspCaretX { get; set; }

    [ObservableProperty] public partial int LspCaretY { get; set; }

    /// <summary>Text that narrows the outline; cleared whenever the outline is reloaded.</summary>
    [ObservableProperty] public partial string? DocumentSymbolFilter { get; set; }

    /// <summary>The selection in the selected tab, as character offsets.</summary>
    [ObservableProperty] public partial int SelectionStart { get; set; }

    [ObservableProperty] public partial int SelectionEnd { get; set; }

    /// <summary>The selection and each range it was expanded to, innermost first, each with the one inside it.</summary>
    public List<(LspTextRange Range, string Label, LspTextRange? Next)> SelectionRangeStack { get; } = [];

    /// <summary>The inlay hints of the selected tab's file.</summary>
    public ObservableCollection<LspInlayHint> InlayHints { get; } = [];

    /// <summary>The folding ranges of the selected tab's file and which of them are collapsed.</summary>
    public FoldingProvider FoldingProvider { get; } = new();

    /// <summary>Colours the semantic tokens of the selected tab's file; the editor adds it to its line transformers.</summary>
    public Controls.SemanticTokenRenderer SemanticTokenProvider { get; } = new();

    // Each counter is bumped when the editor must redraw: folds collapsed or expanded, ranges
    // moved by an edit, new tokens, hints shown or hidden.
    [ObservableProperty] public partial int FoldingCollapsedVersion { get; set; }

    [ObservableProperty] public partial int LspFoldingRangesVersion { get; set; }

    [ObservableProperty] public partial int LspSemanticTokensVersion { get; set; }

    [ObservableProperty] public partial int LspInlayHintsVersion { get; set; }

    /// <summary>The edits applied to files, newest first, each with the text it replaced.</summary>
    public ObservableCollection<UndoEntry> UndoEntries { get; } = [];

    /// <summary>The zero-based line and column of a character offset.</summary>
    private static (int Line, int Column) PositionAt(string? text, int offset)
    {
        var before = (text ?? string.Empty)[..Math.Clamp(offset, 0, text?.Length ?? 0)];
        var line = before.Count(c => c == '\n');
        return (line, before.Length - before.LastIndexOf('\n') - 1);
    }

    /// <summary>A selection range of the server as character offsets in the selected tab's text.</summary>
    private LspTextRange ParseProtocolSelectionRange(LspSelectionRange range)
    {
        var text = SelectedTab?.Content ?? string.Empty;
        return new LspTextRange(
            _textEditApplier.ToOffset(text, range.StartLine - 1, range.StartColumn - 1),
            _textEditApplier.ToOffset(text, range.EndLine - 1, range.EndColumn - 1));
    }

    private static string CreateSelectionLabel(LspTextRange range) => $"{range.Start}–{range.End}";

    /// <summary>Puts the caret of the selected tab at the character offset; the editor follows it.</summary>
    private void GoToOffset(int offset)
    {
        if (SelectedTab is not { } tab)
        {
            return;
        }
        var (line, column) = PositionAt(tab.Content, offset);
        tab.CaretColumn = column + 1;
        tab.CaretLine = line + 1;
    }

    /// <summary>Replaces the selected tab's text, as an edit in the editor does.</summary>
    private void SetBuffer(string text)
    {
        SelectedTab!.Content = text;
        SelectedTab.IsDirty = true;
    }

    /// <summary>The TODO, FIXME, HACK and NOTE markers of the workspace's source files.</summary>
    public ObservableCollection<TodoItem> TodoItems { get; } = [];

    /// <summary>Lists the markers of every file the todo scanner reads, and sums them up.</summary>
    [RelayCommand]
    private async Task ScanTodosAsync()
    {
        if (Workspace?.RootPath is not { Length: > 0 } root || !Directory.Exists(root))
        {
            return;
        }
        IsScanningTodos = true;
        var options = new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true };
        var found = await Task.Run(() => Directory.EnumerateFiles(root, "*", options)
            .Where(WorkspaceHelpers.ShouldScanFileForTodos)
            .SelectMany(path => File.ReadLines(path).Select((text, index) => (path, index, match: WorkspaceHelpers.TodoMarkerRegex.Match(text))))
            .Where(hit => hit.match.Success)
            .Select(hit => new TodoItem
            {
                Tag = hit.match.Groups[1].Value,
                Text = WorkspaceHelpers.ShortenTodoText(hit.match.Groups[2].Value),
                FilePath = hit.path,
                Line = hit.index + 1,
            })
            .ToList());
        TodoItems.Clear();
        foreach (var item in found)
        {
            TodoItems.Add(item);
        }
        TodoSummaryText = WorkspaceHelpers.BuildTodoSummary(TodoItems);
        IsScanningTodos = false;
    }

    /// <summary>Opens the marker's file with the caret on its line.</summary>
    [RelayCommand]
    private void OpenTodoItem(TodoItem item)
    {
        var tab = OpenTab(item.FilePath);
        (tab.CaretLine, tab.CaretColumn) = (item.Line, 1);
        StatusMessage = $"Opened {item.LocationText}.";
    }

    /// <summary>
    /// Applies each change's edits to the text the server was sent, its open tab's (the saved text
    /// for a file with no open tab), and writes the result to the file and the tab; the selected
    /// tab's semantic tokens, and its inlay hints while shown, are asked for again over the new text.
    /// </summary>
    private async Task<UndoEntry?> ApplyWorkspaceEditAsync(IReadOnlyList<WorkspaceChange> changes, string label)
    {
        var entry = await ApplyFileEditAsync(label, changes.Select(change => change.FilePath).ToList(), async () =>
        {
            foreach (var change in changes)
            {
                var tab = OpenTabs.FirstOrDefault(t => string.Equals(t.FilePath, change.FilePath, StringComparison.Ordinal));
                var text = tab?.Content ?? (File.Exists(change.FilePath) ? await File.ReadAllTextAsync(change.FilePath) : string.Empty);
                var edited = _textEditApplier.Apply(text, change.Edits);
                await File.WriteAllTextAsync(change.FilePath, edited);
                if (tab is not null) tab.Content = edited;
            }
            return true;
        });
        await RefreshSemanticTokensAsync();
        if (ShowInlayHints)
        {
            await RefreshInlayHintsAsync();
        }
        return entry;
    }

    /// <summary>
    /// Runs an edit of files on disk and returns their text from before it; null when the edit
    /// failed or changed nothing. Open tabs of the files without unsaved edits take the new text.
    /// </summary>
    private async Task<UndoEntry?> ApplyFileEditAsync(string label, IReadOnlyCollection<string> paths, Func<Task<bool>> edit)
    {
        var before = new Dictionary<string, string>();
        foreach (var path in paths.Distinct())
        {
            before[path] = File.Exists(path) ? await File.ReadAllTextAsync(path) : string.Empty;
        }
        if (!await edit())
        {
            return null;
        }
        var changed = false;
        foreach (var (path, text) in before)
        {
            var after = File.Exists(path) ? await File.ReadAllTextAsync(path) : string.Empty;
            changed |= after != text;
            foreach (var tab in OpenTabs.Where(t => Path.GetFullPath(t.FilePath) == Path.GetFullPath(path) && (!t.IsDirty || t.Content == after)))
            {
                tab.Content = after;
                tab.IsDirty = false;
            }
        }
        return changed ? new UndoEntry(label, before) : null;
    }
}
