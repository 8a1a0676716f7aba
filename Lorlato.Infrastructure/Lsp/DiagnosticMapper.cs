using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Lsp;

/// <summary>
/// Turns diagnostics (1-based lines and columns, as the editor counts them) into squiggle ranges,
/// per-line groups and caret hits.
/// </summary>
public class DiagnosticMapper : IDiagnosticMapper
{
    public DiagnosticRange MapToRange(LspDiagnostic diagnostic, int lineCount, int lineLength)
    {
        // A column just past the line's end is kept, so a "missing ;" at the end still shows.
        var start = Math.Clamp(diagnostic.Column, 1, Math.Max(1, lineLength + 1));
        return new DiagnosticRange
        {
            Line = Math.Clamp(diagnostic.Line, 1, Math.Max(1, lineCount)),
            StartColumn = start,
            Length = Math.Max(1, Math.Min(diagnostic.Length, lineLength + 1 - start)),
            Color = diagnostic.SeverityColor,
            Message = diagnostic.Message,
        };
    }

    public IReadOnlyDictionary<int, List<LspDiagnostic>> GroupByLine(IEnumerable<LspDiagnostic> diagnostics)
        => diagnostics
            .GroupBy(d => d.Line)
            .ToDictionary(g => g.Key, g => g.OrderBy(d => d.Severity).ToList());

    public LspDiagnostic? FindAt(IEnumerable<LspDiagnostic> diagnostics, int line, int column)
        // The caret touching either end of the range counts, so a caret just after the word hits.
        => diagnostics
            .Where(d => d.Line == line && column >= d.Column && column <= d.Column + Math.Max(1, d.Length))
            .OrderBy(d => d.Severity)
            .FirstOrDefault();
}
