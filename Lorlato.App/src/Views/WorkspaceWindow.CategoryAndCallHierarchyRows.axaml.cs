#nullable enable

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Template for a status row: coloured dot, name filling the middle column, status text pushed
    /// to the right edge by the "*" column.
    /// </summary>
    private static readonly FuncDataTemplate<object> CategoryBulletTemplate = new((_, _) =>
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 1, 0, 1)
        };

        var bullet = new Ellipse
        {
            Width = 7,
            Height = 7,
            Margin = new Thickness(0, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(bullet, 0);
        bullet.Bind(Shape.FillProperty, new ReflectionBinding("BadgeColor"));
        grid.Children.Add(bullet);

        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(name, 1);
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        BindResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(name, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        grid.Children.Add(name);

        var status = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(status, 2);
        status.Bind(TextBlock.TextProperty, new ReflectionBinding("StatusText"));
        BindResource(status, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(status, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        grid.Children.Add(status);

        return grid;
    });

    /// <summary>
    /// Rows are transparent, borderless buttons stretched to full width so the whole row is
    /// clickable while text stays left-aligned.
    /// </summary>
    private static readonly FuncDataTemplate<object> CallHierarchyRowTemplate = new((_, _) =>
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(6, 4, 6, 4),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
        button.Bind(ToolTip.TipProperty, new ReflectionBinding("Item.FilePath"));
        // The row's DataContext is the entry itself, so the command is looked up on the enclosing
        // Window's DataContext; without the ancestor search the binding would resolve against the
        // entry and find nothing.
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.GoToCallHierarchyEntryCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // An empty binding passes the row's whole DataContext as the parameter, so the command
        // receives the entry object, not just its Item.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        button.Content = grid;

        // MinWidth keeps the name column starting at the same offset for short and long kind
        // labels.
        var kind = new TextBlock
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            MinWidth = 58
        };
        Grid.SetColumn(kind, 0);
        kind.Bind(TextBlock.TextProperty, new ReflectionBinding("Item.Kind"));
        BindResource(kind, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(kind, TextBlock.ForegroundProperty, "LorlatoNeonGreen");
        grid.Children.Add(kind);

        var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(name, 1);
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Item.Name"));
        BindResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(name, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        grid.Children.Add(name);

        var location = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(location, 2);
        location.Bind(TextBlock.TextProperty, new ReflectionBinding("Item.LocationText"));
        BindResource(location, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(location, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        grid.Children.Add(location);

        return button;
    });

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// GetResourceObservable tracks the key through the control's resource lookup, so font sizes
    /// and brushes follow theme or resource changes after the row is built; a one-off lookup would
    /// freeze the first value.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key) =>
        control.Bind(property, control.GetResourceObservable(key));
#endif
}
