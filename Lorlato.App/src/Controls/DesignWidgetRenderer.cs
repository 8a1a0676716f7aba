/*
 * Turns a tree of DesignNode objects into live Avalonia controls. Build is the single entry point.
 * It switches on the node's Type string and hands the node to a type-specific builder. Container
 * builders call AddChildren, which calls Build again for each child, so the whole tree renders
 * recursively in child order. Every builder reads its settings through the Prop, Number and Brush
 * helpers, which turn missing, blank or unparsable property values into per-control fallbacks.
 * Type names the switch does not list still render, as a bordered box that holds their children.
 */
using System.Globalization;
using Avalonia.Controls;
using Lorlato.Core.Models;

namespace Lorlato.App.Controls;

/// <summary>
/// Holds no fields, so each Build call creates a new control tree and shares nothing with earlier
/// calls.
/// </summary>
public static class DesignWidgetRenderer
{
    /// <summary>
    /// The returned control is fully built, children included, because container builders recurse
    /// through AddChildren before returning. Several Type names share one builder, sometimes with
    /// different flags: Text, Heading, Paragraph, Label, MarkdownPreview and Tooltip all go to
    /// BuildText with different default sizes. The match is ordinal and case-sensitive, so "button"
    /// falls to the default arm.
    /// </summary>
    public static Control Build(DesignNode node)
    {
        // The discard arm sends unmatched types to BuildUnknown, which still renders the node's
        // children, so content nested under an unrecognised type stays visible.
        return node.Type switch
        {
            "StackPanel" => BuildStackPanel(node),
            "Grid" => BuildGrid(node),
            "Border" => BuildBorder(node),
            "Card" => BuildBorder(node, isCard: true),
            "ScrollViewer" => BuildScrollViewer(node),
            "Expander" => BuildExpander(node),
            "WrapPanel" => BuildWrapPanel(node),
            "SplitView" => BuildSplitView(node),

            // Typography
            "Text" => BuildText(node, 13),
            "Heading" => BuildText(node, 22, bold: true),
            "Paragraph" => BuildText(node, 13, wrap: true),
            "Label" => BuildText(node, 11, muted: true),
            "CodeSnippet" => BuildCode(node),
            "MarkdownPreview" => BuildText(node, 13, wrap: true),
            "Link" => BuildLink(node),

            // Inputs
            "Button" => BuildButton(node),
            "TextBox" => BuildTextBox(node),
            "PasswordBox" => BuildTextBox(node, password: true),
            "TextArea" => BuildTextBox(node, multiline: true),
            "CheckBox" => BuildCheckBox(node),
            "RadioGroup" => BuildRadioGroup(node),
            "ToggleSwitch" => BuildToggle(node),
            "Slider" => BuildSlider(node),
            "NumericStepper" => BuildNumericStepper(node),
            "SearchBox" => BuildTextBox(node, search: true),
            "Dropdown" or "ComboBox" or "AutoComplete" => BuildDropdown(node),
            "TagInput" => BuildTagInput(node),
            "DatePicker" => BuildDatePicker(node),
            "TimePicker" => BuildDatePicker(node, time: true),
            "ColorPicker" => BuildColourPicker(node),
            "FilePicker" => BuildFilePicker(node),
            "Rating" => BuildRating(node),

            // Rich content
            "Image" => BuildImage(node),
            "Icon" => BuildIcon(node),
            "Avatar" => BuildAvatar(node),
            "Chip" => BuildChip(node),
            "ProgressBar" => BuildProgress(node),
            "LoadingSpinner" => BuildSpinner(node),
            "Tooltip" => BuildText(node, 12),

            // Surfaces
            "Popover" or "ModalDialog" or "Drawer" => BuildBorder(node, isCard: true),
            "Toast" => BuildToast(node),
            "AlertBanner" => BuildAlertBanner(node),
            "Carousel" => BuildBorder(node, isCard: true),
            "MapEmbed" => BuildPlaceholder(node, "Map"),

            // Lists / data
            "ListView" or "TreeView" => BuildList(node),
            "DataGrid" or "Table" => BuildDataGrid(node),
            "Timeline" => BuildList(node),
            "KanbanBoard" => BuildKanban(node),
            "Calendar" => BuildPlaceholder(node, "Calendar"),
            "Pagination" => BuildPagination(node),
            "Breadcrumb" => BuildBreadcrumb(node),

            // Charts
            "StatCard" => BuildStatCard(node),
            "LineChart" => BuildChart(node, "Line"),
            "BarChart" => BuildChart(node, "Bar"),
            "PieChart" => BuildChart(node, "Pie"),
            "Sparkline" => BuildChart(node, "Spark"),

            // Navigation / chrome
            "Tabs" => BuildTabs(node),
            "Accordion" => BuildExpander(node),
            "Toolbar" or "CommandBar" => BuildToolbar(node),
            "StatusBar" => BuildStatusBar(node),
            "Separator" => BuildSeparator(node),
            "Spacer" => new Border { Height = 12 },

            _ => BuildUnknown(node)
        };
    }

    private static Control BuildStackPanel(DesignNode node)
    {
        // Only the exact string "Horizontal" gives a horizontal panel; a missing value,
        // "horizontal" or any other text gives vertical. Spacing falls back to 8 when absent or
        // not a number.
        var panel = new StackPanel
        {
            Orientation = Prop(node, "Orientation") == "Horizontal"
                ? Avalonia.Layout.Orientation.Horizontal
                : Avalonia.Layout.Orientation.Vertical,
            Spacing = Number(node, "Spacing", 8)
        };
        AddChildren(panel.Children, node);
        return panel;
    }

    private static Control BuildWrapPanel(DesignNode node)
    {
        // Reads no node properties; it only lays out the node's children in wrap order.
        var panel = new WrapPanel();
        AddChildren(panel.Children, node);
        return panel;
    }

    private static Control BuildGrid(DesignNode node)
    {
        // The cast truncates and Math.Max keeps at least one column, so "0", "-3" or "0.5" all
        // give one column and the modulo and division below never divide by zero.
        int columns = Math.Max(1, (int)Number(node, "Columns", 2));
        var grid = new Grid();
        for (int index = 0; index < columns; index++)
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        // Children fill the grid row by row. With 2 columns, child 3 goes to column 3 % 2 = 1 and
        // row 3 / 2 = 1.
        for (int index = 0; index < node.Children.Count; index++)
        {
            Control child = Build(node.Children[index]);
            Grid.SetColumn(child, index % columns);
            Grid.SetRow(child, index / columns);
            grid.Children.Add(child);
        }
        // Ceiling division gives the number of rows needed. For 5 children in 2 columns, (5 + 1) /
        // 2 = 3 rows. With no children it still adds one row because of Math.Max.
        int rows = Math.Max(1, (node.Children.Count + columns - 1) / columns);
        while (grid.RowDefinitions.Count < rows)
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        return grid;
    }

    /// <summary>
    /// Serves plain borders and several surface types (Card, Popover, ModalDialog, Drawer,
    /// Carousel) through the isCard flag, which switches the defaults rather than any node
    /// property.
    /// </summary>
    private static Control BuildBorder(DesignNode node, bool isCard = false)
    {
        // Children stack vertically inside the border; Spacing defaults to 6 here, not 8 as in a
        // plain StackPanel.
        var inner = new StackPanel { Spacing = Number(node, "Spacing", 6) };
        AddChildren(inner.Children, node);
        // A plain border has no default background (the null fallback makes Brush return null) and
        // a 1-pixel edge. A card gets a default fill, no edge, a shadow, and larger corner and
        // padding defaults of 10 and 16 instead of 8 and 12. Node properties override every
        // default except the thickness and the shadow.
        var border = new Border
        {
            Background = Brush(node, "Background", isCard ? "#1B1C1F" : null),
            BorderBrush = Brush(node, "BorderBrush", "#2A2B30"),
            BorderThickness = new Avalonia.Thickness(isCard ? 0 : 1),
            CornerRadius = new Avalonia.CornerRadius(Number(node, "CornerRadius", isCard ? 10 : 8)),
            Padding = new Avalonia.Thickness(Number(node, "Padding", isCard ? 16 : 12)),
            BoxShadow = isCard
                ? Avalonia.Media.BoxShadows.Parse("0 2 10 0 #40000000")
                : default,
            Child = inner
        };
        return border;
    }

    private static Control BuildScrollViewer(DesignNode node)
    {
        // The scroll area always stacks children vertically with fixed spacing. MaxHeight defaults
        // to 180, so taller content scrolls rather than growing the preview.
        var inner = new StackPanel { Spacing = 6 };
        AddChildren(inner.Children, node);
        return new ScrollViewer { Content = inner, MaxHeight = Number(node, "MaxHeight", 180) };
    }

    private static Control BuildExpander(DesignNode node)
    {
        var content = new StackPanel { Spacing = 6 };
        AddChildren(content.Children, node);
        // The header uses the node's Header property, else the node's Name. The expander starts
        // open unless IsExpanded is exactly "False"; "false" or "0" still leave it open.
        return new Expander
        {
            Header = Prop(node, "Header") ?? node.Name,
            Content = content,
            IsExpanded = Prop(node, "IsExpanded") != "False"
        };
    }

    private static Control BuildSplitView(DesignNode node)
    {
        // Three columns: two equal star columns split the width, with a fixed 4-pixel gap column
        // between them.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,4,*") };
        var left = new StackPanel { Spacing = 6 };
        var right = new StackPanel { Spacing = 6 };
        // Only the first child goes into the left stack; every later child is appended to the
        // right stack, which is placed in column 2 past the gap.
        for (int index = 0; index < node.Children.Count; index++)
        {
            var child = Build(node.Children[index]);
            if (index == 0)
            {
                Grid.SetColumn(child, 0);
                left.Children.Add(child);
            }
            else
            {
                Grid.SetColumn(right, 2);
                right.Children.Add(child);
            }
        }
        // Both stacks are added even when empty, so a split view with no children still takes up
        // its layout.
        grid.Children.Add(left);
        grid.Children.Add(right);
        return grid;
    }

    /// <summary>
    /// Shared by the typography types. The caller fixes the default font size and can force bold,
    /// wrapping or the muted default colour. The node's own FontSize, Foreground, FontWeight and
    /// TextWrapping properties can still add to or override those defaults.
    /// </summary>
    private static Control BuildText(DesignNode node, double defaultSize, bool bold = false, bool wrap = false, bool muted = false)
    {
        // The displayed text tries Text, then Content, then falls back to the node's Name, so an
        // unconfigured text node shows its own name. Wrapping is on when the caller forces it or
        // when TextWrapping is exactly "Wrap".
        var text = new TextBlock
        {
            Text = Prop(node, "Text") ?? Prop(node, "Content") ?? node.Name,
            FontSize = Number(node, "FontSize", defaultSize),
            TextWrapping = wrap || Prop(node, "TextWrapping") == "Wrap"
                ? Avalonia.Media.TextWrapping.Wrap
                : Avalonia.Media.TextWrapping.NoWrap,
            Foreground = Brush(node, "Foreground", muted ? "#8B949E" : "#E6E9EF")
        };
        // Bold is applied only after construction, so a node without bold and without FontWeight
        // "Bold" keeps the control's default weight.
        if (bold || Prop(node, "FontWeight") == "Bold")
            text.FontWeight = Avalonia.Media.FontWeight.Bold;
        // Only the literal value "Monospace" switches the font; any other FontFamily value is
        // ignored, not passed through.
        if (Prop(node, "FontFamily") == "Monospace")
            text.FontFamily = new Avalonia.Media.FontFamily("Consolas, Menlo, monospace");
        return text;
    }

    /// <summary>
    /// Shows a single unwrapped block of monospaced text with a fixed text colour; only Text,
    /// FontSize and Background come from the node.
    /// </summary>
    private static Control BuildCode(DesignNode node)
    {
        return new Border
        {
            Background = Brush(node, "Background", "#0D1117"),
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(12, 10),
            Child = new TextBlock
            {
                Text = Prop(node, "Text") ?? "// code",
                FontFamily = new Avalonia.Media.FontFamily("Consolas, Menlo, monospace"),
                FontSize = Number(node, "FontSize", 12),
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#79C0FF")),
                TextWrapping = Avalonia.Media.TextWrapping.NoWrap
            }
        };
    }

    /// <summary>
    /// Renders only underlined, coloured text. No click or navigation handling is attached, so it
    /// looks like a link in the preview but does nothing.
    /// </summary>
    private static Control BuildLink(DesignNode node)
    {
        return new TextBlock
        {
            Text = Prop(node, "Text") ?? "Link",
            FontSize = Number(node, "FontSize", 13),
            Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#58A6FF")),
            TextDecorations = Avalonia.Media.TextDecorations.Underline
        };
    }

    /// <summary>
    /// Label lookup follows the same Text, Content, Name order as BuildText. Left alignment makes
    /// the button size to its content instead of stretching across a vertical parent.
    /// </summary>
    private static Control BuildButton(DesignNode node)
    {
        return new Button
        {
            Content = Prop(node, "Text") ?? Prop(node, "Content") ?? node.Name,
            Background = Brush(node, "Background", "#21262D"),
            Foreground = Brush(node, "Foreground", "#E6E9EF"),
            BorderBrush = Brush(node, "BorderBrush", "#30363D"),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(14, 7),
            FontSize = Number(node, "FontSize", 12),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left
        };
    }

    /// <summary>
    /// One builder covers TextBox, PasswordBox, TextArea and SearchBox through the three flags.
    /// </summary>
    private static Control BuildTextBox(DesignNode node, bool password = false, bool multiline = false, bool search = false)
    {
        // A password box always starts empty and ignores any Text property. A PasswordChar of '\0'
        // leaves other boxes unmasked. Only multiline boxes read Height (default 90) and wrap; all
        // others are fixed at 32. A SearchBox without a Placeholder shows a search hint, and other
        // boxes show none.
        return new TextBox
        {
            Text = password ? string.Empty : Prop(node, "Text") ?? string.Empty,
            PasswordChar = password ? '●' : '\0',
            AcceptsReturn = multiline,
            Height = multiline ? Number(node, "Height", 90) : 32,
            PlaceholderText = Prop(node, "Placeholder") ?? (search ? "Search..." : string.Empty),
            FontSize = Number(node, "FontSize", 12),
            Padding = new Avalonia.Thickness(8, 6),
            CornerRadius = new Avalonia.CornerRadius(6),
            Background = Brush(node, "Background", "#0D1117"),
            BorderBrush = Brush(node, "BorderBrush", "#30363D"),
            BorderThickness = new Avalonia.Thickness(1),
            TextWrapping = multiline ? Avalonia.Media.TextWrapping.Wrap : Avalonia.Media.TextWrapping.NoWrap
        };
    }

    private static Control BuildCheckBox(DesignNode node)
    {
        // IsChecked is true only for the exact string "True"; "true" or "1" leave the box
        // unchecked.
        return new CheckBox
        {
            Content = Prop(node, "Text") ?? "Check box",
            IsChecked = Prop(node, "IsChecked") == "True",
            FontSize = Number(node, "FontSize", 12),
            Foreground = Brush(node, "Foreground", "#E6E9EF")
        };
    }

    private static Control BuildRadioGroup(DesignNode node)
    {
        // Options come from one comma-separated property. With RemoveEmptyEntries and TrimEntries,
        // " A, ,B " yields "A" and "B". A value made only of commas yields no radio buttons at
        // all, while a missing or blank value uses the three sample options.
        var panel = new StackPanel { Spacing = 6 };
        // Avalonia treats radio buttons with the same GroupName as one exclusive group, so using
        // the node's Name groups this node's buttons together. Two RadioGroup nodes with the same
        // Name would share one group.
        string groupName = node.Name;
        var options = (Prop(node, "Options") ?? "Option 1,Option 2,Option 3")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (string option in options)
        {
            panel.Children.Add(new RadioButton
            {
                GroupName = groupName,
                Content = option,
                FontSize = Number(node, "FontSize", 12),
                Foreground = Brush(node, "Foreground", "#E6E9EF")
            });
        }
        return panel;
    }

    private static Control BuildToggle(DesignNode node)
    {
        // The on and off captions come from OnText and OffText, and the switch starts on only for
        // IsChecked exactly "True".
        return new ToggleSwitch
        {
            IsChecked = Prop(node, "IsChecked") == "True",
            OnContent = Prop(node, "OnText") ?? "On",
            OffContent = Prop(node, "OffText") ?? "Off",
            FontSize = Number(node, "FontSize", 12)
        };
    }

    private static Control BuildSlider(DesignNode node)
    {
        // Value defaults to the midpoint of the range, so the defaults give 50, and Minimum 10
        // with Maximum 20 gives 15. No clamping happens here; an explicit Value is passed to the
        // slider as given.
        double min = Number(node, "Minimum", 0);
        double max = Number(node, "Maximum", 100);
        double value = Number(node, "Value", (min + max) / 2);
        return new Slider
        {
            Minimum = min,
            Maximum = max,
            Value = value,
            Width = Number(node, "Width", 200),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left
        };
    }

    private static Control BuildNumericStepper(DesignNode node)
    {
        // Lays out a minus button, a 60-pixel value box and a plus button in three columns. The
        // buttons have no handlers, so the value changes only by typing into the box.
        var panel = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,60,Auto"),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left
        };
        var minus = new Button { Content = "-", Width = 28, Height = 28 };
        var value = new TextBox { Text = Prop(node, "Value") ?? "0", Margin = new Avalonia.Thickness(4, 0), HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Center };
        var plus = new Button { Content = "+", Width = 28, Height = 28 };
        Grid.SetColumn(minus, 0);
        Grid.SetColumn(value, 1);
        Grid.SetColumn(plus, 2);
        panel.Children.Add(minus);
        panel.Children.Add(value);
        panel.Children.Add(plus);
        return panel;
    }

    /// <summary>
    /// Shared by Dropdown, ComboBox and AutoComplete. Options are parsed exactly as in
    /// BuildRadioGroup.
    /// </summary>
    private static Control BuildDropdown(DesignNode node)
    {
        var combo = new ComboBox
        {
            Width = Number(node, "Width", 200),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            FontSize = Number(node, "FontSize", 12),
            PlaceholderText = Prop(node, "Placeholder") ?? "Choose..."
        };
        var options = (Prop(node, "Options") ?? "Option 1,Option 2,Option 3")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (string option in options)
            combo.Items.Add(option);
        // The first option is preselected when one exists. With an empty list the index stays
        // unset and the placeholder shows instead.
        if (combo.ItemCount > 0)
            combo.SelectedIndex = 0;
        return combo;
    }

    private static Control BuildTagInput(DesignNode node)
    {
        // Each tag becomes a chip via BuildChipLabel, followed by one trailing text box, so the
        // wrap panel flows chips and input together.
        var panel = new WrapPanel();
        var tags = (Prop(node, "Tags") ?? "design,ui")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (string tag in tags)
            panel.Children.Add(BuildChipLabel(tag));
        panel.Children.Add(new TextBox { PlaceholderText = "Add tag...", Width = 100, FontSize = 11 });
        return panel;
    }

    /// <summary>
    /// Shared by TagInput and Chip. The right margin of 6 spaces neighbouring chips apart in a wrap
    /// panel, and every chip uses the same fixed colours and font size.
    /// </summary>
    private static Control BuildChipLabel(string text)
    {
        return new Border
        {
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#21262D")),
            CornerRadius = new Avalonia.CornerRadius(10),
            Padding = new Avalonia.Thickness(10, 3),
            Margin = new Avalonia.Thickness(0, 0, 6, 0),
            Child = new TextBlock { Text = text, FontSize = 11, Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#E6E9EF")) }
        };
    }

    /// <summary>
    /// Date and time pickers are rendered as plain text boxes showing Value. Without a Value, the
    /// time variant shows "12:00" and the date variant shows a fixed default date. No parsing or
    /// validation takes place.
    /// </summary>
    private static Control BuildDatePicker(DesignNode node, bool time = false)
    {
        string value = Prop(node, "Value") ?? (time ? "12:00" : "2026-01-01");
        return new TextBox
        {
            Text = value,
            Width = Number(node, "Width", 140),
            FontSize = 12,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(8, 6)
        };
    }

    private static Control BuildColourPicker(DesignNode node)
    {
        // The text box shows the raw Value string.
        string colour = Prop(node, "Value") ?? "#58A6FF";
        var panel = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,8,*"),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left
        };
        // The swatch reads the same Value key through Brush, so an unparsable value such as
        // "blue-ish" still shows in the text box while the swatch falls back to the default
        // colour.
        var swatch = new Border
        {
            Width = 28,
            Height = 28,
            CornerRadius = new Avalonia.CornerRadius(6),
            Background = Brush(node, "Value", "#58A6FF"),
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#30363D")),
            BorderThickness = new Avalonia.Thickness(1)
        };
        var text = new TextBox { Text = colour, FontSize = 12, Width = 110 };
        Grid.SetColumn(swatch, 0);
        Grid.SetColumn(text, 2);
        panel.Children.Add(swatch);
        panel.Children.Add(text);
        return panel;
    }

    private static Control BuildFilePicker(DesignNode node)
    {
        // A text box showing Value (or a no-file message) beside a Browse button. The button has
        // no handler, so no file dialog opens.
        var panel = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left
        };
        var text = new TextBox { Text = Prop(node, "Value") ?? "No file chosen", Width = 200, FontSize = 12 };
        var browse = new Button { Content = "Browse...", Margin = new Avalonia.Thickness(6, 0, 0, 0), FontSize = 12 };
        Grid.SetColumn(text, 0);
        Grid.SetColumn(browse, 1);
        panel.Children.Add(text);
        panel.Children.Add(browse);
        return panel;
    }

    private static Control BuildRating(DesignNode node)
    {
        // Max is truncated and kept at least 1. Value is truncated but not clamped, so Value 3.7
        // fills three stars, and a Value above Max fills all of them.
        int max = Math.Max(1, (int)Number(node, "Max", 5));
        int value = (int)Number(node, "Value", 4);
        var panel = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 2 };
        // One glyph per position: positions below Value get the filled star and the highlight
        // colour, and the rest get the outline star and the dim colour. With the defaults (Max 5,
        // Value 4), that gives four filled stars and one outline star.
        for (int index = 0; index < max; index++)
            panel.Children.Add(new TextBlock
            {
                Text = index < value ? "★" : "☆",
                FontSize = Number(node, "FontSize", 16),
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(index < value ? "#F5A524" : "#484F58"))
            });
        return panel;
    }

    private static Control BuildImage(DesignNode node)
    {
        // The image path comes from Source, else from Text.
        string? src = Prop(node, "Source") ?? Prop(node, "Text");
        // A real Image is built only when ChatContentParser.IsDisplayableImage accepts the path;
        // any other value, or none, falls through to the placeholder box.
        if (!string.IsNullOrWhiteSpace(src) && ChatContentParser.IsDisplayableImage(src))
        {
            // The loaded bitmap scales uniformly and is capped by Height (default 180), so large
            // images shrink to fit while keeping their aspect ratio.
            return new Image
            {
                Source = new Avalonia.Media.Imaging.Bitmap(src),
                Stretch = Avalonia.Media.Stretch.Uniform,
                MaxHeight = Number(node, "Height", 180),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left
            };
        }
        // The placeholder has a fixed Height, default 120, with a centred caption. The same Height
        // key therefore means a cap for real images and an exact size for the placeholder.
        return new Border
        {
            Height = Number(node, "Height", 120),
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#161B22")),
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#30363D")),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(6),
            Child = new TextBlock
            {
                Text = "Image",
                FontSize = 11,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#6E7681")),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            }
        };
    }

    private static Control BuildIcon(DesignNode node)
    {
        string glyph = Prop(node, "Glyph") ?? "◆";
        // Shows the Glyph property as plain text, so any character or short string can serve as
        // the icon.
        return new TextBlock
        {
            Text = glyph,
            FontSize = Number(node, "FontSize", 20),
            Foreground = Brush(node, "Foreground", "#58A6FF")
        };
    }

    private static Control BuildAvatar(DesignNode node)
    {
        // Size drives the whole avatar. The default 40 gives a corner radius of 20, which makes a
        // circle, and a font size of 40 / 2.6, about 15.4. Initials default to "AB".
        double size = Number(node, "Size", 40);
        string initials = Prop(node, "Initials") ?? "AB";
        return new Border
        {
            Width = size,
            Height = size,
            CornerRadius = new Avalonia.CornerRadius(size / 2),
            Background = Brush(node, "Background", "#1F6FEB"),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            Child = new TextBlock
            {
                Text = initials,
                FontSize = size / 2.6,
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
                Foreground = Avalonia.Media.Brushes.White,
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            }
        };
    }

    private static Control BuildChip(DesignNode node)
    {
        // Only the Text property is used; the chip's colours and size are fixed by BuildChipLabel.
        var text = Prop(node, "Text") ?? "Chip";
        return BuildChipLabel(text);
    }

    private static Control BuildProgress(DesignNode node)
    {
        // The minimum is fixed at 0, and Value defaults to 60 percent of Maximum, so the default
        // Maximum of 100 shows 60.
        double max = Number(node, "Maximum", 100);
        return new ProgressBar
        {
            Minimum = 0,
            Maximum = max,
            Value = Number(node, "Value", max * 0.6),
            Height = 8,
            Width = Number(node, "Width", 220),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left
        };
    }

    private static Control BuildSpinner(DesignNode node)
    {
        // An indeterminate thin bar stands in for a spinner; only Width is configurable.
        return new ProgressBar
        {
            IsIndeterminate = true,
            Width = Number(node, "Width", 120),
            Height = 4,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left
        };
    }

    private static Control BuildToast(DesignNode node)
    {
        // Renders a fixed-style notification box with a default message when Text is absent; it is
        // not shown as an overlay and never disappears on its own.
        return new Border
        {
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#21262D")),
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#30363D")),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(12, 8),
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            Child = new TextBlock
            {
                Text = Prop(node, "Text") ?? "Saved successfully",
                FontSize = 12,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#E6E9EF"))
            }
        };
    }

    private static Control BuildAlertBanner(DesignNode node)
    {
        // Unlike the toast, the banner wraps its text and stretches to the parent's width, because
        // it does not set left alignment.
        return new Border
        {
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#2D1B1B")),
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F85149")),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(12, 8),
            Child = new TextBlock
            {
                Text = Prop(node, "Text") ?? "Something needs your attention.",
                FontSize = 12,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFB4AC")),
                TextWrapping = Avalonia.Media.TextWrapping.Wrap
            }
        };
    }

    /// <summary>
    /// Stands in for content the renderer does not draw (Map and Calendar), showing a centred label
    /// in a box at least 110 pixels high.
    /// </summary>
    private static Control BuildPlaceholder(DesignNode node, string label)
    {
        var inner = new StackPanel { Spacing = 6 };
        AddChildren(inner.Children, node);
        return new Border
        {
            MinHeight = 110,
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#161B22")),
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#30363D")),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(6),
            Child = new TextBlock
            {
                Text = label,
                FontSize = 12,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#6E7681")),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            }
        };
    }

    /// <summary>
    /// Shared by ListView, TreeView and Timeline, which all render as a flat vertical list of the
    /// comma-separated Items. TreeView gets no nesting or indentation.
    /// </summary>
    private static Control BuildList(DesignNode node)
    {
        var panel = new StackPanel { Spacing = 2 };
        var items = (Prop(node, "Items") ?? "First item,Second item,Third item")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        foreach (string item in items)
        {
            panel.Children.Add(new Border
            {
                Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#161B22")),
                CornerRadius = new Avalonia.CornerRadius(4),
                Padding = new Avalonia.Thickness(10, 6),
                Child = new TextBlock
                {
                    Text = item,
                    FontSize = 12,
                    Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#E6E9EF"))
                }
            });
        }
        return panel;
    }

    /// <summary>
    /// Renders a static table with a header row and two placeholder rows, framed by a border.
    /// </summary>
    private static Control BuildDataGrid(DesignNode node)
    {
        var grid = new Grid();
        // The column count is clamped to at least one, as in BuildGrid; the default is 3.
        int columns = Math.Max(1, (int)Number(node, "Columns", 3));
        for (int index = 0; index < columns; index++)
            grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        // Headers are split without removing empty entries, so "A,,C" gives an empty middle header
        // after trimming. With 3 columns and Headers "A,B", the headers are "A", "B" and "Column
        // 3". Extra headers beyond the column count are ignored.
        string[] headers = Prop(node, "Headers")?.Split(',') ?? ["Name", "Status", "Updated"];
        for (int index = 0; index < columns; index++)
        {
            var header = new TextBlock
            {
                Text = index < headers.Length ? headers[index].Trim() : $"Column {index + 1}",
                FontSize = 11,
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#8B949E")),
                Margin = new Avalonia.Thickness(8, 4)
            };
            Grid.SetColumn(header, index);
            grid.Children.Add(header);
        }

        // Data cells go in rows 1 and 2, below the header in row 0, each holding a dash.
        for (int row = 0; row < 2; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                var cell = new TextBlock
                {
                    Text = "—",
                    FontSize = 11,
                    Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#E6E9EF")),
                    Margin = new Avalonia.Thickness(8, 4)
                };
                Grid.SetColumn(cell, column);
                Grid.SetRow(cell, row + 1);
                grid.Children.Add(cell);
            }
        }
        // Exactly three auto-height rows match the one header row and two data rows placed above.
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        return new Border
        {
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#30363D")),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(2),
            Child = grid
        };
    }

    private static Control BuildKanban(DesignNode node)
    {
        // Lanes sit in columns 0, 2 and 4 (index * 2), with the 8-pixel columns between them
        // acting as gaps.
        var panel = new Grid { ColumnDefinitions = new ColumnDefinitions("*,8,*,8,*") };
        // The lane titles and the single sample card in each lane are fixed; the node supplies no
        // data here.
        string[] lanes = ["To do", "Doing", "Done"];
        for (int index = 0; index < 3; index++)
        {
            var lane = new StackPanel { Spacing = 6 };
            lane.Children.Add(new TextBlock
            {
                Text = lanes[index],
                FontSize = 11,
                FontWeight = Avalonia.Media.FontWeight.SemiBold,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#8B949E"))
            });
            lane.Children.Add(new Border
            {
                Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#161B22")),
                CornerRadius = new Avalonia.CornerRadius(6),
                Padding = new Avalonia.Thickness(10, 8),
                MinHeight = 44,
                Child = new TextBlock
                {
                    Text = "Card",
                    FontSize = 11,
                    Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#E6E9EF"))
                }
            });
            Grid.SetColumn(lane, index * 2);
            panel.Children.Add(lane);
        }
        return panel;
    }

    private static Control BuildPagination(DesignNode node)
    {
        var panel = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 4 };
        // Always shows previous, pages 1 to 3 and next. Only page "1" takes its background from
        // ActiveBackground, so it appears selected; the buttons have no handlers.
        foreach (string label in (new[] { "‹", "1", "2", "3", "›" }))
        {
            panel.Children.Add(new Button
            {
                Content = label,
                Width = 30,
                Height = 28,
                Padding = new Avalonia.Thickness(0),
                FontSize = 12,
                Background = label == "1" ? Brush(node, "ActiveBackground", "#1F6FEB") : new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#21262D")),
                Foreground = Avalonia.Media.Brushes.White,
                CornerRadius = new Avalonia.CornerRadius(4)
            });
        }
        return panel;
    }

    private static Control BuildBreadcrumb(DesignNode node)
    {
        var panel = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 6 };
        // Items are parsed as in the other comma-separated lists.
        string[] items = (Prop(node, "Items") ?? "Home,Projects,Current")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        for (int index = 0; index < items.Length; index++)
        {
            // A slash separator goes before every item except the first, so three items produce
            // five text blocks.
            if (index > 0)
                panel.Children.Add(new TextBlock
                {
                    Text = "/",
                    FontSize = 11,
                    Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#6E7681"))
                });
            // Every item except the last gets the link colour, and the last one gets the normal
            // text colour, marking it as the current location.
            panel.Children.Add(new TextBlock
            {
                Text = items[index],
                FontSize = 11,
                Foreground = new Avalonia.Media.SolidColorBrush(
                    Avalonia.Media.Color.Parse(index == items.Length - 1 ? "#E6E9EF" : "#58A6FF"))
            });
        }
        return panel;
    }

    private static Control BuildStatCard(DesignNode node)
    {
        // Three stacked lines (label, large bold value, delta). Each comes from its own property,
        // with sample text when that property is absent.
        var panel = new StackPanel { Spacing = 2 };
        panel.Children.Add(new TextBlock
        {
            Text = Prop(node, "Label") ?? "Active users",
            FontSize = 11,
            Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#8B949E"))
        });
        panel.Children.Add(new TextBlock
        {
            Text = Prop(node, "Value") ?? "1,284",
            FontSize = 24,
            FontWeight = Avalonia.Media.FontWeight.Bold,
            Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#E6E9EF"))
        });
        panel.Children.Add(new TextBlock
        {
            Text = Prop(node, "Delta") ?? "+12% this week",
            FontSize = 11,
            Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#3FB950"))
        });
        return new Border
        {
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#1B1C1F")),
            CornerRadius = new Avalonia.CornerRadius(8),
            Padding = new Avalonia.Thickness(14),
            MinWidth = 160,
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            Child = panel
        };
    }

    /// <summary>
    /// Draws a fixed decorative sketch of the chart kind, not real data. Only Height comes from the
    /// node; every shape position is computed from the loop index and the canvas height.
    /// </summary>
    private static Control BuildChart(DesignNode node, string kind)
    {
        var canvas = new Avalonia.Controls.Canvas
        {
            Height = Number(node, "Height", 120),
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#0D1117")),
            ClipToBounds = true
        };
        var fill = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#58A6FF"));
        var accent = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#1F6FEB"));
        // Shapes are positioned from the canvas Height, default 120, while the horizontal layout
        // assumes a fixed width of 260. ClipToBounds hides any shape that falls outside the
        // canvas.
        double height = canvas.Height;
        double width = 260;

        switch (kind)
        {
            case "Bar":
                for (int index = 0; index < 7; index++)
                {
                    // The bar heights vary through a modulo pattern. Bar 3 is 20 + 39 % 70 = 59
                    // pixels high, and bar 6 is 20 + 78 % 70 = 28.
                    double barHeight = 20 + (index * 13 % 70);
                    var bar = new Border
                    {
                        Width = 22,
                        Height = barHeight,
                        Background = fill,
                        CornerRadius = new Avalonia.CornerRadius(3, 3, 0, 0)
                    };
                    // Bars start 12 pixels in and step 34 pixels, so bar 6 sits at 216. The top
                    // offset makes every bar rest 8 pixels above the bottom: at height 120, bar 3
                    // starts at 120 - 59 - 8 = 53.
                    Avalonia.Controls.Canvas.SetLeft(bar, 12 + index * 34);
                    Avalonia.Controls.Canvas.SetTop(bar, height - barHeight - 8);
                    canvas.Children.Add(bar);
                }
                break;
            case "Pie":
                // A ring stands in for the pie. At height 120 its diameter is 96 and its corner
                // radius is 48, which makes a circle, and the thick border forms the ring.
                var ring = new Border
                {
                    Width = height - 24,
                    Height = height - 24,
                    CornerRadius = new Avalonia.CornerRadius((height - 24) / 2),
                    BorderBrush = fill,
                    BorderThickness = new Avalonia.Thickness(16),
                    Background = Avalonia.Media.Brushes.Transparent
                };
                Avalonia.Controls.Canvas.SetLeft(ring, 16);
                Avalonia.Controls.Canvas.SetTop(ring, 12);
                canvas.Children.Add(ring);
                break;
            case "Spark":
                for (int index = 0; index < 16; index++)
                {
                    // Sixteen narrow bars cycle through heights 6 to 23. Bar 3 is 6 + 21 % 18 = 9
                    // pixels high, and every bar rests 6 pixels above the bottom.
                    double barHeight = 6 + (index * 7 % 18);
                    var bar = new Border { Width = 8, Height = barHeight, Background = fill, CornerRadius = new Avalonia.CornerRadius(2) };
                    Avalonia.Controls.Canvas.SetLeft(bar, 8 + index * 15);
                    Avalonia.Controls.Canvas.SetTop(bar, height - barHeight - 6);
                    canvas.Children.Add(bar);
                }
                break;
            default: // Line
                // Each point is a fraction of the canvas height used as the top offset, so smaller
                // fractions sit higher. At height 120, the first dot is 72 pixels down.
                double[] points = [0.6, 0.4, 0.7, 0.3, 0.5, 0.2, 0.35, 0.15];
                for (int index = 0; index < points.Length; index++)
                {
                    double y = height * points[index];
                    var dot = new Border
                    {
                        Width = 8,
                        Height = 8,
                        CornerRadius = new Avalonia.CornerRadius(4),
                        Background = index == points.Length - 1 ? fill : accent
                    };
                    // The dots spread evenly across the assumed width: the step is (260 - 32) / 7,
                    // about 32.6, so the last dot lands at 16 + 228 = 244. Only the last dot gets
                    // the lighter fill.
                    Avalonia.Controls.Canvas.SetLeft(dot, 16 + index * (width - 32) / (points.Length - 1));
                    Avalonia.Controls.Canvas.SetTop(dot, y);
                    canvas.Children.Add(dot);
                }
                break;
        }
        // The canvas is wrapped in a bordered frame that uses the same dark background as the
        // canvas.
        return new Border
        {
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#0D1117")),
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#30363D")),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(6),
            Child = canvas
        };
    }

    /// <summary>
    /// Renders a tab strip above a body holding all of the node's children. The strip is for
    /// display only, so every child shows no matter which tab looks selected.
    /// </summary>
    private static Control BuildTabs(DesignNode node)
    {
        var panel = new StackPanel { Spacing = 0 };
        var strip = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 2 };
        var items = (Prop(node, "Items") ?? "Overview,Details,History")
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        for (int index = 0; index < items.Length; index++)
        {
            // The first item is always drawn as active, with a highlighted bottom edge, background
            // and brighter text.
            bool active = index == 0;
            strip.Children.Add(new Border
            {
                Background = active ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#1B1C1F")) : Avalonia.Media.Brushes.Transparent,
                BorderBrush = active ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#58A6FF")) : Avalonia.Media.Brushes.Transparent,
                BorderThickness = new Avalonia.Thickness(0, 0, 0, 2),
                Padding = new Avalonia.Thickness(12, 7),
                Child = new TextBlock
                {
                    Text = items[index],
                    FontSize = 12,
                    Foreground = new Avalonia.Media.SolidColorBrush(
                        Avalonia.Media.Color.Parse(active ? "#E6E9EF" : "#8B949E"))
                }
            });
        }
        panel.Children.Add(strip);
        var body = new StackPanel { Spacing = 6, Margin = new Avalonia.Thickness(0, 8, 0, 0) };
        AddChildren(body.Children, node);
        panel.Children.Add(body);
        return panel;
    }

    private static Control BuildToolbar(DesignNode node)
    {
        var panel = new StackPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Spacing = 6 };
        // The three action buttons are fixed and have no handlers; the node's properties and
        // children are not used.
        string[] actions = ["New", "Open", "Save"];
        foreach (string action in actions)
        {
            panel.Children.Add(new Button
            {
                Content = action,
                FontSize = 11,
                Padding = new Avalonia.Thickness(10, 4),
                Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#21262D")),
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#E6E9EF")),
                CornerRadius = new Avalonia.CornerRadius(4)
            });
        }
        return panel;
    }

    private static Control BuildStatusBar(DesignNode node)
    {
        // Shows a single line of Text, or "Ready" when Text is absent, on a dark strip.
        return new Border
        {
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#161B22")),
            Padding = new Avalonia.Thickness(10, 5),
            Child = new TextBlock
            {
                Text = Prop(node, "Text") ?? "Ready",
                FontSize = 11,
                Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#8B949E"))
            }
        };
    }

    private static Control BuildSeparator(DesignNode node)
    {
        // A 1-pixel-high filled border with 8 pixels of space above and below acts as a horizontal
        // rule.
        return new Border
        {
            Height = 1,
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#30363D")),
            Margin = new Avalonia.Thickness(0, 8)
        };
    }

    /// <summary>
    /// Fallback for Type names the switch does not list. It draws a neutral frame and renders the
    /// children, so unknown containers still show their content.
    /// </summary>
    private static Control BuildUnknown(DesignNode node)
    {
        var panel = new StackPanel { Spacing = 6 };
        AddChildren(panel.Children, node);
        return new Border
        {
            BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#30363D")),
            BorderThickness = new Avalonia.Thickness(1),
            CornerRadius = new Avalonia.CornerRadius(6),
            Padding = new Avalonia.Thickness(10),
            Child = panel
        };
    }

    /// <summary>
    /// The global:: qualifier names Avalonia's Controls collection type, the type of a panel's
    /// Children. Children are built and added in their order in the node.
    /// </summary>
    private static void AddChildren(global::Avalonia.Controls.Controls target, DesignNode node)
    {
        // Each child goes back through Build, so the nesting depth of the control tree matches
        // that of the node tree.
        foreach (var child in node.Children)
            target.Add(Build(child));
    }

    /// <summary>
    /// Returns null for a null node and for a missing, empty or whitespace-only value. This lets
    /// callers chain fallbacks with ??, so a blank Text property still falls through to Content or
    /// Name.
    /// </summary>
    private static string? Prop(DesignNode node, string key)
    {
        if (node == null) return null;
        var value = node.GetProperty(key, "");
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    /// <summary>
    /// Parses with the invariant culture and NumberStyles.Float, so "12.5" and "1e2" parse while
    /// "12,5" or "1,000" fail and return the fallback. A missing value or a null node also returns
    /// the fallback. The result is not range-checked, so callers clamp it where they need to.
    /// </summary>
    private static double Number(DesignNode node, string key, double fallback)
    {
        return double.TryParse(node?.GetProperty(key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : fallback;
    }

    /// <summary>
    /// Resolves a colour string into a solid brush. The node's value wins over the fallback, and
    /// both missing returns null, which leaves that brush property unset.
    /// </summary>
    private static Avalonia.Media.IBrush? Brush(DesignNode node, string key, string? fallback)
    {
        string? value = Prop(node, key) ?? fallback;
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Color.Parse throws on text it cannot read, such as "banana". The catch then parses the
        // fallback instead, or returns null when no fallback exists.
        try { return new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(value)); }
        catch { return fallback != null ? new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse(fallback)) : null; }
    }
}
