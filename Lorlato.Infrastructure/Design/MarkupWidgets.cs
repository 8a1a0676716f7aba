using System.Text;
using System.Text.Json;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Design;

/// <summary>
/// What the four renderers and parsers share: the widget-to-element lookups both ways, the
/// length units per framework, and the name conversions their attributes need.
/// </summary>
internal static class MarkupWidgets
{
    /// <summary>First line of the markup that carries the design's name through a round trip.</summary>
    public const string NameComment = "Lorlato design: ";

    /// <summary>The element a widget type renders as, or <paramref name="fallback"/> when it has none.</summary>
    public static string ElementFor(IWidgetCatalog catalog, string type, Func<WidgetDefinition, string> element, string fallback)
    {
        var definition = catalog.Find(type);
        var tag = definition is null ? string.Empty : element(definition);
        return string.IsNullOrWhiteSpace(tag) ? fallback : tag;
    }

    /// <summary>
    /// The widget type that renders as <paramref name="tag"/>: the one named as the tag first (a
    /// XAML Button is the Button widget, not the Link drawn as one), else the first; the tag itself
    /// when none does.
    /// </summary>
    public static string TypeFor(IWidgetCatalog catalog, string tag, Func<WidgetDefinition, string> element) =>
        catalog.All.Where(w => string.Equals(element(w), tag, StringComparison.OrdinalIgnoreCase))
            .OrderByDescending(w => w.Type == tag)
            .FirstOrDefault()?.Type ?? tag;

    /// <summary>Adds the framework's unit to a bare number, as its adapter formats lengths.</summary>
    public static string FormatLength(string framework, string value) =>
        IsNumber(value) ? DesignerAdapters.For(framework)!.FormatLength(value, string.Empty) : value;

    /// <summary>Strips a "px" a renderer added, so a number reads back as the number it was.</summary>
    public static string ReadLength(string value) =>
        value.EndsWith("px", StringComparison.Ordinal) && IsNumber(value[..^2]) ? value[..^2] : value;

    public static bool IsNumber(string value) =>
        double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _);

    /// <summary>"FontSize" to "font-size", the form HTML data attributes keep (they fold case).</summary>
    public static string ToKebab(string key)
    {
        var text = new StringBuilder();
        for (var i = 0; i < key.Length; i++)
        {
            if (char.IsUpper(key[i]) && i > 0) text.Append('-');
            text.Append(char.ToLowerInvariant(key[i]));
        }
        return text.ToString();
    }

    /// <summary>Inverse of <see cref="ToKebab"/>: "font-size" to "FontSize".</summary>
    public static string FromKebab(string name)
    {
        var text = new StringBuilder();
        var upper = true;
        foreach (var c in name)
        {
            if (c == '-') { upper = true; continue; }
            text.Append(upper ? char.ToUpperInvariant(c) : c);
            upper = false;
        }
        return text.ToString();
    }

    /// <summary>A JSON string literal, which is also a valid C# and JavaScript literal.</summary>
    public static string Literal(string value) => JsonSerializer.Serialize(value);

    public static string Unliteral(string literal) => JsonSerializer.Deserialize<string>(literal) ?? string.Empty;

    /// <summary>"Login form" to "LoginForm", for class and component names.</summary>
    public static string Identifier(string name, string fallback)
    {
        var text = new StringBuilder();
        var upper = true;
        foreach (var c in name)
        {
            if (!char.IsLetterOrDigit(c)) { upper = true; continue; }
            text.Append(upper ? char.ToUpperInvariant(c) : c);
            upper = false;
        }
        return text.Length == 0 || char.IsDigit(text[0]) ? fallback : text.ToString();
    }

    /// <summary>The name from a <see cref="NameComment"/> line, or null when the markup has none.</summary>
    public static string? NameFromComment(string markup)
    {
        var at = markup.IndexOf(NameComment, StringComparison.Ordinal);
        if (at < 0) return null;
        var start = at + NameComment.Length;
        var end = markup.IndexOfAny(['\r', '\n'], start);
        return markup[start..(end < 0 ? markup.Length : end)].Trim();
    }
}
