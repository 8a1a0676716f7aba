using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Converts LSP diagnostics into editor positions, grouping and hit-testing them for gutter and
/// hover display.
/// </summary>
public interface IDiagnosticMapper
{
    /// <summary>
    /// Clamps an LSP diagnostic's zero-based line/character range into valid bounds
    /// for a document with <paramref name="lineCount"/> lines.
    /// </summary>
    DiagnosticRange MapToRange(LspDiagnostic diagnostic, int lineCount, int lineLength);

    /// <summary>
    /// Groups diagnostics by zero-based line number, ordered most-severe first within each line.
    /// </summary>
    IReadOnlyDictionary<int, List<LspDiagnostic>> GroupByLine(IEnumerable<LspDiagnostic> diagnostics);

    /// <summary>
    /// Finds the diagnostic whose range covers the given zero-based line and column, or null.
    /// </summary>
    LspDiagnostic? FindAt(IEnumerable<LspDiagnostic> diagnostics, int line, int column);
}
