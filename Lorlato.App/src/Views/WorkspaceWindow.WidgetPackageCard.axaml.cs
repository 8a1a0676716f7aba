using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Path = Avalonia.Controls.Shapes.Path;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Avalonia.Controls.Window
{
    /// <summary>
    /// Builds a card for one package whose DataContext is a package item; every binding here is a
    /// reflection binding resolved by name at runtime, so renaming a property on the item silently
    /// blanks the matching field instead of failing to compile.
    /// </summary>
    private static Control BuildWidgetPackageCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1, 1, 1, 1),
            CornerRadius = new CornerRadius(3, 3, 3, 3),
            Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(0, 0, 0, 6)
        };
        BindResource(card, Border.BackgroundProperty, "LorlatoBgPanel");
        BindResource(card, Border.BorderBrushProperty, "LorlatoBorder");

        // The star column lets the details wrap and take the remaining width, while the Auto
        // column keeps the action buttons at their natural size on the right.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        card.Child = grid;

        var details = new StackPanel { Spacing = 3 };
        Grid.SetColumn(details, 0);
        grid.Children.Add(details);

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        details.Children.Add(header);

        var nameText = new TextBlock { FontWeight = FontWeight.Bold };
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayName"));
        BindResource(nameText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(nameText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        header.Children.Add(nameText);

        var statusBadge = new Border
        {
            CornerRadius = new CornerRadius(4, 4, 4, 4),
            Padding = new Thickness(6, 1, 6, 1)
        };
        // The badge colour comes straight from the item, so StatusColor must be a brush or a value
        // the binding can convert to one.
        statusBadge.Bind(Border.BackgroundProperty, new ReflectionBinding("StatusColor"));
        var statusText = new TextBlock { FontWeight = FontWeight.SemiBold };
        statusText.Bind(TextBlock.TextProperty, new ReflectionBinding("StatusText"));
        BindResource(statusText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(statusText, TextBlock.ForegroundProperty, "LorlatoSurface0");
        statusBadge.Child = statusText;
        header.Children.Add(statusBadge);

        var versionText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        // The format turns a Version of 1.2 into the text "v1.2".
        versionText.Bind(TextBlock.TextProperty, new ReflectionBinding("Version") { StringFormat = "v{0}" });
        BindResource(versionText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(versionText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        header.Children.Add(versionText);

        var propertyCountText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        propertyCountText.Bind(TextBlock.TextProperty, new ReflectionBinding("PropertyCountText"));
        BindResource(propertyCountText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(propertyCountText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        header.Children.Add(propertyCountText);

        var descriptionText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        descriptionText.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
        BindResource(descriptionText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(descriptionText, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        details.Children.Add(descriptionText);

        var typeText = new TextBlock();
        typeText.Bind(TextBlock.TextProperty, new ReflectionBinding("Type") { StringFormat = "Type: {0}" });
        BindResource(typeText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(typeText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        details.Children.Add(typeText);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actions, 1);
        grid.Children.Add(actions);

        actions.Children.Add(BuildPackageButton(
            "LorlatoSurface1",
            "LorlatoCyan",
            "!IsInstalled",
            "InstallWidgetPackageCommand",
            "Install this widget package",
            "M12 5v14 M5 12h14",
            "Install"));

        actions.Children.Add(BuildPackageButton(
            "LorlatoErrorTint",
            "LorlatoNeonRed",
            "IsInstalled",
            "UninstallWidgetPackageCommand",
            "Remove this widget package",
            "M3 6h18 M8 6V4a2 2 0 0 1 2-2h4a2 2 0 0 1 2 2v2 M19 6l-1 14a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2L5 6",
            "Uninstall"));

        return card;
    }

    private static Button BuildPackageButton(
        string backgroundKey,
        string accentKey,
        string visibilityPath,
        string commandName,
        string toolTip,
        string iconData,
        string label)
    {
        var button = new Button
        {
            BorderThickness = new Thickness(1, 1, 1, 1),
            Padding = new Thickness(10, 4, 10, 4),
            CornerRadius = new CornerRadius(4, 4, 4, 4)
        };
        BindResource(button, TemplatedControl.BackgroundProperty, backgroundKey);
        BindResource(button, TemplatedControl.ForegroundProperty, accentKey);
        BindResource(button, TemplatedControl.BorderBrushProperty, accentKey);
        BindResource(button, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
        // The two buttons use opposite paths on the same flag, so exactly one of Install and
        // Uninstall is visible for a given package.
        button.Bind(Visual.IsVisibleProperty, new ReflectionBinding(visibilityPath));
        // The button's DataContext is the package item, so the command is looked up on the
        // enclosing Window's DataContext; the card must therefore live inside a Window whose view
        // model exposes a property with this name.
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // An empty binding passes the button's own DataContext, the package item, as the command
        // parameter, so the window-level command knows which package to act on.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        ToolTip.SetTip(button, toolTip);

        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        button.Content = content;

        // Uniform stretch scales the path data into an 11 by 11 box, so the icon strings can use
        // any coordinate range, such as the 24-unit grid used by both icons above.
        var icon = new Path
        {
            Width = 11,
            Height = 11,
            Stretch = Stretch.Uniform,
            StrokeThickness = 1.8,
            VerticalAlignment = VerticalAlignment.Center,
            Data = Geometry.Parse(iconData)
        };
        // The icon stroke uses the same accent key as the text and border, so each button is drawn
        // in one colour.
        BindResource(icon, Shape.StrokeProperty, accentKey);
        content.Children.Add(icon);

        content.Children.Add(new TextBlock
        {
            Text = label,
            VerticalAlignment = VerticalAlignment.Center
        });

        return button;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem's BindResource, the copy that is built
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        // Binding to the resource observable, rather than reading the value once, lets the card
        // follow theme or resource changes after it is built; a key that is not found leaves the
        // property unset.
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif
}
