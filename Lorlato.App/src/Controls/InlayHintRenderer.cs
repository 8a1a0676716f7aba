/*
 * Holds inlay hints grouped by line and sorted by column, and shows them in two ways. ColorizeLine
 * styles the point at each hint's column. The nested SuffixGenerator adds each line's hints after
 * the line end, joined into one string by BuildHintSuffix, in the hint colour and typeface.
 * SetHints replaces all hints at once. Both paths read the same lookup, so they show whatever
 * SetHints stored last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using Lorlato.Core.Models;

namespace Lorlato.App.Controls;

/// <summary>
/// Renders LSP textDocument/inlayHint entries inline alongside the code.
/// </summary>
public class InlayHintRenderer : DocumentColorizingTransformer
{
    private static readonly IBrush HintBrush =
        new SolidColorBrush(Color.Parse("#6E7073"), 1.0);

    private static readonly Typeface HintTypeface =
        new(FontFamily.Default, FontStyle.Italic, FontWeight.Normal, FontStretch.Normal);

    private IReadOnlyDictionary<int, List<LspInlayHint>> _byLine
        = new Dictionary<int, List<LspInlayHint>>();

    public void SetHints(IEnumerable<LspInlayHint> hints)
    {
        // Built in a local and assigned at the end, so the earlier hints are replaced as a whole,
        // not merged.
        var byLine = new Dictionary<int, List<LspInlayHint>>();
        foreach (var h in hints)
        {
            if (!byLine.TryGetValue(h.Line, out var list))
            {
                list = [];
                byLine[h.Line] = list;
            }
            list.Add(h);
        }

        foreach (var list in byLine.Values)
        {
            // Sorting by column makes BuildHintSuffix join labels in column order. List.Sort is
            // not stable, so hints sharing a column may come out in either order.
            list.Sort((a, b) => a.Column.CompareTo(b.Column));
        }

        _byLine = byLine;
    }

    public bool HasHints => _byLine.Count > 0;
    public int HintCount => _byLine.Values.Sum(list => list.Count);

    protected override void ColorizeLine(DocumentLine line)
    {
        if (_byLine.Count == 0)
            return;

        if (!_byLine.TryGetValue(line.LineNumber, out var hints))
            return;

        foreach (var h in hints)
        {
            // Turns the hint's 1-based column into an offset clamped to the line. Column 1 gives
            // the line start, column 50 on a 10-character line gives the line end, and column 0 or
            // below gives the line start.
            var offset = line.Offset + Math.Max(0, Math.Min(h.Column - 1, line.Length));

            ChangeLinePart(offset, offset, element =>
            {
                element.TextRunProperties.SetForegroundBrush(HintBrush);
                element.TextRunProperties.SetTypeface(HintTypeface);
            });
        }
    }

    public string BuildHintSuffix(int lineNumber)
    {
        if (!_byLine.TryGetValue(lineNumber, out var hints))
            return string.Empty;

        var parts = new List<string>();
        foreach (var h in hints)
        {
            var label = h.Label;
            // Padding adds a single space on the flagged side. For example, the label ": int" with
            // PaddingLeft becomes " : int".
            if (h.PaddingLeft) label = " " + label;
            if (h.PaddingRight) label = label + " ";

            parts.Add(label);
        }
        return string.Concat(parts);
    }

    /// <summary>
    /// Puts each line's hint suffix after its last character, in the hint colour and typeface; the
    /// suffix covers no document text, so the caret and edits pass it by.
    /// </summary>
    public sealed class SuffixGenerator(InlayHintRenderer hints) : VisualLineElementGenerator
    {
        public override int GetFirstInterestedOffset(int startOffset)
        {
            var line = CurrentContext.VisualLine.LastDocumentLine;
            // Returns the line's end offset only when this line has a non-empty suffix and the
            // scan has not passed the end. Otherwise it returns -1, so no element is made for this
            // line.
            return startOffset <= line.EndOffset && hints.BuildHintSuffix(line.LineNumber).Length > 0 ? line.EndOffset : -1;
        }

        public override VisualLineElement ConstructElement(int offset)
        {
            // Starts from the editor's global run properties so the suffix keeps the editor's font
            // size, then changes only the colour and typeface.
            var properties = new VisualLineElementTextRunProperties(CurrentContext.GlobalTextRunProperties);
            properties.SetForegroundBrush(HintBrush);
            properties.SetTypeface(HintTypeface);
            // Two spaces set the suffix apart from the code. Hints come from the visual line's
            // last document line, which is the line whose end offset GetFirstInterestedOffset
            // reported.
            var suffix = "  " + hints.BuildHintSuffix(CurrentContext.VisualLine.LastDocumentLine.LineNumber);
            return new FormattedTextElement(FormattedTextElement.PrepareText(TextFormatter.Current, suffix, properties), 0);
        }
    }
}
