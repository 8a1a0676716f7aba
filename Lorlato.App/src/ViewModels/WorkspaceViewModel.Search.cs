using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The Search view: the open workspace indexed through ISemanticSearchService, the query's best
/// matches as cards, and a match opened in the editor at its line.
/// </summary>
public partial class WorkspaceViewModel
{
    /// <summary>The folder the search service's index was built from.</summary>
    private string? _searchIndexRoot;

    /// <summary>Indexes the open workspace anew, showing the file it has reached.</summary>
    [RelayCommand]
    private async Task IndexWorkspaceAsync()
    {
        if (Workspace is null || IsIndexingWorkspace) return;
        IsIndexingWorkspace = true;
        try
        {
            // Reports arrive posted; one landing after the run ends leaves the total in place.
            var progress = new Progress<IndexingProgressReport>(r =>
            {
                if (IsIndexingWorkspace) IndexingProgressText = $"Indexing {r.CurrentFile}/{r.TotalFiles} {r.CurrentFileName}";
            });
            var chunks = await _semanticSearchService.IndexWorkspaceAsync(Workspace.RootPath, progress);
            _searchIndexRoot = Workspace.RootPath;
            IndexingProgressText = $"{chunks} symbols of {_semanticSearchService.TotalIndexedFiles} files indexed";
            SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [SEARCH] {IndexingProgressText} in {Workspace.RootPath}.\n";
        }
        finally
        {
            IsIndexingWorkspace = false;
        }
    }

    /// <summary>Lists the query's best matches, indexing the workspace first where it is not indexed yet.</summary>
    [RelayCommand]
    private async Task SearchWorkspaceAsync()
    {
        if (string.IsNullOrWhiteSpace(SearchQuery) || Workspace is null) return;
        if (_searchIndexRoot != Workspace.RootPath) await IndexWorkspaceAsync();
        IsSearching = true;
        try
        {
            SearchResults = new ObservableCollection<CodeChunkMatch>(await _semanticSearchService.SearchAsync(SearchQuery, TopKMatches, SearchMinScore));
            SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [SEARCH] \"{SearchQuery}\": {SearchResults.Count} matches.\n";
        }
        finally
        {
            IsSearching = false;
        }
    }

    /// <summary>Opens the match's file in the editor with the caret on the line its symbol starts.</summary>
    [RelayCommand]
    private void OpenSearchMatch(CodeChunkMatch? match)
    {
        if (match is null || !File.Exists(match.FilePath)) return;
        // The editor shows first, so the caret's jump can scroll it into view. The editor jumps
        // when the line changes and then restores a stored top line, so both are reset first.
        ActiveMainView = MainViewMode.EditorAndChat;
        var tab = OpenTab(match.FilePath);
        tab.FirstVisibleLine = tab.CaretLine = 0;
        (tab.CaretLine, tab.CaretColumn) = (match.StartLine, 1);
        SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [SEARCH] Opened {Path.GetFileName(match.FilePath)}:{match.StartLine} ({match.DisplaySymbol}).\n";
    }
}
