/*
 * Holds the catalog data for one widget type and resolves an SVG path icon for any type and
 * category pair. IconData passes the entry's own Type and Category to the static WidgetIconFor.
 * That method lowercases the type and looks it up in a fixed table. When no type case matches, it
 * falls through to CategoryIconFor, which lowercases the category and returns a final default path
 * if that also misses. Because the lookup is static and pure, it can be called with bare strings
 * and needs no WidgetDefinition instance.
 */
namespace Lorlato.Core.Models;

/// <summary>
/// Catalog entry for one widget type. <see cref="Type"/> is the stable key the generators
/// switch on and what <see cref="DesignNode.Type"/> refers to; the framework-specific fields
/// are what a generator maps to markup.
/// </summary>
public class WidgetDefinition
{
    /// <summary>
    /// Matched case-insensitively by WidgetIconFor, so "Button" and "BUTTON" both resolve to the
    /// "button" entry. A type absent from the table, such as "Gauge", is drawn with its category's
    /// icon instead.
    /// </summary>
    public string Type { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    /// <summary>
    /// The default "General" matches no case in CategoryIconFor. An entry left at this default
    /// whose type is also unknown therefore gets the final fallback path.
    /// </summary>
    public string Category { get; set; } = "General";
    public string Description { get; set; } = string.Empty;
    public bool CanContainChildren { get; set; }
    /// <summary>
    /// Each instance starts with its own empty dictionary. It uses the same string-to-string shape
    /// as DesignNode.Properties.
    /// </summary>
    public Dictionary<string, string> DefaultProperties { get; set; } = new();

    /// <summary>Avalonia control, e.g. "StackPanel".</summary>
    public string AvaloniaControl { get; set; } = string.Empty;

    /// <summary>HTML element, e.g. "div".</summary>
    public string HtmlTag { get; set; } = string.Empty;

    /// <summary>React-portable element, e.g. "View".</summary>
    public string ReactComponent { get; set; } = string.Empty;

    /// <summary>SVG path data for this entry's icon.</summary>
    public string IconData => WidgetIconFor(Type, Category);

    /// <summary>
    /// Per-node SVG path data (24×24 grid) for the palette and outline icon, keyed by the
    /// catalog <see cref="Type"/>. Resolved in one place so the left rail and Document Outline
    /// stay in sync without each re-encoding the geometry. Falls back to category, then Root.
    /// </summary>
    public static string WidgetIconFor(string? type, string? category)
    {
        // A null type becomes an empty string, which matches no case and goes straight to the
        // category lookup. ToLowerInvariant keeps matching independent of the current culture, so
        // a culture with unusual casing rules cannot stop a type from reaching its entry.
        var kind = (type ?? string.Empty).ToLowerInvariant();
        // Some cases accept two spellings through "or", such as textbox/textinput and
        // dropdown/combobox. Some type paths are identical to category paths. For example, type
        // "Grid" returns the same string as category "Layout", and type "Text" the same as
        // category "Text". Worked example: type "Gauge" with category "Charts" misses every case
        // here, so the discard arm returns the "charts" path.
        return kind switch
        {
            "button" => "M3 8h18v8H3z M8 12h8",
            "textbox" or "textinput" => "M4 7h16v10H4z M7 10h6",
            "passwordbox" => "M4 7h16v10H4z M8 12h.01 M12 12h.01 M16 12h.01",
            "textarea" => "M4 6h16v12H4z M7 10h10 M7 13h6",
            "checkbox" => "M4 4h16v16H4z M8 12l3 3 5-6",
            "radiogroup" => "M12 3a9 9 0 1 0 0 18 9 9 0 0 0 0-18z M12 8a4 4 0 1 0 0 8 4 4 0 0 0 0-8z",
            "toggleswitch" => "M8 7h8a5 5 0 0 1 0 10H8a5 5 0 0 1 0-10z M8 9a3 3 0 1 0 0 6 3 3 0 0 0 0-6z",
            "slider" => "M4 12h16 M9 9v6",
            "dropdown" or "combobox" => "M4 7h16v10H4z M14 11l2 2 2-2",
            "datepicker" => "M4 5h16v16H4z M4 10h16 M8 3v4 M16 3v4",
            "timepicker" => "M12 3a9 9 0 1 0 0 18 9 9 0 0 0 0-18z M12 7v5l3 2",
            "colorpicker" => "M12 3a9 9 0 0 0 0 18c1 0 1.5-.7 1.5-1.5 0-1.4-1.3-1.5-1.3-2.5 0-.8.7-1.5 1.5-1.5H15a6 6 0 0 0 6-6c0-3.9-4-6.5-9-6.5z",
            "filepicker" => "M4 4h7l2 3h7v13H4z",
            "rating" => "M12 3l2.6 5.6 6.1.8-4.5 4.2 1.2 6-5.4-3-5.4 3 1.2-6L3.3 9.4l6.1-.8z",
            "image" => "M3 5h18v14H3z M3 15l5-5 4 4 3-3 6 6",
            "icon" => "M12 3l3 6 6 .8-4.5 4.2 1.2 6L12 17l-5.7 3 1.2-6L3 9.8 9 9z",
            "avatar" => "M12 3a9 9 0 1 0 0 18 9 9 0 0 0 0-18z M12 11a3 3 0 1 0 0-6 3 3 0 0 0 0 6z M6 19c1.5-3 10.5-3 12 0",
            "progressbar" => "M4 10h16v4H4z M4 10h9v4H4z",
            "loadingspinner" => "M12 3a9 9 0 1 1-9 9",
            "tooltip" => "M4 5h16v10H9l-5 4z",
            "modaldialog" => "M3 5h18v14H3z M3 9h18",
            "toast" => "M4 8h16v8H4z M8 12h8",
            "listview" => "M4 6h16 M4 12h16 M4 18h16",
            "treeview" => "M12 4v6 M12 10H7v4 M12 10h5v4 M4 14h6v6H4z M14 14h6v6h-6z M9 4h6v4H9z",
            "datagrid" => "M3 5h18v14H3z M3 10h18 M3 15h18 M9 5v14 M15 5v14",
            "table" => "M3 5h18v14H3z M3 10h18 M3 15h18 M9 5v14",
            "timeline" => "M6 4v16 M6 8h12 M6 14h8",
            "kanbanboard" => "M3 4h5v16H3z M10 4h5v10h-5z M17 4h4v13h-4z",
            "calendar" => "M4 5h16v16H4z M4 10h16 M8 3v4 M16 3v4",
            "pagination" => "M8 8l-4 4 4 4 M16 8l4 4-4 4",
            "breadcrumb" => "M3 12h6 M11 12h6 M19 12h2",
            "linechart" => "M3 20V4 M3 20h18 M6 16l4-5 4 3 5-7",
            "barchart" => "M3 20V4 M3 20h18 M7 20v-6 M12 20v-9 M17 20v-4",
            "piechart" => "M12 3a9 9 0 1 0 9 9h-9z",
            "sparkline" => "M3 15l4-4 3 3 5-7 4 4",
            "statcard" => "M4 5h16v14H4z M8 15v-3 M12 15v-6 M16 15v-4",
            "tabs" => "M3 8h6v4H3z M10 8h6v4h-6z M3 12h18v8H3z",
            "accordion" => "M4 6h16 M4 12h16 M4 18h16 M18 4l2 2-2 2",
            "toolbar" => "M3 6h18v5H3z M6 9h2 M10 9h2",
            "commandbar" => "M3 6h18v12H3z M7 12h2 M12 12h5",
            "statusbar" => "M3 15h18v5H3z M6 17.5h4",
            "separator" => "M3 12h18",
            "spacer" => "M4 12h16 M7 9v6 M17 9v6",
            "heading" => "M5 5v14 M13 5v14 M5 12h8 M17 9h3v10",
            "paragraph" => "M4 6h16 M4 11h16 M4 16h10",
            "label" => "M4 9h10v6H4z M14 12h6",
            "codesnippet" => "M8 6l-4 6 4 6 M16 6l4 6-4 6 M13 5l-2 14",
            "markdownpreview" => "M3 6h18v12H3z M6 15V9l3 3 3-3v6 M16 9v5 M14 13l2 2 2-2",
            "link" => "M10 13a5 5 0 0 0 7 0l3-3a5 5 0 0 0-7-7l-1 1 M14 11a5 5 0 0 0-7 0l-3 3a5 5 0 0 0 7 7l1-1",
            "card" => "M3 5h18v14H3z M3 10h18",
            "stackpanel" => "M4 5h16v4H4z M4 11h16v4H4z M4 17h16v2H4z",
            "grid" => "M3 3h8v8H3z M13 3h8v8h-8z M3 13h8v8H3z M13 13h8v8h-8z",
            "border" => "M4 4h16v16H4z",
            "scrollviewer" => "M5 4h14v16H5z M12 7v7 M9 11l3 3 3-3",
            "expander" => "M4 6h16v12H4z M9 11l3 3 3-3",
            "splitview" => "M3 4h18v16H3z M12 4v16 M7 12h3",
            "wrappanel" => "M4 6h6v6H4z M12 6h6v6h-6z M4 14h6v6H4z",
            "text" => "M5 6h14 M12 6v12",
            _ => CategoryIconFor(category),
        };
    }

    /// <summary>
    /// Every arm, including the discard, returns a non-empty path. A null or unrecognised category
    /// therefore still yields an icon, so WidgetIconFor never returns an empty string.
    /// </summary>
    private static string CategoryIconFor(string? category) => (category ?? string.Empty).ToLowerInvariant() switch
    {
        "layout" => "M3 3h8v8H3z M13 3h8v8h-8z M3 13h8v8H3z M13 13h8v8h-8z",
        "text" => "M5 6h14 M12 6v12",
        "inputs" => "M4 8h16v8H4z M8 12h8",
        "display" => "M3 5h18v14H3z M3 15l5-5 4 4 3-3 6 6",
        "data" => "M3 5h18v14H3z M3 10h18 M9 5v14",
        "charts" => "M3 20V4 M3 20h18 M6 16l4-5 4 3 5-7",
        "chrome" => "M3 6h18v12H3z M3 10h18",
        _ => "M12 4l8 4-8 4-8-4z M4 12l8 4 8-4 M4 16l8 4 8-4",
    };
}
