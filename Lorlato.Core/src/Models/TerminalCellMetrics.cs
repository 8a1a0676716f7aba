namespace Lorlato.Core.Models;

/// <summary>
/// Column-cell proportion math for terminal designs, shared by the proportion ruler and
/// the text grid renderer. Pure — no UI dependency.
/// </summary>
public static class TerminalCellMetrics
{
    /// <summary>Fallback widget widths, in design cells.</summary>
    public static int DefaultWidth(string widgetType) => widgetType switch
    {
        "TuiWindow" or "TuiDialog" => 40,
        "TuiFrame" => 30,
        "TuiButton" or "TuiLabel" or "TuiTextField" => 20,
        "TuiListView" or "TuiTreeView" or "TuiProgressBar" => 30,
        "TuiTableView" or "TuiGraphView" or "TuiTextArea" or "TuiHexView" => 40,
        _ => 20
    };

    /// <summary>Fallback widget heights, in design cells.</summary>
    public static int DefaultHeight(string widgetType) => widgetType switch
    {
        "TuiWindow" => 12,
        "TuiDialog" or "TuiFrame" => 8,
        "TuiListView" or "TuiTreeView" or "TuiTableView" or "TuiGraphView" or "TuiHexView" => 10,
        "TuiTextArea" => 8,
        _ => 1
    };

    /// <summary>The property a node's display caption reads.</summary>
    public static string TextProperty(string widgetType)
        => widgetType is "TuiWindow" or "TuiFrame" or "TuiDialog" ? "Title" : "Text";

    public static bool IsContainer(string widgetType)
        => widgetType is "TuiWindow" or "TuiFrame" or "TuiDialog";

    /// <summary>
    /// Reads an authored design dimension as cells. Bare integers and integers followed by
    /// <c>px</c>, <c>cell</c>, <c>cells</c> or <c>ch</c> parse; whitespace around the number
    /// and the unit is tolerated, and the unit is case-insensitive. Everything else (empty,
    /// fill, percentages, decimals) yields <paramref name="fallback"/>.
    /// </summary>
    public static int Cell(string value, int fallback)
    {
        if (string.IsNullOrWhiteSpace(value)) return fallback;
        if (IsFill(value)) return fallback;
        var trimmed = value.Trim();
        var i = 0;
        // A sign is accepted so that -5 parses; a sign alone or an unsigned empty string falls
        // back.
        if (i < trimmed.Length && (trimmed[i] == '-' || trimmed[i] == '+')) i++;
        while (i < trimmed.Length && char.IsDigit(trimmed[i])) i++;
        // The number is only digits, so 1.5 leaves the unit .5 and is rejected; int.TryParse then
        // guards against overflow, so 99999999999 gives fallback.
        if (i == 0 || (trimmed[0] == '-' && i == 1)) return fallback;
        var number = trimmed[..i];
        var unit = trimmed[i..].Trim().ToLowerInvariant();
        if (unit is not ("" or "px" or "cell" or "cells" or "ch")) return fallback;
        return int.TryParse(number, out var n) ? n : fallback;
    }

    /// <summary>A fill dimension — the ruler draws a flex band, not cells.</summary>
    public static bool IsFill(string value)
        => !string.IsNullOrWhiteSpace(value)
           && (value.Contains("fill", StringComparison.OrdinalIgnoreCase) || value.Trim() == "*");
}
