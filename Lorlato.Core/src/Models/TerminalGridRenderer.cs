namespace Lorlato.Core.Models;

/// <summary>
/// Renders a terminal design to a plain character grid — a text wireframe of the design's
/// cell math. Leaf widgets become text lines, padded or truncated to their cell width;
/// containers become boxes drawn in box-drawing characters around their stacked children. Pure.
/// </summary>
public static class TerminalGridRenderer
{
    public const char TopLeft = '┌', TopRight = '┐', BottomLeft = '└', BottomRight = '┘';
    public const char Horizontal = '─', Vertical = '│';

    /// <summary>
    /// The design as newline-joined grid rows, top to bottom, at most <paramref name="width"/>
    /// columns and <paramref name="height"/> rows — children that exceed the height budget
    /// are clipped, not scaled down.
    /// </summary>
    public static string Render(Models.DesignDocument? document, int width = 80, int height = 24)
    {
        // Both sizes are clamped to at least 1, so a zero or negative size still renders one
        // column and one row.
        width = Math.Max(1, width);
        height = Math.Max(1, height);
        if (document?.Root is null) return "(no design open)";

        var lines = new List<string>();
        if (document.Root.Children.Count == 0) return "(empty design — drag a widget from the palette)";

        foreach (var child in document.Root.Children)
        {
            AppendNode(lines, child, indent: 0, width: width);
            // One top-level child can add many rows, so the loop may overshoot the height and the
            // trim below is still needed.
            if (lines.Count >= height) break;
        }
        // Fixed-cell stacking clips rather than distorting cell sizes to fit.
        if (lines.Count > height) lines = lines.Take(height).ToList();
        return string.Join("\n", lines);
    }

    /// <summary>
    /// Whether the stacked children need more rows than <paramref name="height"/>.
    /// </summary>
    public static bool OverflowsHeight(Models.DesignDocument? document, int height)
    {
        if (document?.Root is null) return false;
        // Uses the same measurement as rendering but not the width, so a design can overflow here
        // and still be clipped at a different width.
        var total = document.Root.Children.Sum(MeasureHeight);
        return total > Math.Max(1, height);
    }

    /// <summary>Rows a node occupies — at least its declared height, and a container at least
    /// fits its children plus its top and bottom border.</summary>
    public static int MeasureHeight(Models.DesignNode? node)
    {
        if (node is null) return 0;
        var declared = Math.Max(1, TerminalCellMetrics.Cell(node.GetProperty("Height", ""),
                           TerminalCellMetrics.DefaultHeight(node.Type)));
        if (!TerminalCellMetrics.IsContainer(node.Type) || node.Children.Count == 0) return declared;
        // Two rows are for the top and bottom border; a window of declared height 12 holding 15
        // rows of children measures 17.
        var children = 2 + node.Children.Sum(MeasureHeight);
        return Math.Max(declared, children);
    }

    static void AppendNode(List<string> lines, Models.DesignNode node, int indent, int width)
    {
        if (TerminalCellMetrics.IsContainer(node.Type))
        {
            AppendContainer(lines, node, indent, width);
            return;
        }

        var cellWidth = Math.Max(1, TerminalCellMetrics.Cell(node.GetProperty("Width", ""), TerminalCellMetrics.DefaultWidth(node.Type)));
        var cellHeight = Math.Max(1, TerminalCellMetrics.Cell(node.GetProperty("Height", ""), TerminalCellMetrics.DefaultHeight(node.Type)));
        var caption = CaptionOf(node);
        // An empty row still claims its full declared span, so every emitted line is
        // exactly as wide as the fitted width.
        for (int row = 0; row < cellHeight; row++)
        {
            var text = row == 0 ? caption : string.Empty;
            // The width is clamped to the space left after the indent, so at width 80 and indent
            // 78 a 20-cell label is cut to 2 columns.
            lines.Add(Spaces(indent) + Fit(text, Math.Min(cellWidth, Math.Max(0, width - indent))));
        }
    }

    static void AppendContainer(List<string> lines, Models.DesignNode node, int indent, int width)
    {
        // A box is at least 3 wide so both corners and one inner cell fit, even when the width
        // left is smaller.
        var boxWidth = Math.Max(3, Math.Min(Math.Max(3, TerminalCellMetrics.Cell(node.GetProperty("Width", ""), TerminalCellMetrics.DefaultWidth(node.Type))), Math.Max(3, width - indent)));
        var innerWidth = Math.Max(1, boxWidth - 2);

        var childLines = new List<string>();
        foreach (var child in node.Children)
            AppendNode(childLines, child, indent: 0, width: innerWidth);

        var title = CaptionOf(node);
        // The title is padded with horizontal line characters so that it merges into the top
        // border.
        var titleText = title.Length == 0 ? new string(Horizontal, innerWidth) : Fit(" " + title + " ", innerWidth, Horizontal);
        lines.Add(Spaces(indent) + TopLeft + titleText + TopRight);
        var cellHeight = Math.Max(1, TerminalCellMetrics.Cell(node.GetProperty("Height", ""), TerminalCellMetrics.DefaultHeight(node.Type)));
        // Children are never clipped inside the box; declared height only adds blank rows, and
        // height minus 2 accounts for the borders.
        var rows = Math.Max(childLines.Count, cellHeight - 2);
        for (int i = 0; i < rows; i++)
        {
            var content = i < childLines.Count ? childLines[i] : string.Empty;
            lines.Add(Spaces(indent) + Vertical + Fit(content, innerWidth) + Vertical);
        }
        lines.Add(Spaces(indent) + BottomLeft + new string(Horizontal, innerWidth) + BottomRight);
    }

    static string CaptionOf(Models.DesignNode node)
    {
        var primary = TerminalCellMetrics.TextProperty(node.Type);
        var text = node.GetProperty(primary, "");
        if (string.IsNullOrWhiteSpace(text)) text = node.GetProperty("Text", "");
        // Falling back to the widget type means a node always shows some caption.
        if (string.IsNullOrWhiteSpace(text)) text = node.Type;
        return text;
    }

    /// <summary>Fits text to exactly <paramref name="cells"/> columns — padded or truncated.</summary>
    static string Fit(string text, int cells, char fill = ' ')
    {
        if (cells <= 0) return string.Empty;
        if (text.Length == cells) return text;
        return text.Length > cells ? text[..cells] : text.PadRight(cells, fill);
    }

    static string Spaces(int count) => count > 0 ? new string(' ', count) : string.Empty;
}
