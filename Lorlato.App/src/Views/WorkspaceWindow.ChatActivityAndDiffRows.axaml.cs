/*
 * Builds, in code, two controls for the workspace window: a chat activity row and a diff view.
 * Both resolve their content through bindings against whatever DataContext they receive. The row
 * reads IconGlyph, Title, Detail and StatusText from it, while the diff view forwards the whole
 * object to a TwoColorDiffControl. Both methods are static and share no state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Styling;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Lorlato.App.Controls;
using ShapePath = Avalonia.Controls.Shapes.Path;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Lays out the icon, the wrapping text and the status in three columns; only the middle "*"
    /// column stretches, so long titles wrap instead of pushing the status out of view.
    /// </summary>
    private static Control BuildActivityRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 2, 0, 2)
        };

        var icon = new ShapePath
        {
            Width = 12,
            Height = 12,
            Stretch = Stretch.Uniform,
            StrokeThickness = 1.8,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 6, 0)
        };
        Grid.SetColumn(icon, 0);
        icon.Bind(ShapePath.DataProperty, new Binding("IconGlyph"));
        // The stroke comes from a style setter with a dynamic resource, so the icon colour follows
        // the LorlatoTextMuted resource when it changes.
        icon.Styles.Add(new Style(x => x.OfType<ShapePath>())
        {
            Setters =
            {
                new Setter(Shape.StrokeProperty, new DynamicResourceExtension("LorlatoTextMuted"))
            }
        });
        row.Children.Add(icon);

        var text = new StackPanel { Spacing = 1 };
        Grid.SetColumn(text, 1);

        var title = new TextBlock { TextWrapping = TextWrapping.Wrap };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        title.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize11"));
        title.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LorlatoTextPrimary"));
        text.Children.Add(title);

        var detail = new TextBlock { TextWrapping = TextWrapping.Wrap };
        detail.Bind(TextBlock.TextProperty, new Binding("Detail"));
        detail.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize9"));
        detail.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LorlatoTextMuted"));
        // Hides the detail line when Detail is null or empty, so a row without detail shows only
        // its title.
        detail.Bind(IsVisibleProperty, new Binding("Detail") { Converter = StringConverters.IsNotNullOrEmpty });
        text.Children.Add(detail);

        row.Children.Add(text);

        // Top alignment and the 8-unit left margin keep the status beside the first line of a
        // wrapped title.
        var status = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(8, 1, 0, 0)
        };
        Grid.SetColumn(status, 2);
        status.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        status.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize9"));
        status.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LorlatoTextMuted"));
        row.Children.Add(status);

        return row;
    }

    private static Control BuildDiffView()
    {
        var diff = new TwoColorDiffControl();
        // An empty Binding path binds to the whole inherited data context, so the diff control
        // gets the same object as its parent.
        diff.Bind(StyledElement.DataContextProperty, new Binding());
        return diff;
    }
}
