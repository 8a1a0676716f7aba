using System.Xml;
using System.Xml.Linq;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Design;

/// <summary>
/// The Avalonia XAML vocabulary both directions share: designer properties that are real
/// Avalonia attributes, and the ignorable namespace that carries everything else.
/// </summary>
internal static class AvaloniaXaml
{
    public static readonly XNamespace Avalonia = "https://github.com/avaloniaui";
    public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
    public static readonly XNamespace Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    /// <summary>Designer-only values; <c>mc:Ignorable</c> makes the XAML compiler skip them.</summary>
    public static readonly XNamespace Lor = "urn:lorlato:design";

    /// <summary>Designer property key to Avalonia attribute; "Text" is handled per control.</summary>
    public static readonly Dictionary<string, string> Native = new(StringComparer.Ordinal)
    {
        ["X"] = "Canvas.Left", ["Y"] = "Canvas.Top", ["Width"] = "Width", ["Height"] = "Height",
        ["Margin"] = "Margin", ["Padding"] = "Padding", ["Background"] = "Background",
        ["Foreground"] = "Foreground", ["FontSize"] = "FontSize", ["FontWeight"] = "FontWeight",
        ["Opacity"] = "Opacity", ["IsEnabled"] = "IsEnabled",
    };

    /// <summary>Text controls take "Text"; every other control shows its text as "Content".</summary>
    public static string TextAttribute(string control) => control.Contains("Text", StringComparison.Ordinal) ? "Text" : "Content";
}

/// <summary>Renders a design as an Avalonia <c>UserControl</c> (.axaml).</summary>
public sealed class AvaloniaXamlRenderer(IWidgetCatalog catalog) : IDesignRenderer
{
    public AvaloniaXamlRenderer() : this(new WidgetCatalog()) { }

    public string Framework => "Avalonia";
    public string FileExtension => ".axaml";

    public string Render(DesignDocument document)
    {
        var root = new XElement(AvaloniaXaml.Avalonia + "UserControl",
            new XAttribute("xmlns", AvaloniaXaml.Avalonia),
            new XAttribute(XNamespace.Xmlns + "x", AvaloniaXaml.X),
            new XAttribute(XNamespace.Xmlns + "mc", AvaloniaXaml.Mc),
            new XAttribute(XNamespace.Xmlns + "lor", AvaloniaXaml.Lor),
            new XAttribute(AvaloniaXaml.Mc + "Ignorable", "lor"),
            new XAttribute(AvaloniaXaml.Lor + "Design", document.Name),
            Element(document.Root));
        return new XDocument(root).ToString() + Environment.NewLine;
    }

    private XElement Element(DesignNode node)
    {
        var control = MarkupWidgets.ElementFor(catalog, node.Type, w => w.AvaloniaControl, node.Type);
        var element = new XElement(AvaloniaXaml.Avalonia + control, new XAttribute(AvaloniaXaml.Lor + "Widget", node.Type));
        // x:Name must be a C# identifier; any other name travels designer-only.
        element.Add(System.Text.RegularExpressions.Regex.IsMatch(node.Name, "^[A-Za-z_][A-Za-z0-9_]*$")
            ? new XAttribute(AvaloniaXaml.X + "Name", node.Name)
            : new XAttribute(AvaloniaXaml.Lor + "Name", node.Name));
        foreach (var (key, value) in node.Properties)
        {
            if (key == "Text") element.Add(new XAttribute(AvaloniaXaml.TextAttribute(control), value));
            else if (AvaloniaXaml.Native.TryGetValue(key, out var attribute)) element.Add(new XAttribute(attribute, value));
            else element.Add(new XAttribute(AvaloniaXaml.Lor + key, value));
        }
        foreach (var child in node.Children)
            element.Add(Element(child));
        return element;
    }
}

/// <summary>Reads Avalonia XAML back into a design; designer-only values come from the <c>lor:</c> attributes.</summary>
public sealed class AvaloniaXamlParser(IWidgetCatalog catalog)
{
    public AvaloniaXamlParser() : this(new WidgetCatalog()) { }

    /// <exception cref="XmlException">The markup is not well-formed XML.</exception>
    public DesignDocument Parse(string markup)
    {
        var top = XDocument.Parse(markup).Root!;
        // A UserControl or Window wraps the designed tree; a bare panel is the tree itself.
        var isWrapper = top.Name.LocalName is "UserControl" or "Window";
        var rootElement = isWrapper ? top.Elements().FirstOrDefault(e => !e.Name.LocalName.Contains('.')) : top;
        var document = new DesignDocument
        {
            Name = (string?)top.Attribute(AvaloniaXaml.Lor + "Design") ?? (string?)top.Attribute(AvaloniaXaml.X + "Class") ?? "Untitled Design",
            TargetFramework = "Avalonia",
        };
        if (rootElement is not null) document.Root = Node(rootElement);
        return document;
    }

    private DesignNode Node(XElement element)
    {
        var control = element.Name.LocalName;
        var node = new DesignNode
        {
            Type = (string?)element.Attribute(AvaloniaXaml.Lor + "Widget") ?? MarkupWidgets.TypeFor(catalog, control, w => w.AvaloniaControl),
            Name = (string?)element.Attribute(AvaloniaXaml.X + "Name") ?? (string?)element.Attribute(AvaloniaXaml.Lor + "Name") ?? control,
        };
        foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
        {
            var name = attribute.Name;
            if (name.Namespace == AvaloniaXaml.Lor)
            {
                if (name.LocalName is not ("Widget" or "Name")) node.Properties[name.LocalName] = attribute.Value;
            }
            else if (name.Namespace == XNamespace.None)
            {
                var key = name.LocalName == AvaloniaXaml.TextAttribute(control) ? "Text"
                    : AvaloniaXaml.Native.FirstOrDefault(p => p.Value == name.LocalName).Key ?? name.LocalName;
                node.Properties[key] = attribute.Value;
            }
        }
        foreach (var child in element.Elements().Where(e => !e.Name.LocalName.Contains('.')))
            node.Children.Add(Node(child));
        return node;
    }
}
