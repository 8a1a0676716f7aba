using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds one attached-file row. The middle star column gives the path all width left after the
    /// icon, and the trailing Auto column holds nothing here.
    /// </summary>
    private static Control BuildContextFileItem()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(1, 1, 1, 1),
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            Padding = new Thickness(8, 4, 8, 4),
            Margin = new Thickness(0, 0, 0, 4)
        };
        BindResource(border, Border.BackgroundProperty, "LorlatoSurface1");
        BindResource(border, Border.BorderBrushProperty, "LorlatoBorder");

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };
        border.Child = grid;

        // The fully qualified name keeps this Path distinct from System.IO.Path, which is also
        // reachable in the default usings.
        var icon = new Avalonia.Controls.Shapes.Path
        {
            Width = 11,
            Height = 11,
            Stretch = Stretch.Uniform,
            StrokeThickness = 1.4,
            Data = Geometry.Parse("M3 1h6l4 4v10H3z M9 1v4h4"),
            Margin = new Thickness(0, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(icon, 0);
        BindResource(icon, Shape.StrokeProperty, "LorlatoTextMuted");
        grid.Children.Add(icon);

        var pathText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(pathText, 1);
        // Bound by name at runtime, so the item type needs a public RelativePath property; a
        // missing one only shows empty text.
        pathText.Bind(TextBlock.TextProperty, new ReflectionBinding("RelativePath"));
        BindResource(pathText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(pathText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        grid.Children.Add(pathText);

        return border;
    }

    /// <summary>
    /// Builds one preset row. Column 0 takes the remaining width for name and summary, so long text
    /// is squeezed before either button is.
    /// </summary>
    private static Control BuildFallbackChainPresetItem()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
            Margin = new Thickness(0, 0, 0, 5)
        };

        var labels = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(labels, 0);
        grid.Children.Add(labels);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        BindResource(nameText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(nameText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        labels.Children.Add(nameText);

        var summaryText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        summaryText.Bind(TextBlock.TextProperty, new ReflectionBinding("Summary"));
        BindResource(summaryText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(summaryText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        labels.Children.Add(summaryText);

        var applyButton = new Button
        {
            Content = "Apply to active chain",
            Padding = new Thickness(7, 3, 7, 3),
            BorderThickness = new Thickness(1, 1, 1, 1),
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            Margin = new Thickness(0, 0, 6, 0)
        };
        Grid.SetColumn(applyButton, 1);
        BindResource(applyButton, Button.FontSizeProperty, "LorlatoFontSize9");
        BindResource(applyButton, Button.BackgroundProperty, "LorlatoSurface1");
        BindResource(applyButton, Button.ForegroundProperty, "LorlatoCyan");
        BindResource(applyButton, Button.BorderBrushProperty, "LorlatoBorder");
        applyButton.Bind(Button.CommandProperty, WindowViewModelBinding("ApplyFallbackChainPresetCommand"));
        // An empty ReflectionBinding binds to the item's own DataContext, so the command receives
        // the whole preset object rather than its name.
        applyButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        grid.Children.Add(applyButton);

        var deleteButton = new Button
        {
            Content = "x",
            Padding = new Thickness(6, 3, 6, 3),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0, 0, 0, 0)
        };
        Grid.SetColumn(deleteButton, 2);
        BindResource(deleteButton, Button.FontSizeProperty, "LorlatoFontSize10");
        BindResource(deleteButton, Button.ForegroundProperty, "LorlatoNeonRed");
        deleteButton.Bind(Button.CommandProperty, WindowViewModelBinding("DeleteFallbackChainPresetCommand"));
        deleteButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        ToolTip.SetTip(deleteButton, "Delete preset");
        grid.Children.Add(deleteButton);

        return grid;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// GetResourceObservable tracks the key through the control's resource lookup, so a theme or
    /// resource change restyles items already built. A key that is not found leaves the property
    /// unset rather than throwing.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif

    /// <summary>
    /// Item templates run with the preset itself as DataContext, so commands must be reached
    /// through the enclosing Window's DataContext. FindAncestor walks up to the first Window; if
    /// the item is not yet attached to a window the binding has no source and the button gets no
    /// command.
    /// </summary>
    private static ReflectionBinding WindowViewModelBinding(string commandName)
    {
        return new ReflectionBinding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Window)
            }
        };
    }
}
