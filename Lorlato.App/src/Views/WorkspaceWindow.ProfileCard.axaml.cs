using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds the template for one profile card; every value comes from bindings, so one instance
    /// can be reused for any profile item.
    /// </summary>
    private static Control BuildProfileItem()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1, 1, 1, 1),
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            Padding = new Thickness(10, 10, 10, 10),
            Margin = new Thickness(0, 0, 0, 6)
        };
        BindResource(card, Border.BackgroundProperty, "LorlatoSurface1");
        BindResource(card, Border.BorderBrushProperty, "LorlatoBorder");

        // The star column takes the name and summary and wraps long text; the Auto column keeps
        // the buttons at their natural width on the right.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        card.Child = grid;

        var info = new StackPanel { Spacing = 2 };
        Grid.SetColumn(info, 0);
        grid.Children.Add(info);

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        info.Children.Add(header);

        var name = new TextBlock { FontWeight = FontWeight.SemiBold };
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("ProfileName"));
        BindResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize12");
        BindResource(name, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        header.Children.Add(name);

        var badge = new Border
        {
            CornerRadius = new CornerRadius(3, 3, 3, 3),
            Padding = new Thickness(5, 1, 5, 1)
        };
        BindResource(badge, Border.BackgroundProperty, "LorlatoSuccessTint");
        // The badge is shown only while the bound IsActive value is true.
        badge.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsActive"));
        header.Children.Add(badge);

        var badgeText = new TextBlock { Text = "active" };
        BindResource(badgeText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(badgeText, TextBlock.ForegroundProperty, "LorlatoNeonGreen");
        badge.Child = badgeText;

        var summary = new TextBlock { TextWrapping = TextWrapping.Wrap };
        summary.Bind(TextBlock.TextProperty, new ReflectionBinding("SummaryLine"));
        BindResource(summary, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(summary, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        info.Children.Add(summary);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actions, 1);
        grid.Children.Add(actions);

        var load = new Button
        {
            Content = "Load",
            BorderThickness = new Thickness(1, 1, 1, 1),
            Padding = new Thickness(8, 3, 8, 3),
            CornerRadius = new CornerRadius(3, 3, 3, 3)
        };
        BindResource(load, TemplatedControl.BackgroundProperty, "LorlatoSurface2");
        BindResource(load, TemplatedControl.ForegroundProperty, "LorlatoCyan");
        BindResource(load, TemplatedControl.BorderBrushProperty, "LorlatoBorder");
        BindResource(load, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
        load.Bind(Button.CommandProperty, WindowCommand("LoadProfileCommand"));
        // An empty-path binding passes the card's whole DataContext, the profile itself, as the
        // command argument.
        load.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        actions.Children.Add(load);

        var delete = new Button
        {
            Content = "X",
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0, 0, 0, 0),
            Padding = new Thickness(6, 3, 6, 3)
        };
        BindResource(delete, TemplatedControl.ForegroundProperty, "LorlatoTextMuted");
        BindResource(delete, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
        delete.Bind(Button.CommandProperty, WindowCommand("DeleteProfileCommand"));
        delete.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        actions.Children.Add(delete);

        return card;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// Uses a resource observable rather than a one-time lookup, so the brush or size follows later
    /// changes to the resource, such as a theme switch.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key) =>
        control.Bind(property, control.GetResourceObservable(key));
#endif

    /// <summary>
    /// Binds through the enclosing Window's DataContext because each card's own DataContext is a
    /// single profile item, which has no load or delete commands.
    /// </summary>
#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.GitChangeRow.axaml.cs, whose copy is built
    private static ReflectionBinding WindowCommand(string commandName) =>
        new ReflectionBinding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        };
#endif
}
