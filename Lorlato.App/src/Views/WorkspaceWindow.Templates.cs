using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow
{
    /// <summary>
    /// Builds a three-column row bound by name to StatusColor, Name and StatusText on its data
    /// context; the name column takes the leftover width.
    /// </summary>
    private static Control BuildStatusIndicatorRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 2, 0, 2)
        };

        var indicator = new Ellipse
        {
            Width = 8,
            Height = 8,
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(indicator, 0);
        // Reflection bindings resolve by name at runtime, so a renamed property leaves the slot
        // empty instead of failing the build.
        indicator.Bind(Shape.FillProperty, new ReflectionBinding("StatusColor"));
        row.Children.Add(indicator);

        var name = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(name, 1);
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        BindResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(name, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        row.Children.Add(name);

        var status = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(status, 2);
        status.Bind(TextBlock.TextProperty, new ReflectionBinding("StatusText"));
        BindResource(status, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(status, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        row.Children.Add(status);

        return row;
    }

    /// <summary>
    /// Builds a single label bound to DisplayText on its data context.
    /// </summary>
    private static Control BuildDisplayTextItem()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayText"));
        BindResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(text, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        return text;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// Binds to the resource observable rather than reading once, so the value follows later
    /// changes to that resource key.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif
}
