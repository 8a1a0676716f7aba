/*
 * Writes a design as Terminal.Gui C# that builds the whole view tree in one Build method, and
 * parses such code back. Each node becomes a variable v0, v1 and so on in depth-first order,
 * created with an object initializer for the properties Terminal.Gui takes directly. A "// widget"
 * comment above it holds the type and the remaining properties as JSON, and an Add call on its
 * parent follows it. The parser matches these statements with regular expressions, rebuilds the
 * nodes, then links them through the Add calls; the first view created is the root.
 */
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Design;

/// <summary>
/// Terminal.Gui views per widget type (from <see cref="DesignerToolbox.Specs"/>) and the view
/// properties the C# initializers set directly.
/// </summary>
internal static class TerminalGuiViews
{
    /// <summary>Integer positions and sizes go in the initializer; other values ride in the comment.</summary>
    public static readonly string[] Cells = ["X", "Y", "Width", "Height"];
    /// <summary>
    /// These keys are always native and are written as string literals.
    /// </summary>
    public static readonly string[] Texts = ["Text", "Title"];

    /// <summary>
    /// Built once from the toolbox specs; types with no Terminal.Gui view are left out and render
    /// as a plain View.
    /// </summary>
    public static readonly Dictionary<string, string> ByType = DesignerToolbox.Specs()
        .Where(s => s.TerminalGui.Length > 0)
        .ToDictionary(s => s.Type, s => s.TerminalGui, StringComparer.OrdinalIgnoreCase);

    public static bool IsNative(string key, string value) =>
        Texts.Contains(key) || (Cells.Contains(key) && int.TryParse(value, out _));
}

/// <summary>
/// Renders a design as Terminal.Gui C#: a static Build method that creates each view and adds it
/// to its parent. A comment above each view keeps its widget type and designer-only properties.
/// </summary>
public sealed class TerminalGuiRenderer : IDesignRenderer
{
    public string Framework => "Terminal.Gui";
    public string FileExtension => ".cs";

    public string Render(DesignDocument document)
    {
        var code = new StringBuilder()
            .AppendLine($"// {MarkupWidgets.NameComment}{document.Name}")
            .AppendLine("using Terminal.Gui;")
            .AppendLine()
            .AppendLine($"public static class {MarkupWidgets.Identifier(document.Name, "Design")}Design")
            .AppendLine("{")
            .AppendLine("    public static View Build()")
            .AppendLine("    {");
        // The counter is shared through the recursion so every variable name is unique; the root
        // is always v0, which Build returns.
        var count = 0;
        View(code, document.Root, null, ref count);
        return code.AppendLine("        return v0;").AppendLine("    }").AppendLine("}").ToString();
    }

    private static void View(StringBuilder code, DesignNode node, string? parent, ref int count)
    {
        var variable = $"v{count++}";
        var view = TerminalGuiViews.ByType.GetValueOrDefault(node.Type, "View");
        var extra = node.Properties.Where(p => !TerminalGuiViews.IsNative(p.Key, p.Value)).ToDictionary();
        // The design name goes into Id, and the parser reads Id back as the node's Name.
        var init = new List<string> { $"Id = {MarkupWidgets.Literal(node.Name)}" };
        init.AddRange(node.Properties.Where(p => TerminalGuiViews.IsNative(p.Key, p.Value))
            .Select(p => $"{p.Key} = {(TerminalGuiViews.Texts.Contains(p.Key) ? MarkupWidgets.Literal(p.Value) : p.Value)}"));
        // The JSON stays on one line, which is the shape the parser's widget-comment group expects
        // just before the var line.
        code.AppendLine($"        // widget {node.Type} {JsonSerializer.Serialize(extra)}")
            .AppendLine($"        var {variable} = new {view} {{ {string.Join(", ", init)} }};");
        // The root has no parent, so no Add call is written for it.
        if (parent is not null) code.AppendLine($"        {parent}.Add({variable});");
        foreach (var child in node.Children)
            View(code, child, variable, ref count);
    }
}

/// <summary>Reads Terminal.Gui C# of the renderer's shape back into a design.</summary>
public sealed class TerminalGuiParser
{
    /// <summary>
    /// Matches an optional widget comment directly above, then "var x = new View { ... };", with or
    /// without "()". Quoted strings in the initializer may hold semicolons, but unquoted text may
    /// not.
    /// </summary>
    private static readonly Regex Statement = new(
        """(?://\s*widget\s+(?<type>\S+)\s+(?<extra>\{.*\})\s*\n\s*)?var\s+(?<var>\w+)\s*=\s*new\s+(?<view>[\w.]+)\s*(?:\(\s*\))?\s*\{(?<init>(?:"(?:[^"\\]|\\.)*"|[^;"])*)\}\s*;""",
        RegexOptions.Compiled);
    /// <summary>
    /// Only string and integer values are read; other expressions in an initializer are ignored.
    /// </summary>
    private static readonly Regex Init = new("""(\w+)\s*=\s*("(?:[^"\\]|\\.)*"|-?\d+)""", RegexOptions.Compiled);
    private static readonly Regex Add = new("""(\w+)\.Add\(\s*(\w+)\s*\)\s*;""", RegexOptions.Compiled);

    /// <exception cref="FormatException">The code creates no view.</exception>
    public DesignDocument Parse(string markup)
    {
        // Line ends are normalized so the "\n" in Statement also matches code saved with CRLF.
        markup = markup.Replace("\r\n", "\n");
        var views = new Dictionary<string, DesignNode>();
        DesignNode? root = null;
        foreach (Match match in Statement.Matches(markup))
        {
            var view = match.Groups["view"].Value;
            var node = new DesignNode
            {
                Type = match.Groups["type"].Success ? match.Groups["type"].Value
                    : TerminalGuiViews.ByType.FirstOrDefault(p => p.Value == view).Key ?? view,
                Name = match.Groups["var"].Value,
            };
            foreach (Match init in Init.Matches(match.Groups["init"].Value))
            {
                var raw = init.Groups[2].Value;
                var value = raw.StartsWith('"') ? MarkupWidgets.Unliteral(raw) : raw;
                if (init.Groups[1].Value == "Id") node.Name = value;
                else node.Properties[init.Groups[1].Value] = value;
            }
            // Comment properties are applied after initializer ones, so a key found in both takes
            // the comment's value.
            if (match.Groups["extra"].Success)
                foreach (var (key, value) in JsonSerializer.Deserialize<Dictionary<string, string>>(match.Groups["extra"].Value)!)
                    node.Properties[key] = value;
            views[match.Groups["var"].Value] = node;
            // The first view created in the text becomes the root.
            root ??= node;
        }
        if (root is null) throw new FormatException("No view is created.");
        foreach (Match add in Add.Matches(markup))
            if (views.TryGetValue(add.Groups[1].Value, out var parent) && views.TryGetValue(add.Groups[2].Value, out var child))
                parent.Children.Add(child);
        return new DesignDocument
        {
            Name = MarkupWidgets.NameFromComment(markup) ?? "Untitled Design",
            TargetFramework = "Terminal.Gui",
            Root = root,
        };
    }
}
