using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Converts LSP diagnostics into editor positions, grouping and hit-testing them for gutter and
/// hover display.
/// </summary>
public interface IDiagnosticMapper
{
    /// <summary>
    /// Clamps a diagnostic's 1-based line/column range into valid bounds for a document with
    /// <paramref name="lineCount"/> lines, whose diagnostic line is <paramref name="lineLength"/>
    /// characters long.
    /// </summary>
    DiagnosticRange MapToRange(LspDiagnostic diagnostic, int lineCount, int lineLength);

    /// <summary>
    /// Groups diagnostics by 1-based line number, ordered most-severe first within each line.
    /// </summary>
    IReadOnlyDictionary<int, List<LspDiagnostic>> GroupByLine(IEnumerable<LspDiagnostic> diagnostics);

    /// <summary>
    /// Finds the diagnostic whose range covers the given 1-based line and column (the editor's caret), or null.
    /// </summary>
    LspDiagnostic? FindAt(IEnumerable<LspDiagnostic> diagnostics, int line, int column);
}
