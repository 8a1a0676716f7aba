using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Styling;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    // ── Design-system editor templates ─────────────────────────────────────

    /// <summary>Item template for a design-system property row.</summary>
    private IDataTemplate DesignPropertyRowTemplate =>
        new FuncDataTemplate<object>((_, _) => BuildDesignPropertyRow());

    /// <summary>Items panel for the palette: chips wrap onto new lines.</summary>
    private static ITemplate<Panel?> PaletteItemsPanelTemplate =>
        new FuncTemplate<Panel?>(() => new WrapPanel());

    /// <summary>Item template for a palette colour chip.</summary>
    private IDataTemplate PaletteColourTemplate =>
        new FuncDataTemplate<object>((_, _) => BuildPaletteColourChip());

    /// <summary>
    /// One property row: the key as a caption, then a colour swatch (only
    /// for colour properties) beside the editable value.
    /// </summary>
    private Control BuildDesignPropertyRow()
    {
        var row = new StackPanel
        {
            Spacing = 3,
            Margin = new Thickness(0, 0, 0, 8),
        };

        var caption = new TextBlock();
        caption.Bind(TextBlock.TextProperty, new ReflectionBinding("Key"));
        BindResource(caption, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(caption, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        row.Children.Add(caption);

        var line = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };

        var swatch = new Border
        {
            Width = 26,
            Height = 24,
            CornerRadius = new CornerRadius(4),
            BorderThickness = new Thickness(1),
            Cursor = new Cursor(StandardCursorType.Hand),
            Margin = new Thickness(0, 0, 6, 0),
        };
        Grid.SetColumn(swatch, 0);
        // ReflectionBinding resolves "SwatchHex" on the row's data context at runtime; a string
        // value only becomes a brush through Avalonia's value conversion, so a string that fails
        // to convert, an empty colour among them, leaves the swatch transparent and still clickable.
        swatch.Bind(Border.BackgroundProperty, new ReflectionBinding("SwatchHex") { FallbackValue = Brushes.Transparent });
        BindResource(swatch, Border.BorderBrushProperty, "LorlatoBorder");
        // The swatch stays in column 0 even when hidden; with an Auto column it then takes no
        // width, so non-colour values start at the left edge.
        swatch.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsColor"));
        swatch.PointerPressed += OnDesignSwatchClicked;
        // Local styles on the swatch itself: the base style dims it to 0.85 and the pointer-over
        // style restores full opacity as hover feedback.
        swatch.Styles.Add(new Style(x => x.OfType<Border>())
        {
            Setters = { new Setter(Visual.OpacityProperty, 0.85) },
        });
        // Declared after the base style so that, when both match, this setter wins.
        swatch.Styles.Add(new Style(x => x.OfType<Border>().Class(":pointerover"))
        {
            Setters = { new Setter(Visual.OpacityProperty, 1d) },
        });
        line.Children.Add(swatch);

        var value = new TextBox
        {
            Padding = new Thickness(8, 5, 8, 5),
            CornerRadius = new CornerRadius(4),
        };
        Grid.SetColumn(value, 1);
        // TwoWay so edits flow back to the row's Value; a TextBox text binding pushes on each
        // change unless told otherwise, and LostFocus below acts on the committed text.
        value.Bind(TextBox.TextProperty,
            new ReflectionBinding("Value") { Mode = BindingMode.TwoWay });
        BindResource(value, TextBox.BackgroundProperty, "LorlatoBgInput");
        BindResource(value, TextBox.BorderBrushProperty, "LorlatoBorder");
        BindResource(value, TextBox.FontSizeProperty, "LorlatoFontSize11");
        // Handled on focus loss so a value is acted on once per edit, not per keystroke.
        value.LostFocus += OnDesignPropertyLostFocus;
        line.Children.Add(value);

        row.Children.Add(line);
        return row;
    }

    /// <summary>
    /// One palette chip: filled with the colour, clickable, with the hex
    /// value and role in its tooltip.
    /// </summary>
    private Control BuildPaletteColourChip()
    {
        var chip = new Border
        {
            Width = 30,
            Height = 26,
            CornerRadius = new CornerRadius(3),
            Margin = new Thickness(0, 0, 4, 4),
            BorderThickness = new Thickness(1),
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        // Same brush conversion as the row swatch, here from "Hex".
        chip.Bind(Border.BackgroundProperty, new ReflectionBinding("Hex"));
        BindResource(chip, Border.BorderBrushProperty, "LorlatoBorder");
        chip.PointerPressed += OnPaletteColourClicked;

        var tip = new StackPanel { Spacing = 2 };

        var hex = new TextBlock();
        hex.Bind(TextBlock.TextProperty, new ReflectionBinding("Hex"));
        BindResource(hex, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        tip.Children.Add(hex);

        var role = new TextBlock();
        role.Bind(TextBlock.TextProperty, new ReflectionBinding("Role"));
        BindResource(role, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(role, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        tip.Children.Add(role);

        // The tooltip is a small panel so the hex value and role sit on separate lines with their
        // own sizes.
        ToolTip.SetTip(chip, tip);
        return chip;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem's BindResource, the copy that is built
    /// <summary>Binds a property to a theme resource that may change at runtime.</summary>
    private static void BindResource(Control target, AvaloniaProperty property, string key) =>
        target.Bind(property, target.GetResourceObservable(key));
#endif
}
