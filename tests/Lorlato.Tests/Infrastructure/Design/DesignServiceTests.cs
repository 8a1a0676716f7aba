/*
 * Tests the design tooling. Four renderer and parser pairs must round-trip one sample tree.
 * Renderers must write each framework's own markup, and parsers must map hand-written markup onto
 * catalog widget types. Other tests cover custom widgets in WidgetCatalog, undo and redo in
 * DesignTreeEditor, saving and loading under a project's designs folder with DesignLibraryService,
 * and installing widget packages with WidgetSdkService. Sample builds the tree most tests share,
 * and AssertSameTree compares two trees node by node, so any loss of a type, name, property or
 * child fails.
 */
using System.IO.Compression;
using System.Text.Json;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Design;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Design;

public class DesignServiceTests
{
    private static DesignDocument Sample(string framework)
    {
        // The root holds a card with two children, followed by a terminal button, so nesting,
        // sibling order and a framework-specific widget all get exercised.
        var root = new DesignNode { Type = "StackPanel", Name = "Root", Properties = { ["Direction"] = "Vertical", ["Width"] = "320" } };
        var card = new DesignNode { Type = "Border", Name = "Login card", Properties = { ["Background"] = "#1E1E1E", ["CornerRadius"] = "4" } };
        // The ampersand, quotes, angle brackets, semicolon and braces each need escaping in at
        // least one of the four formats.
        card.Children.Add(new DesignNode { Type = "Text", Name = "title", Properties = { ["Text"] = "Tom & \"Jerry\" <ok>; {x}", ["FontSize"] = "18" } });
        card.Children.Add(new DesignNode { Type = "Button", Name = "signIn", Properties = { ["Text"] = "Sign in", ["X"] = "12", ["Height"] = "32", ["IsDefault"] = "True" } });
        root.Children.Add(card);
        root.Children.Add(new DesignNode { Type = "TuiButton", Name = "Quit", Properties = { ["Text"] = "Quit" } });
        return new DesignDocument { Name = "Login form", TargetFramework = framework, Root = root };
    }

    /// <summary>
    /// Properties are compared as sorted key-value pairs, so order does not matter, while children
    /// must match by position.
    /// </summary>
    private static void AssertSameTree(DesignNode expected, DesignNode actual)
    {
        Assert.Equal((expected.Type, expected.Name), (actual.Type, actual.Name));
        Assert.Equal(expected.Properties.OrderBy(p => p.Key), actual.Properties.OrderBy(p => p.Key));
        Assert.Equal(expected.Children.Count, actual.Children.Count);
        for (var i = 0; i < expected.Children.Count; i++)
            AssertSameTree(expected.Children[i], actual.Children[i]);
    }

    /// <summary>
    /// "cs" is the Terminal.Gui format, the one the default switch arm handles.
    /// </summary>
    public static TheoryData<string> Formats => new() { "axaml", "html", "jsx", "cs" };

    [Theory]
    [MemberData(nameof(Formats))]
    public void A_design_rendered_to_markup_parses_back_equal(string format)
    {
        (IDesignRenderer renderer, Func<string, DesignDocument> parse) = format switch
        {
            "axaml" => ((IDesignRenderer)new AvaloniaXamlRenderer(), (Func<string, DesignDocument>)new AvaloniaXamlParser().Parse),
            "html" => (new HtmlRenderer(), new HtmlParser().Parse),
            "jsx" => (new ReactRenderer(), new ReactParser().Parse),
            _ => (new TerminalGuiRenderer(), new TerminalGuiParser().Parse),
        };
        // The sample carries the renderer's own framework name, so the round trip also checks
        // TargetFramework.
        var design = Sample(renderer.Framework);

        var markup = renderer.Render(design);
        var back = parse(markup);

        // Each renderer's extension is "." plus its format key.
        Assert.Equal("." + format, renderer.FileExtension);
        Assert.Equal((design.Name, design.TargetFramework), (back.Name, back.TargetFramework));
        AssertSameTree(design.Root, back.Root);
    }

    [Fact]
    public void Renderers_write_each_frameworks_own_elements_and_units()
    {
        var design = Sample("Avalonia");

        // The lor:Widget attribute records the catalog type, and the Text property is written as
        // Avalonia's Content.
        Assert.Contains("<Button lor:Widget=\"Button\" x:Name=\"signIn\"", new AvaloniaXamlRenderer().Render(design));
        Assert.Contains("Content=\"Sign in\"", new AvaloniaXamlRenderer().Render(design));
        // Numeric sizes get a px unit in HTML and React output.
        Assert.Contains("style=\"width: 320px\"", new HtmlRenderer().Render(design));
        Assert.Contains("style={{ fontSize: \"18px\" }}", new ReactRenderer().Render(design));
        Assert.Contains("var v4 = new Button { Id = \"Quit\", Text = \"Quit\" };", new TerminalGuiRenderer().Render(design));
    }

    [Fact]
    public void Hand_written_markup_maps_elements_to_catalog_widgets()
    {
        // The div with id main becomes the root StackPanel named "main", the button keeps its
        // class and text, and hr becomes a Separator.
        var html = new HtmlParser().Parse("<html><head><title>Page</title></head><body><div id=main><button class=primary>Go</button><hr></div></body></html>");
        // The component is named after the function, a bare disabled attribute becomes "true", and
        // Divider maps to Separator.
        var jsx = new ReactParser().Parse("export default function App() { return (<Stack><Button disabled>Go</Button><Divider/></Stack>); }");
        var axaml = new AvaloniaXamlParser().Parse("<UserControl xmlns=\"https://github.com/avaloniaui\"><StackPanel><Button Content=\"Go\" /></StackPanel></UserControl>");

        Assert.Equal(["StackPanel", "Button", "Separator"], html.Root.Flatten().Select(n => n.Type));
        Assert.Equal(("main", "primary", "Go"), (html.Root.Name, html.Root.Children[0].Properties["Class"], html.Root.Children[0].Properties["Text"]));
        Assert.Equal(("App", "true"), (jsx.Name, jsx.Root.Children[0].Properties["Disabled"]));
        Assert.Equal(["StackPanel", "Button", "Separator"], jsx.Root.Flatten().Select(n => n.Type));
        Assert.Equal(["StackPanel", "Button"], axaml.Root.Flatten().Select(n => n.Type));
        // Unclosed tags make the React parser throw FormatException.
        Assert.Throws<FormatException>(() => new ReactParser().Parse("return (<Stack><Button>"));
    }

    [Fact]
    public void Catalog_finds_built_ins_and_takes_custom_widgets_but_not_over_built_ins()
    {
        var catalog = new WidgetCatalog();

        // The lookup "button" finds the built-in Button, whose default Text is "Button".
        var node = catalog.CreateNode("button");
        catalog.RegisterCustomWidget(new WidgetDefinition { Type = "Knob", DisplayName = "Knob", Category = "Custom", AvaloniaControl = "ProgressBar" });

        Assert.Equal(("Button", "Button"), (node.Type, node.Properties["Text"]));
        Assert.Equal("Layout", catalog.Categories[0]);
        Assert.Equal("Custom", catalog.Categories[^1]);
        Assert.Equal("Knob", catalog.InCategory("Custom").Single().Type);
        // A custom widget renders as its AvaloniaControl, here ProgressBar, while lor:Widget keeps
        // its own type.
        Assert.Contains("<ProgressBar lor:Widget=\"Knob\"", new AvaloniaXamlRenderer(catalog).Render(new DesignDocument { Root = new DesignNode { Type = "Knob", Name = "g" } }));
        // A custom type that collides with a built-in is refused.
        Assert.Throws<InvalidOperationException>(() => catalog.RegisterCustomWidget(new WidgetDefinition { Type = "Button" }));
        catalog.UnregisterCustomWidget("Knob");
        Assert.Null(catalog.Find("Knob"));
        Assert.Empty(catalog.InCategory("Custom"));
    }

    [Fact]
    public void Tree_edits_are_undone_and_redone_in_order()
    {
        var editor = new DesignTreeEditor();
        var design = Sample("Avalonia");
        var card = design.Root.Children[0];
        var title = card.Children[0];
        // A JSON snapshot of the tree before any edit, compared after undoing everything.
        var before = JsonSerializer.Serialize(design.Root);

        editor.SetProperty(design, title, "Text", "Welcome");
        // The card holds the title and then signIn, so the first move forward succeeds and the
        // second fails because the title is already last.
        Assert.True(editor.Reorder(design, title, forward: true));
        Assert.False(editor.Reorder(design, title, forward: true));
        Assert.True(editor.MoveResize(design, title, new DesignBounds(5, 6, 100, 20)));
        // Pasting into the root adds a new copy of the card after Quit; after the original card is
        // removed the root holds Quit and the copy.
        var pasted = editor.Paste(design, design.Root, editor.Copy([card]));
        Assert.True(editor.Remove(design, card));
        // The root itself cannot be removed.
        Assert.False(editor.Remove(design, design.Root));
        var after = JsonSerializer.Serialize(design.Root);

        Assert.Equal(["TuiButton", "Border"], design.Root.Children.Select(c => c.Type));
        Assert.NotSame(card, pasted.Single());
        // Undoes every recorded edit, restoring the first snapshot; redo then replays them all up
        // to the second.
        while (editor.Undo(design)) { }
        Assert.Equal(before, JsonSerializer.Serialize(design.Root));
        Assert.False(editor.CanUndo(design));
        while (editor.Redo(design)) { }
        Assert.Equal(after, JsonSerializer.Serialize(design.Root));
        Assert.Equal(["Welcome", "5"], [title.Properties["Text"], title.Properties["X"]]);
        // Clipboard text that is not a copied node list pastes nothing.
        Assert.Empty(editor.Paste(design, design.Root, "{\"marker\":\"other\"}"));
    }

    [Fact]
    public void Library_saves_lists_and_loads_designs_of_a_project()
    {
        var project = Directory.CreateTempSubdirectory().FullName;
        var library = new DesignLibraryService();
        var design = Sample("React");

        var saved = library.Save(project, design);
        library.Save(project, new DesignDocument { Name = "About" });
        // A folder whose design.json is not valid JSON must be skipped by List rather than fail
        // it.
        Directory.CreateDirectory(Path.Combine(project, "designs", "broken"));
        File.WriteAllText(Path.Combine(project, "designs", "broken", "design.json"), "{ not json");
        var loaded = library.Load(project, design.Id)!;

        // Listed by name, so "About" comes before "Login form".
        Assert.Equal(["About", "Login form"], library.List(project).Select(r => r.Name));
        Assert.Equal(($"designs/{design.Id}", "React"), (saved.Path, saved.Framework));
        AssertSameTree(design.Root, loaded.Root);
        Assert.Null(library.Load(project, "missing"));
        // A project with no designs folder yields an empty list.
        Assert.Empty(library.List(Path.Combine(project, "nowhere")));
    }

    /// <summary>
    /// Builds a zip holding a widget.json manifest and a bundle/knob.js file, as a widget package.
    /// </summary>
    private static string WritePackage(string folder, string file, object manifest)
    {
        var path = Path.Combine(folder, file);
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        using (var writer = new StreamWriter(zip.CreateEntry("widget.json").Open()))
            writer.Write(JsonSerializer.Serialize(manifest));
        using (var writer = new StreamWriter(zip.CreateEntry("bundle/knob.js").Open()))
            writer.Write("export const knob = 1;");
        return path;
    }

    [Fact]
    public void Widget_packages_are_validated_installed_into_the_catalog_and_uninstalled()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var catalog = new WidgetCatalog();
        var sdk = new WidgetSdkService(catalog) { InstallDirectory = Path.Combine(folder, "installed") };
        // A valid package except that the required Unit enum has no default, which becomes a
        // warning rather than an error.
        WritePackage(folder, "knob.axwidget", new
        {
            id = "acme.knob", type = "Knob", displayName = "Knob", category = "Charts", version = "1.2.0", avaloniaControl = "ProgressBar",
            properties = new object[] { new { name = "Value", type = "int", defaultValue = "40" }, new { name = "Unit", type = "enum", isRequired = true, allowedValues = new[] { "%", "°" } } },
        });
        // Validate counts six errors and one warning in this manifest, which reuses the built-in
        // type Button.
        WritePackage(folder, "bad.axwidget", new
        {
            type = "Button", version = "next",
            properties = new object[] { new { name = "Mode", type = "enum", defaultValue = "x", allowedValues = new[] { "a" } }, new { name = "Mode", type = "blob" } },
        });
        // Not a zip, so LoadFromFolder loads nothing from it.
        File.WriteAllText(Path.Combine(folder, "junk.axwidget"), "not a zip");

        var bad = sdk.LoadPackage(Path.Combine(folder, "bad.axwidget"));
        var verdict = sdk.Validate(bad);
        // Only the valid knob package ends up installed; the bad one and the junk file do not.
        var installed = sdk.LoadFromFolder(folder);

        Assert.Equal(6, verdict.Errors.Count);
        Assert.Single(verdict.Warnings);
        Assert.True(bad.HasErrors);
        var knob = Assert.Single(installed);
        Assert.Equal(("acme.knob", true), (knob.Id, knob.IsInstalled));
        // New Knob nodes take the manifest's default value "40".
        Assert.Equal("40", catalog.CreateNode("Knob").Properties["Value"]);
        Assert.True(File.Exists(Path.Combine(knob.BundleDirectory, "bundle", "knob.js")));
        Assert.Single(sdk.Packages);
        Assert.Contains("Unit", sdk.Validate(knob).Warnings.Single());

        var manifestOnly = Path.Combine(folder, "meter.json");
        // A bare manifest with no zip: its Id defaults to its Type, and it has no bundle
        // directory.
        File.WriteAllText(manifestOnly, "{\"type\":\"Meter\",\"displayName\":\"Meter\",\"htmlTag\":\"meter\"}");
        var meter = sdk.LoadPackage(manifestOnly);
        Assert.True(sdk.Install(meter).IsValid);
        Assert.Equal(("Meter", ""), (meter.Id, meter.BundleDirectory));

        // Uninstalling removes the widget from the catalog, from Packages and from the install
        // folder.
        sdk.Uninstall(knob);
        Assert.Null(catalog.Find("Knob"));
        Assert.Equal("Meter", sdk.Packages.Single().Type);
        Assert.False(Directory.Exists(Path.Combine(folder, "installed", "acme.knob")));
    }
}
