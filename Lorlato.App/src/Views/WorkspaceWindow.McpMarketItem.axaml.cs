/*
 * Builds one marketplace card entirely in code. It shows an item's name, category badge,
 * description, tool count and transport type, followed by an Install button. Each text field is a
 * ReflectionBinding against the card's DataContext, so the control holds no item data itself.
 * Colors and font sizes are looked up by resource key through BindDynamicResource, so they follow
 * resource changes. The Install button calls a command on the enclosing window's DataContext and
 * passes the item as its parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Lorlato.App.ViewModels;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Takes no item argument; the bindings resolve against whatever DataContext the card receives
    /// or inherits once it is attached.
    /// </summary>
    private static Control BuildMcpMarketItem()
    {
        var card = new Border
        {
            Width = 252,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(0, 0, 8, 8)
        };
        BindDynamicResource(card, Border.BackgroundProperty, "LorlatoSurface1");
        BindDynamicResource(card, Border.BorderBrushProperty, "LorlatoBorder");

        var content = new StackPanel { Spacing = 4 };
        card.Child = content;

        // The name column takes the remaining width ("*") while the badge column sizes to its
        // content ("Auto"), which keeps the badge at the right edge.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        content.Children.Add(header);

        var name = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(name, 0);
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        BindDynamicResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindDynamicResource(name, TextBlock.ForegroundProperty, "LorlatoCyan");
        header.Children.Add(name);

        var categoryBadge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(4, 1, 4, 1)
        };
        Grid.SetColumn(categoryBadge, 1);
        BindDynamicResource(categoryBadge, Border.BackgroundProperty, "LorlatoSurface1");
        BindDynamicResource(categoryBadge, Border.BorderBrushProperty, "LorlatoBorder");
        header.Children.Add(categoryBadge);

        var category = new TextBlock();
        category.Bind(TextBlock.TextProperty, new ReflectionBinding("Category"));
        BindDynamicResource(category, TextBlock.FontSizeProperty, "LorlatoFontSize8");
        BindDynamicResource(category, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        categoryBadge.Child = category;

        // Wrapping combined with MaxHeight 42 limits the description to a fixed block; text that
        // overflows it is cut with an ellipsis.
        var description = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 42,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        description.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
        BindDynamicResource(description, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindDynamicResource(description, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        content.Children.Add(description);

        var details = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        content.Children.Add(details);

        var toolCount = new TextBlock();
        // StringFormat turns the raw count into a label, so a ToolCount of 5 displays as "5
        // tools".
        toolCount.Bind(TextBlock.TextProperty, new ReflectionBinding("ToolCount") { StringFormat = "{0} tools" });
        BindDynamicResource(toolCount, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindDynamicResource(toolCount, TextBlock.ForegroundProperty, "LorlatoNeonGreen");
        details.Children.Add(toolCount);

        var separator = new TextBlock { Text = "•" };
        BindDynamicResource(separator, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindDynamicResource(separator, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        details.Children.Add(separator);

        var transport = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        transport.Bind(TextBlock.TextProperty, new ReflectionBinding("TransportType"));
        BindDynamicResource(transport, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindDynamicResource(transport, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        details.Children.Add(transport);

        var install = new Button
        {
            Content = " Install",
            FontWeight = FontWeight.Bold,
            Padding = new Thickness(8, 4, 8, 4),
            CornerRadius = new CornerRadius(4),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        BindDynamicResource(install, Button.BackgroundProperty, "LorlatoCyan");
        BindDynamicResource(install, Button.ForegroundProperty, "LorlatoOnAccent");
        BindDynamicResource(install, Button.FontSizeProperty, "LorlatoFontSize10");
        // The card's own DataContext is the item, so the command is found by walking up to the
        // enclosing Window and reading its DataContext; without the RelativeSource, the path would
        // be looked up on the item instead.
        install.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.InstallMcpFromMarketCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // A binding with no path yields the DataContext itself, so the command receives the whole
        // item object rather than one of its properties.
        install.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        content.Children.Add(install);

        return card;
    }

    /// <summary>
    /// Binds the property to an observable of the resource value rather than reading it once. The
    /// value can then arrive after the control joins a tree that defines the key, and it updates
    /// whenever that resource changes.
    /// </summary>
    private static void BindDynamicResource(Control target, AvaloniaProperty property, string key)
    {
        target.Bind(property, target.GetResourceObservable(key));
    }
}
