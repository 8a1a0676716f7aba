using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>The text edits a workspace edit makes in one file.</summary>
public sealed record WorkspaceChange(string FilePath, List<LspTextEdit> Edits);

/// <summary>An edit applied to files: what it was, and each file's text before it.</summary>
public sealed record UndoEntry(string Label, IReadOnlyDictionary<string, string> TextBefore);

/// <summary>A span of a document as character offsets.</summary>
public readonly record struct LspTextRange(int Start, int End);

/// <summary>The folding ranges of a document and which of them are collapsed, by start offset.</summary>
public sealed class FoldingProvider
{
    private readonly HashSet<int> _collapsed = [];

    public IReadOnlyList<LspFoldingRange> AllFoldingRanges { get; private set; } = [];

    public void SetRanges(IEnumerable<LspFoldingRange> ranges) => AllFoldingRanges = ranges.ToList();

    public void ToggleFold(int startOffset)
    {
        if (!_collapsed.Remove(startOffset))
        {
            _collapsed.Add(startOffset);
        }
    }

    public bool IsCollapsed(int startOffset) => _collapsed.Contains(startOffset);

    public void CollapseAll() => _collapsed.UnionWith(AllFoldingRanges.Where(range => range.IsFoldable).Select(range => range.StartOffset));

    public void ExpandAll() => _collapsed.Clear();
}
