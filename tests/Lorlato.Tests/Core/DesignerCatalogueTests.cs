/*
 * Checks the designer's fixed catalogues: one adapter per target framework, each framework's
 * widget palette, and the hints it borrows from related frameworks. It also covers length
 * validation, the text rendering of terminal designs, whole-cell terminal sizes and the colour
 * palette generator with its panel. Most cases are theories that pair an input with the exact
 * result or error text expected.
 */
using Lorlato.Core.Models;
using Xunit;

namespace Lorlato.Tests.Core;

public class DesignerCatalogueTests
{
    [Fact]
    public void Every_framework_has_an_adapter_and_a_palette_of_its_own_family()
    {
        // For trims the name and falls back to Avalonia on an empty one, while IsKnown matches
        // case-sensitively, so "wpf" is not known.
        Assert.Equal(16, DesignerAdapters.All.Count);
        Assert.Equal("WPF", DesignerAdapters.For(" WPF ")!.Framework);
        Assert.Equal("Avalonia", DesignerAdapters.For("")!.Framework);
        Assert.False(DesignerAdapters.IsKnown("wpf"));

        var flutter = DesignerToolbox.For("Flutter").Select(w => w.Type).ToList();
        Assert.Contains("TabBar", flutter);
        Assert.Contains("Table", flutter);
        Assert.DoesNotContain("Div", flutter);
        Assert.DoesNotContain("MenuBar", flutter);
        // Every widget in the Terminal.Gui palette has a type that starts with "Tui".
        Assert.All(DesignerToolbox.For("Terminal.Gui"), w => Assert.StartsWith("Tui", w.Type));
        Assert.Contains(DesignerToolbox.For("MAUI"), w => w.Type == "MenuBar");
        // The icon lookup gives the same icon whatever the case of the type name, whether or not a
        // category is passed.
        Assert.Equal(WidgetDefinition.WidgetIconFor("Button", null), WidgetDefinition.WidgetIconFor("BUTTON", "Input"));
    }

    /// <summary>
    /// With the px unit, "12 px" (with a space) and a percentage both pass. With no unit, "auto"
    /// passes but "50%" does not. The error for an unknown word mentions px only when the adapter
    /// has that unit.
    /// </summary>
    [Theory]
    [InlineData("12 px", "px", null)]
    [InlineData("50%", "px", null)]
    [InlineData("auto", "", null)]
    [InlineData("-3px", "px", "A size cannot be negative.")]
    [InlineData("50%", "", "\"50%\" is not a size. Use a number, or Auto.")]
    [InlineData("abc", "px", "\"abc\" is not a size. Use a number, optionally with px, or Auto.")]
    public void Lengths_accept_numbers_with_the_adapters_unit_and_refuse_the_rest(string value, string unit, string? error) =>
        Assert.Equal(error, DesignerAdapters.ValidateLength(value, unit));

    /// <summary>
    /// WPF has no Div and borrows the Border hint; Flutter's Div hint is "div"; an unknown type
    /// gives an empty string rather than null.
    /// </summary>
    [Theory]
    [InlineData("WPF", "Div", "Border")]
    [InlineData("Flutter", "Div", "div")]
    [InlineData("React", "Anchor", "a")]
    [InlineData("WPF", "NoSuchWidget", "")]
    public void Toolbox_hints_fall_back_to_a_related_framework(string framework, string type, string hint) =>
        Assert.Equal(hint, DesignerToolbox.HintFor(framework, type));

    [Fact]
    public void A_terminal_design_renders_as_boxed_text_cut_to_the_screen()
    {
        // The window is 12 columns by 4 rows, and the button inside it is drawn at its top-left.
        var doc = new DesignDocument { TargetFramework = "Terminal.Gui" };
        var window = new DesignNode { Type = "TuiWindow" };
        window.SetProperty("Title", "Main");
        window.SetProperty("Width", "12");
        window.SetProperty("Height", "4");
        var button = new DesignNode { Type = "TuiButton" };
        button.SetProperty("Text", "OK");
        window.Children.Add(button);
        doc.InsertNode(window);

        // The border takes two of the 12 columns, leaving 10 inside; the title is set into the top
        // border and "OK" is padded with spaces to the inner width.
        Assert.Equal("┌ Main ────┐\n│OK        │\n│          │\n└──────────┘", TerminalGridRenderer.Render(doc));
        // A 2-row screen cuts the output to its first two lines, and the 4-row window overflows 3
        // rows but fits in 4.
        Assert.Equal(2, TerminalGridRenderer.Render(doc, 80, 2).Split('\n').Length);
        Assert.True(TerminalGridRenderer.OverflowsHeight(doc, 3));
        Assert.False(TerminalGridRenderer.OverflowsHeight(doc, 4));
        // An empty document renders as a hint line instead of an empty grid.
        Assert.Equal("(empty design — drag a widget from the palette)", TerminalGridRenderer.Render(new DesignDocument()));
    }

    /// <summary>
    /// A leading whole number is read even when words follow it (" 7 cells" gives 7), while "fill",
    /// "3em" and "-" fall back to the given default.
    /// </summary>
    [Theory]
    [InlineData("12", 5, 12)]
    [InlineData(" 7 cells", 5, 7)]
    [InlineData("fill", 5, 5)]
    [InlineData("3em", 5, 5)]
    [InlineData("-", 5, 5)]
    public void Terminal_sizes_read_whole_cells_and_fall_back_otherwise(string value, int fallback, int cells) =>
        Assert.Equal(cells, TerminalCellMetrics.Cell(value, fallback));

    [Fact]
    public void A_palette_is_built_around_its_seed_and_blends_through_oklab()
    {
        // The three-digit "#36c" expands to #3366CC. The monochromatic ramp has five colours with
        // the seed in the middle, named "base".
        var ramp = PaletteGenerator.Generate("#36c", PaletteKind.Monochromatic);

        Assert.Equal(["base-1", "base-2", "base", "base-4", "base-5"], ramp.Select(c => c.Role));
        Assert.Equal("#3366CC", ramp[2].Hex);
        // A complementary palette lists the seed first and then one colour. A five-digit hex that
        // cannot be parsed gives a single grey.
        Assert.Equal(["#FF0000", "#0DF2F2"], PaletteGenerator.Generate("FF0000", PaletteKind.Complementary).Select(c => c.Hex));
        Assert.Equal("#888888", Assert.Single(PaletteGenerator.Generate("#12345", PaletteKind.Triadic)).Hex);
        // Blend clamps its amount to 0..1, so −1 gives the first colour and 2 the second, and with
        // an empty first colour it gives the second.
        Assert.Equal(("#000000", "#FFFFFF", "#FFFFFF"), (PaletteGenerator.Blend("#000", "#fff", -1), PaletteGenerator.Blend("#000", "#fff", 2), PaletteGenerator.Blend("", "#fff", 0.5)));
        Assert.Equal(((byte)255, (byte)0, (byte)0), PaletteGenerator.TryParse(" #f00 "));

        // Opening with text that is not a colour leaves the panel closed. A valid seed fills five
        // tint colours, and Find matches hex text whatever its case.
        var panel = new DesignPalettePanel { Kind = "tints" };
        panel.Open("nope");
        Assert.False(panel.IsOpen);
        panel.Open("#3366CC");
        Assert.Equal(5, panel.Colours.Count);
        Assert.Equal("tint-1", panel.Find(panel.Colours[0].Hex.ToLowerInvariant())!.Role);
        Assert.NotEmpty(panel.BlendResult);
    }
}
