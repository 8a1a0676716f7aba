using System.Text;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Lsp;

/// <summary>
/// Applies LSP text edits to plain text, last edit first so the positions of the earlier ones
/// still point where the server computed them.
/// </summary>
public class TextEditApplier : ITextEditApplier
{
    public string Apply(string originalText, IReadOnlyList<LspTextEdit> edits)
    {
        // Edits at the same start go in reverse list order, so inserts at one position end up in
        // the order the server listed them.
        var ordered = edits
            .Select((edit, index) => (edit, index,
                start: ToOffset(originalText, edit.StartLine - 1, edit.StartColumn - 1),
                end: ToOffset(originalText, edit.EndLine - 1, edit.EndColumn - 1)))
            .OrderByDescending(e => e.start)
            .ThenByDescending(e => e.index);

        var text = new StringBuilder(originalText);
        foreach (var (edit, _, start, end) in ordered)
        {
            text.Remove(start, Math.Max(0, end - start));
            text.Insert(start, edit.NewText);
        }

        return text.ToString();
    }

    public int ToOffset(string text, int line, int column)
    {
        var offset = 0;
        for (var current = 0; current < line; current++)
        {
            var lineBreak = text.IndexOf('\n', offset);
            // A line past the end of the text lands at its end.
            if (lineBreak < 0)
                return text.Length;
            offset = lineBreak + 1;
        }

        // The column is clamped to the line, not counting its line break.
        var lineEnd = text.IndexOf('\n', offset);
        if (lineEnd < 0)
            lineEnd = text.Length;
        if (lineEnd > offset && text[lineEnd - 1] == '\r')
            lineEnd--;
        return offset + Math.Clamp(column, 0, lineEnd - offset);
    }
}
