/*
 * Draws an underline beneath the spans of diagnostics, using a per-line lookup built by the
 * injected mapper. SetDiagnostics replaces the whole lookup at once. ColorizeLine, which the
 * editor calls for each line it renders, reads that line's diagnostics. For each one it asks the
 * mapper for a range and colour, turns the range into document offsets, and underlines that span
 * in the range's colour.
 */
using System.Collections.Generic;
using Avalonia.Media;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.App.Controls;

public class DiagnosticSquiggleRenderer : DocumentColorizingTransformer
{
    /// <summary>
    /// Keyed by document line number as the mapper groups them. It starts empty so that
    /// ColorizeLine and HasDiagnostics work before the first SetDiagnostics call.
    /// </summary>
    private IReadOnlyDictionary<int, List<LspDiagnostic>> _byLine = new Dictionary<int, List<LspDiagnostic>>();
    private readonly IDiagnosticMapper _mapper;

    public DiagnosticSquiggleRenderer(IDiagnosticMapper mapper)
    {
        _mapper = mapper;
    }

    public void SetDiagnostics(IEnumerable<LspDiagnostic> diagnostics)
    {
        _byLine = _mapper.GroupByLine(diagnostics);
    }

    public bool HasDiagnostics => _byLine.Count > 0;

    protected override void ColorizeLine(DocumentLine line)
    {
        if (_byLine.Count == 0)
            return;

        if (!_byLine.TryGetValue(line.LineNumber, out var diags))
            return;

        var lineLength = line.Length;

        foreach (var d in diags)
        {
            // The line's length goes to the mapper and to ToOffsets so that a range can be fitted
            // to this line's text.
            var range = _mapper.MapToRange(d, line.LineNumber, lineLength);
            var (startOffset, endOffset) = range.ToOffsets(line.Offset, lineLength);

            // Skips ranges that cover no characters, so only spans with visible text get an
            // underline.
            if (endOffset <= startOffset)
                continue;

            // One brush per diagnostic, shared by every visual element in the span that
            // ChangeLinePart splits out.
            var brush = new SolidColorBrush(Color.Parse(range.Color));

            ChangeLinePart(startOffset, endOffset, element =>
            {
                var props = element.TextRunProperties;
                var decorations = new TextDecorationCollection();
                decorations.Add(new TextDecoration
                {
                    Location = TextDecorationLocation.Underline,
                    Stroke = brush,
                    StrokeThickness = 1.5,
                });
                props.SetTextDecorations(decorations);
            });
        }
    }
}
