using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using Lorlato.Core.Models;

namespace Lorlato.App.Controls;

/// <summary>
/// Colours semantic tokens supplied by a language server.  <see cref="SetTokens"/>
/// groups the tokens per line; <see cref="ColorizeLine"/> then layers the semantic
/// foreground colours over the existing syntax colours.  While the token set is empty
/// the renderer does nothing.
/// </summary>
public class SemanticTokenRenderer : DocumentColorizingTransformer
{
    // Accent palette: teal for types, soft yellow for methods/functions, light blue for
    // parameters, properties and variables, violet for keywords, orange for strings,
    // pale green for numbers, green for comments and light grey for operators.
    // Enum members share the property hue.
    private static readonly IBrush TypeBrush = new SolidColorBrush(Color.Parse("#4EC9B0"));
    private static readonly IBrush FunctionBrush = new SolidColorBrush(Color.Parse("#DCDCAA"));
    private static readonly IBrush ParameterBrush = new SolidColorBrush(Color.Parse("#9CDCFE"));
    private static readonly IBrush PropertyBrush = new SolidColorBrush(Color.Parse("#9CDCFE"));
    private static readonly IBrush KeywordBrush = new SolidColorBrush(Color.Parse("#C586C0"));
    private static readonly IBrush StringBrush = new SolidColorBrush(Color.Parse("#CE9178"));
    private static readonly IBrush NumberBrush = new SolidColorBrush(Color.Parse("#B5CEA8"));
    private static readonly IBrush CommentBrush = new SolidColorBrush(Color.Parse("#6A9955"));
    private static readonly IBrush OperatorBrush = new SolidColorBrush(Color.Parse("#D4D4D4"));
    private static readonly IBrush VariableBrush = new SolidColorBrush(Color.Parse("#9CDCFE"));

    /// <summary>
    /// Keyed by the token's line number, matched against DocumentLine.LineNumber (1-based); each
    /// list is sorted by column.
    /// </summary>
    private IReadOnlyDictionary<int, List<LspSemanticToken>> _byLine = new Dictionary<int, List<LspSemanticToken>>();

    /// <summary>
    /// Installs the token set, grouped per line and sorted by column.
    /// </summary>
    public void SetTokens(IEnumerable<LspSemanticToken> tokens)
    {
        // Built in a local and swapped in at the end, so a render never sees a half-grouped set.
        var byLine = new Dictionary<int, List<LspSemanticToken>>();
        foreach (var tok in tokens)
        {
            if (!byLine.TryGetValue(tok.Line, out var list))
            {
                list = new List<LspSemanticToken>();
                byLine[tok.Line] = list;
            }

            list.Add(tok);
        }

        foreach (var list in byLine.Values)
        {
            // Column order makes later overlapping tokens paint over earlier ones on the same
            // span.
            list.Sort((a, b) => a.Column.CompareTo(b.Column));
        }

        _byLine = byLine;
    }

    /// <summary>True when any tokens are installed.</summary>
    public bool HasTokens => _byLine.Count > 0;

    /// <summary>Total tokens across all lines.</summary>
    public int TokenCount => _byLine.Values.Sum(list => list.Count);

    protected override void ColorizeLine(DocumentLine line)
    {
        // Fast path for the empty set, the common case before the server answers.
        if (_byLine.Count == 0)
        {
            return;
        }

        if (!_byLine.TryGetValue(line.LineNumber, out var tokens))
        {
            return;
        }

        foreach (var tok in tokens)
        {
            // Columns are 1-based and clamped to the line, so a token past the end shrinks to the
            // line length; for a 10-character line, columns 3 to 7 give offsets +2 to +6.
            int start = line.Offset + Math.Max(0, Math.Min(tok.Column - 1, line.Length));
            int end = line.Offset + Math.Max(0, Math.Min(tok.EndColumn - 1, line.Length));
            // Empty or reversed spans (stale tokens after an edit, or EndColumn not past Column)
            // are skipped.
            if (end <= start)
            {
                continue;
            }

            var brush = BrushFor(tok.TokenType);
            // Only the foreground is changed, so grammar-based styling such as weight stays in
            // place.
            ChangeLinePart(start, end, element =>
            {
                element.TextRunProperties.SetForegroundBrush(brush);
            });
        }
    }

    /// <summary>
    /// Unknown token types fall back to the variable colour rather than being left uncoloured.
    /// </summary>
    internal static IBrush BrushFor(string tokenType) => tokenType switch
    {
        "type" or "enum" or "class" or "struct" or "interface" or "namespace" => TypeBrush,
        "macro" or "method" or "decorator" or "function" => FunctionBrush,
        "parameter" => ParameterBrush,
        "field" or "property" or "enumMember" => PropertyBrush,
        "modifier" or "keyword" => KeywordBrush,
        "string" or "regexp" => StringBrush,
        "number" => NumberBrush,
        "comment" or "documentation" => CommentBrush,
        "operator" => OperatorBrush,
        _ => VariableBrush
    };
}
