using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Applies LSP edit lists to plain text.
/// </summary>
public interface ITextEditApplier
{
    /// <summary>
    /// Applies non-overlapping LSP text edits (1-based lines and columns) to a document, returning the new text.
    /// Edits are applied as a batch (processed end-to-start, which is what LSP expects so
    /// earlier offsets aren't invalidated by later insertions/deletions).
    /// </summary>
    string Apply(string originalText, IReadOnlyList<LspTextEdit> edits);

    /// <summary>Maps a zero-based (line, column) position to a flat character offset in <paramref name="text"/>.</summary>
    int ToOffset(string text, int line, int column);
}
