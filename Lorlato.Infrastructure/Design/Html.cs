/*
 * Turns a design tree into an HTML page and reads such a page back. The renderer writes each node
 * as an element whose tag comes from the widget catalog, keeps type and name in data-widget and
 * data-name, sends the mapped designer keys to an inline style and every other key to a data
 * attribute. The parser reverses each of those choices, so a rendered page reads back into the
 * same keys. WebStyles holds the key-to-CSS mapping that both directions use.
 */
using System.Net;
using System.Text;
using AngleSharp.Dom;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Design;

/// <summary>
/// The CSS properties the HTML and React renderers write for designer keys. Everything else
/// travels in <c>data-*</c> attributes.
/// </summary>
internal static class WebStyles
{
    /// <summary>Designer key to CSS property name; lengths get the framework's unit.</summary>
    public static readonly Dictionary<string, string> Css = new(StringComparer.Ordinal)
    {
        ["Width"] = "width", ["Height"] = "height", ["Margin"] = "margin", ["Padding"] = "padding",
        ["Background"] = "background", ["Foreground"] = "color", ["FontSize"] = "font-size",
        ["BorderRadius"] = "border-radius",
    };

    /// <summary>
    /// Only these keys get a unit added on render and stripped on parse; Background and Foreground
    /// pass through as written.
    /// </summary>
    public static readonly HashSet<string> Lengths = new(StringComparer.Ordinal) { "Width", "Height", "Margin", "Padding", "FontSize", "BorderRadius" };

    /// <summary>
    /// A linear reverse lookup; an unknown CSS name yields the default pair, whose Key is null, so
    /// callers fall back to a kebab conversion.
    /// </summary>
    public static string? KeyForCss(string css) => Css.FirstOrDefault(p => p.Value == css).Key;
}

/// <summary>Renders a design as a standalone HTML page.</summary>
public sealed class HtmlRenderer(IWidgetCatalog catalog) : IDesignRenderer
{
    public HtmlRenderer() : this(new WidgetCatalog()) { }

    public string Framework => "HTML + CSS";
    public string FileExtension => ".html";

    public string Render(DesignDocument document)
    {
        var html = new StringBuilder()
            .AppendLine("<!DOCTYPE html>")
            .AppendLine("<html>")
            .AppendLine("<head>")
            .AppendLine("  <meta charset=\"utf-8\">")
            .AppendLine($"  <title>{WebUtility.HtmlEncode(document.Name)}</title>")
            .AppendLine("</head>")
            .AppendLine("<body>");
        Element(html, document.Root, "  ");
        return html.AppendLine("</body>").AppendLine("</html>").ToString();
    }

    private void Element(StringBuilder html, DesignNode node, string indent)
    {
        // A type missing from the catalog, or one with no HTML tag, renders as a div.
        var tag = MarkupWidgets.ElementFor(catalog, node.Type, w => w.HtmlTag, "div");
        html.Append(indent).Append('<').Append(tag)
            .Append($" data-widget=\"{Attr(node.Type)}\" data-name=\"{Attr(node.Name)}\"");
        var style = new List<string>();
        string? text = null;
        foreach (var (key, value) in node.Properties)
        {
            // Text becomes element content, not an attribute.
            if (key == "Text") text = value;
            else if (key == "Class") html.Append($" class=\"{Attr(value)}\"");
            else if (WebStyles.Css.TryGetValue(key, out var css))
                style.Add($"{css}: {(WebStyles.Lengths.Contains(key) ? MarkupWidgets.FormatLength(Framework, value) : value)}");
            else html.Append($" data-{MarkupWidgets.ToKebab(key)}=\"{Attr(value)}\"");
        }
        // Declarations are joined with "; ", the separator ReadStyle splits on.
        if (style.Count > 0) html.Append($" style=\"{Attr(string.Join("; ", style))}\"");
        html.Append('>');
        if (text is not null) html.Append(WebUtility.HtmlEncode(text));
        // A childless element closes on its own line, e.g. <button ...>OK</button>; with children,
        // each child gets its own line and the closing tag returns to this indent.
        if (node.Children.Count > 0)
        {
            html.AppendLine();
            foreach (var child in node.Children) Element(html, child, indent + "  ");
            html.Append(indent);
        }
        html.Append("</").Append(tag).AppendLine(">");
    }

    /// <summary>
    /// The same encoding serves text and attributes; it also escapes double quotes, which matters
    /// inside the double-quoted attributes written above.
    /// </summary>
    private static string Attr(string value) => WebUtility.HtmlEncode(value);
}

/// <summary>Reads an HTML page back into a design: the first element in the body is the root.</summary>
public sealed class HtmlParser(IWidgetCatalog catalog)
{
    public HtmlParser() : this(new WidgetCatalog()) { }

    public DesignDocument Parse(string markup)
    {
        var page = new AngleSharp.Html.Parser.HtmlParser().ParseDocument(markup);
        var document = new DesignDocument
        {
            Name = string.IsNullOrWhiteSpace(page.Title) ? "Untitled Design" : page.Title,
            TargetFramework = "HTML + CSS",
        };
        // Only the first element in the body is read, and siblings after it are dropped; with no
        // element there, the document keeps its default Root.
        var first = page.Body?.FirstElementChild;
        if (first is not null) document.Root = Node(first);
        return document;
    }

    private DesignNode Node(IElement element)
    {
        var tag = element.LocalName;
        var node = new DesignNode
        {
            Type = element.GetAttribute("data-widget") ?? MarkupWidgets.TypeFor(catalog, tag, w => w.HtmlTag),
            Name = element.GetAttribute("data-name") ?? element.Id ?? tag,
        };
        foreach (var attribute in element.Attributes)
        {
            // These attributes are already consumed as Type and Name, so they are not kept as
            // properties.
            if (attribute.Name is "data-widget" or "data-name" or "id") continue;
            if (attribute.Name == "class") node.Properties["Class"] = attribute.Value;
            else if (attribute.Name == "style") ReadStyle(node, attribute.Value);
            else if (attribute.Name.StartsWith("data-", StringComparison.Ordinal))
                node.Properties[MarkupWidgets.FromKebab(attribute.Name[5..])] = attribute.Value;
            else node.Properties[MarkupWidgets.FromKebab(attribute.Name)] = attribute.Value;
        }
        // Only the element's direct text nodes are joined and trimmed; text inside child elements
        // belongs to those children.
        var text = string.Concat(element.ChildNodes.OfType<IText>().Select(t => t.Data)).Trim();
        if (text.Length > 0) node.Properties["Text"] = text;
        foreach (var child in element.Children)
            node.Children.Add(Node(child));
        return node;
    }

    private static void ReadStyle(DesignNode node, string style)
    {
        foreach (var declaration in style.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var colon = declaration.IndexOf(':');
            // A declaration with no colon, or one that starts with a colon, is skipped.
            if (colon <= 0) continue;
            var css = declaration[..colon].Trim();
            var key = WebStyles.KeyForCss(css) ?? MarkupWidgets.FromKebab(css);
            // e.g. "width: 120px" becomes Width "120", while "width: 50%" stays "50%".
            node.Properties[key] = MarkupWidgets.ReadLength(declaration[(colon + 1)..].Trim());
        }
    }
}
