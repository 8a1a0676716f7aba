/*
 * Writes a design as a React function component and reads such JSX back. The renderer emits a name
 * comment, a component named after the design, and one JSX element per node, passing every
 * attribute value, text and style entry through a JSON literal so that quotes survive. The parser
 * finds the first element after a return, or else the first '<', then walks the text with one
 * shared index. Element reads attributes and children recursively, Braced skips balanced
 * expressions, and Attribute maps each attribute back to a property by reversing the renderer's
 * style and data- conventions.
 */
using System.Text;
using System.Text.RegularExpressions;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Design;

/// <summary>Renders a design as a React function component (.jsx) with inline styles.</summary>
public sealed class ReactRenderer(IWidgetCatalog catalog) : IDesignRenderer
{
    public ReactRenderer() : this(new WidgetCatalog()) { }

    public string Framework => "React";
    public string FileExtension => ".jsx";

    public string Render(DesignDocument document)
    {
        var jsx = new StringBuilder()
            .AppendLine($"// {MarkupWidgets.NameComment}{document.Name}")
            .AppendLine("import React from \"react\";")
            .AppendLine()
            .AppendLine($"export default function {MarkupWidgets.Identifier(document.Name, "Design")}() {{")
            .AppendLine("  return (");
        Element(jsx, document.Root, "    ");
        return jsx.AppendLine("  );").AppendLine("}").ToString();
    }

    /// <summary>"font-size" to "fontSize", as React style objects name CSS properties.</summary>
    private static string Camel(string css)
    {
        var pascal = MarkupWidgets.FromKebab(css);
        // e.g. "font-size" becomes "FontSize" and then "fontSize"; every value in WebStyles.Css is
        // non-empty, so the first character is always there.
        return char.ToLowerInvariant(pascal[0]) + pascal[1..];
    }

    private void Element(StringBuilder jsx, DesignNode node, string indent)
    {
        // Tags come from the catalog's ReactComponent; an unknown type renders as a div.
        var tag = MarkupWidgets.ElementFor(catalog, node.Type, w => w.ReactComponent, "div");
        // Every value is a JSON string in braces: JSX string attributes cannot escape quotes.
        jsx.Append(indent).Append('<').Append(tag)
            .Append($" data-widget={{{MarkupWidgets.Literal(node.Type)}}} data-name={{{MarkupWidgets.Literal(node.Name)}}}");
        var style = new List<string>();
        string? text = null;
        foreach (var (key, value) in node.Properties)
        {
            if (key == "Text") text = value;
            else if (key == "ClassName") jsx.Append($" className={{{MarkupWidgets.Literal(value)}}}");
            else if (WebStyles.Css.TryGetValue(key, out var css))
                style.Add($"{Camel(css)}: {MarkupWidgets.Literal(WebStyles.Lengths.Contains(key) ? MarkupWidgets.FormatLength(Framework, value) : value)}");
            else jsx.Append($" data-{MarkupWidgets.ToKebab(key)}={{{MarkupWidgets.Literal(value)}}}");
        }
        // The outer braces are the JSX expression and the inner pair is the style object, e.g.
        // style={{ color: "red" }}.
        if (style.Count > 0) jsx.Append($" style={{{{ {string.Join(", ", style)} }}}}");
        // A node with neither text nor children is written self-closing.
        if (text is null && node.Children.Count == 0)
        {
            jsx.AppendLine(" />");
            return;
        }
        jsx.Append('>');
        // Text goes out as a braced string expression, which the parser decodes because the brace
        // content starts with a quote.
        if (text is not null) jsx.Append('{').Append(MarkupWidgets.Literal(text)).Append('}');
        if (node.Children.Count > 0)
        {
            jsx.AppendLine();
            foreach (var child in node.Children) Element(jsx, child, indent + "  ");
            jsx.Append(indent);
        }
        jsx.Append("</").Append(tag).AppendLine(">");
    }
}

/// <summary>
/// Reads the JSX a component returns back into a design. Handles the element subset the
/// renderer writes and plain hand-written JSX: string and braced attributes, inline style
/// objects, text and string-expression children.
/// </summary>
public sealed class ReactParser(IWidgetCatalog catalog)
{
    /// <summary>
    /// Matches name: value pairs whose value is a double-quoted string with escapes or a signed
    /// number; single-quoted or computed values do not match and are dropped.
    /// </summary>
    private static readonly Regex StyleEntry = new("""([A-Za-z]+)\s*:\s*("(?:[^"\\]|\\.)*"|-?[\d.]+)""", RegexOptions.Compiled);

    public ReactParser() : this(new WidgetCatalog()) { }

    /// <exception cref="FormatException">The text holds no JSX element, or one that does not close.</exception>
    public DesignDocument Parse(string markup)
    {
        var start = Regex.Match(markup, @"return\s*\(?\s*<");
        // The match ends on the '<', so for "return (\n    <div" the position lands on that '<';
        // without a return, the first '<' in the text is used.
        var position = start.Success ? start.Index + start.Length - 1 : markup.IndexOf('<');
        if (position < 0) throw new FormatException("No JSX element found.");
        var function = Regex.Match(markup, @"function\s+([A-Za-z_]\w*)");
        return new DesignDocument
        {
            Name = MarkupWidgets.NameFromComment(markup) ?? (function.Success ? function.Groups[1].Value : "Untitled Design"),
            TargetFramework = "React",
            Root = Element(markup, ref position),
        };
    }

    private DesignNode Element(string text, ref int i)
    {
        // On entry i is at '<'; after this step it is at the tag name.
        i++; // '<'
        var tag = ReadName(text, ref i);
        // The tag serves as the name until a data-name attribute overwrites it.
        var node = new DesignNode { Type = MarkupWidgets.TypeFor(catalog, tag, w => w.ReactComponent), Name = tag };
        while (true)
        {
            SkipSpace(text, ref i);
            if (At(text, i, "/>")) { i += 2; return node; }
            if (At(text, i, ">")) { i++; break; }
            var name = ReadName(text, ref i);
            // Any character that cannot start an attribute name, such as the brace of {...props},
            // stops the parse.
            if (name.Length == 0) throw new FormatException($"Unexpected '{text[i]}' in <{tag}>.");
            // An attribute with no value, like disabled, is kept as "true", as in JSX.
            var value = "true";
            if (At(text, i, "="))
            {
                i++;
                // A braced value keeps its raw source, e.g. ={"OK"} gives "\"OK\"", which
                // Attribute then decodes.
                if (text[i] != '"') value = Braced(text, ref i);
                else
                {
                    // A quoted value runs to the next quote with no escape handling, matching JSX
                    // string attributes.
                    var end = text.IndexOf('"', i + 1);
                    value = text[(i + 1)..end];
                    i = end + 1;
                }
            }
            Attribute(node, name, value);
        }
        var content = new StringBuilder();
        while (true)
        {
            if (i >= text.Length) throw new FormatException($"<{tag}> is not closed.");
            if (At(text, i, "</"))
            {
                // Any closing tag ends this element; its name is not checked against the opening
                // tag.
                i = text.IndexOf('>', i) + 1;
                break;
            }
            if (text[i] == '<') node.Children.Add(Element(text, ref i));
            else if (text[i] == '{')
            {
                var expression = Braced(text, ref i).Trim();
                // Only string-literal expressions add text; others such as {count} are read past
                // and dropped.
                if (expression.StartsWith('"')) content.Append(MarkupWidgets.Unliteral(expression));
            }
            else content.Append(text[i++]);
        }
        var body = content.ToString().Trim();
        if (body.Length > 0) node.Properties["Text"] = body;
        return node;
    }

    private static void Attribute(DesignNode node, string name, string value)
    {
        // String-literal values from braces are decoded; numbers and other expressions stay as
        // their source text.
        if (value.StartsWith('"')) value = MarkupWidgets.Unliteral(value);
        switch (name)
        {
            // data-widget replaces the type guessed from the tag.
            case "data-widget": node.Type = value; break;
            case "data-name": node.Name = value; break;
            case "className": node.Properties["ClassName"] = value; break;
            case "style":
                foreach (Match entry in StyleEntry.Matches(value))
                {
                    // e.g. fontSize gives font-size, which KeyForCss maps to FontSize; an unmapped
                    // zIndex becomes "ZIndex".
                    var css = MarkupWidgets.ToKebab(entry.Groups[1].Value);
                    var raw = entry.Groups[2].Value;
                    node.Properties[WebStyles.KeyForCss(css) ?? MarkupWidgets.FromKebab(css)] =
                        MarkupWidgets.ReadLength(raw.StartsWith('"') ? MarkupWidgets.Unliteral(raw) : raw);
                }
                break;
            default:
                // The data- prefix is dropped, so data-corner-style gives CornerStyle, and onClick
                // gives OnClick.
                node.Properties[MarkupWidgets.FromKebab(name.StartsWith("data-", StringComparison.Ordinal) ? name[5..] : name)] = value;
                break;
        }
    }

    /// <summary>The text inside a balanced pair of braces starting at <paramref name="i"/>, strings skipped.</summary>
    private static string Braced(string text, ref int i)
    {
        var start = i + 1;
        // Depth counts nesting, so the inner braces of style={{ ... }} stay inside the returned
        // text.
        var depth = 0;
        for (; i < text.Length; i++)
        {
            var c = text[i];
            // Strings of all three JavaScript quote kinds are skipped, with backslash escapes, so
            // braces inside them do not count.
            if (c is '"' or '\'' or '`')
            {
                for (i++; i < text.Length && text[i] != c; i++)
                    if (text[i] == '\\') i++;
            }
            else if (c == '{') depth++;
            else if (c == '}' && --depth == 0) return text[start..i++];
        }
        throw new FormatException("Unbalanced braces.");
    }

    private static string ReadName(string text, ref int i)
    {
        var start = i;
        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] is '-' or '_' or '.' or ':')) i++;
        return text[start..i];
    }

    private static void SkipSpace(string text, ref int i)
    {
        while (i < text.Length && char.IsWhiteSpace(text[i])) i++;
    }

    private static bool At(string text, int i, string token) => string.CompareOrdinal(text, i, token, 0, token.Length) == 0;
}
