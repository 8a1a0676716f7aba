using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// Row template for the traffic log: time, source, destination, protocol and length.
    private static Control BuildTrafficRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("70,110,110,60,80"),
            Margin = new Thickness(0, 1, 0, 1)
        };

        row.Children.Add(TrafficCell(0, "LorlatoFontSize9", "LorlatoTextMuted",
            new ReflectionBinding("TimestampUtc") { StringFormat = "{0:HH:mm:ss.fff}" }));
        row.Children.Add(TrafficCell(1, "LorlatoFontSize10", "LorlatoTextPrimary", new ReflectionBinding("Source")));
        row.Children.Add(TrafficCell(2, "LorlatoFontSize10", "LorlatoTextPrimary", new ReflectionBinding("Destination")));

        var protocol = TrafficCell(3, "LorlatoFontSize10", "LorlatoCyan", new ReflectionBinding("Protocol"));
        protocol.FontWeight = FontWeight.SemiBold;
        row.Children.Add(protocol);

        row.Children.Add(TrafficCell(4, "LorlatoFontSize10", "LorlatoTextSecondary", new ReflectionBinding("Length")));
        return row;
    }

    /// Items panel for the traffic bar chart.
    private static Control BuildTrafficBarPanel()
    {
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 3
        };
    }

    /// One bar of the traffic chart; height comes from the item, tooltip shows its bytes.
    private static Control BuildTrafficBar()
    {
        var bar = new Border
        {
            Width = 12,
            CornerRadius = new CornerRadius(2, 2, 0, 0),
            VerticalAlignment = VerticalAlignment.Bottom
        };
        // Height is bound straight from the item, so the item must supply it in pixels; bottom
        // alignment makes bars grow upward from a shared baseline.
        bar.Bind(Layoutable.HeightProperty, new ReflectionBinding("Height"));
        BindResource(bar, Border.BackgroundProperty, "LorlatoCyan");
        bar.Bind(ToolTip.TipProperty, new ReflectionBinding("Bytes"));
        return bar;
    }

    private static TextBlock TrafficCell(int column, string fontSizeKey, string foregroundKey, BindingBase text)
    {
        var cell = new TextBlock();
        // The column index must match a definition in the row grid, 0 to 4.
        Grid.SetColumn(cell, column);
        BindResource(cell, TextBlock.FontSizeProperty, fontSizeKey);
        BindResource(cell, TextBlock.ForegroundProperty, foregroundKey);
        cell.Bind(TextBlock.TextProperty, text);
        return cell;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        // Follows the resource by key, so the property updates if the resource changes or the
        // control moves to a tree where the key resolves differently.
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif
}
