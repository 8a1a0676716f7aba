using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// Binds to the resource as an observable so the value follows theme or resource changes
    /// instead of being read once.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string resourceKey)
    {
        control.Bind(property, control.GetResourceObservable(resourceKey));
    }
#endif

    /// <summary>
    /// All bindings here use reflection by name, so a renamed item property fails silently at
    /// runtime rather than at build time.
    /// </summary>
    private static Control CreateDebugLocationItem()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Margin = new Thickness(0.0, 2.0, 0.0, 2.0),
        };

        var dot = new Ellipse
        {
            Width = 8.0,
            Height = 8.0,
        };
        grid.Children.Add(dot);
        Grid.SetColumn(dot, 0);
        // The brush comes from the item, so each location decides its own status colour.
        dot.Bind(Shape.FillProperty, new ReflectionBinding("DotColor"));
        dot.Margin = new Thickness(0.0, 0.0, 8.0, 0.0);
        dot.VerticalAlignment = VerticalAlignment.Center;

        var location = new TextBlock();
        grid.Children.Add(location);
        Grid.SetColumn(location, 1);
        location.Bind(TextBlock.TextProperty, new ReflectionBinding("LocationText"));
        BindResource(location, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(location, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        location.VerticalAlignment = VerticalAlignment.Center;

        return grid;
    }

    private static Control CreateDebugFrameItem()
    {
        var button = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0),
            Padding = new Thickness(6.0, 4.0, 6.0, 4.0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };

        // The command lives on the window's view model, not on the item, so the binding climbs to
        // the enclosing Window and reads its DataContext; an item's own DataContext is the frame
        // entry.
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.SelectDebugFrameCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Window),
            },
        });
        // An empty path binds the item itself, so the command receives the whole frame entry that
        // was clicked.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());

        var text = new TextBlock();
        button.Content = text;
        text.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayText"));
        BindResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(text, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        text.TextWrapping = TextWrapping.Wrap;

        return button;
    }

    private static Control CreateDebugTextItem()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayText"));
        BindResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(text, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        BindResource(text, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
        text.TextWrapping = TextWrapping.Wrap;
        text.Margin = new Thickness(0.0, 2.0, 0.0, 2.0);

        return text;
    }

    private static Control CreateDebugRegisterItem()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0.0, 1.0, 0.0, 1.0),
        };

        var name = new TextBlock();
        grid.Children.Add(name);
        Grid.SetColumn(name, 0);
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        BindResource(name, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
        BindResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(name, TextBlock.ForegroundProperty, "LorlatoNeonOrange");
        // A minimum width keeps short register names from pulling the value column left, so values
        // line up across rows.
        name.MinWidth = 52.0;

        var value = new TextBlock();
        grid.Children.Add(value);
        Grid.SetColumn(value, 1);
        value.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayValue"));
        BindResource(value, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
        BindResource(value, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(value, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        // Right alignment in the star column keeps values flush against the annotation, so digits
        // of equal width stack in columns.
        value.HorizontalAlignment = HorizontalAlignment.Right;
        value.Margin = new Thickness(0.0, 0.0, 6.0, 0.0);

        var annotation = new TextBlock();
        grid.Children.Add(annotation);
        Grid.SetColumn(annotation, 2);
        annotation.Bind(TextBlock.TextProperty, new ReflectionBinding("Annotation"));
        BindResource(annotation, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(annotation, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        annotation.VerticalAlignment = VerticalAlignment.Center;

        return grid;
    }
}
