/*
 * Builds the visual template for one external marketplace entry in code: a bordered card whose
 * two-column grid holds stacked details on the left and an action button on the right. Item fields
 * come from bindings against the card's DataContext, while theme brushes and font sizes are bound
 * by resource key through BindMarketplaceResource. The action button reaches past the item to the
 * enclosing Window's DataContext for its command and passes the item itself as the parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Returns the root Border with no DataContext set, so every plain Binding below resolves
    /// against whatever DataContext the card inherits; property paths are only checked at runtime.
    /// </summary>
    private static Control BuildExternalMarketplaceItemTemplate()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 0, 0, 8)
        };
        // Resource-bound values follow GetResourceObservable, so the card picks up resource
        // changes such as a theme switch without being rebuilt.
        BindMarketplaceResource(card, Border.BackgroundProperty, "LorlatoBgPanel");
        BindMarketplaceResource(card, Border.BorderBrushProperty, "LorlatoBorder");

        // Column 0 ("*") takes all remaining width for the details, and column 1 ("Auto") is sized
        // to the button, so long descriptions wrap instead of pushing the button away.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        card.Child = grid;

        var details = new StackPanel { Spacing = 3 };
        Grid.SetColumn(details, 0);
        grid.Children.Add(details);

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        details.Children.Add(header);

        var title = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        title.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        BindMarketplaceResource(title, TextBlock.FontSizeProperty, "LorlatoFontSize12");
        BindMarketplaceResource(title, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        header.Children.Add(title);

        var kindBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 1, 6, 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        BindMarketplaceResource(kindBadge, Border.BackgroundProperty, "LorlatoSuccessTint");
        var kindText = new TextBlock();
        kindText.Bind(TextBlock.TextProperty, new Binding("KindText"));
        BindMarketplaceResource(kindText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindMarketplaceResource(kindText, TextBlock.ForegroundProperty, "LorlatoNeonGreen");
        kindBadge.Child = kindText;
        header.Children.Add(kindBadge);

        var version = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        // StringFormat prefixes the value, so a Version of "1.2.0" shows as "v1.2.0".
        version.Bind(TextBlock.TextProperty, new Binding("Version") { StringFormat = "v{0}" });
        BindMarketplaceResource(version, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindMarketplaceResource(version, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        header.Children.Add(version);

        var statusBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 1, 6, 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Unlike the kind badge, the status badge takes both background and foreground from item
        // properties, so each item decides its own status colours.
        statusBadge.Bind(Border.BackgroundProperty, new Binding("StatusBadgeBackground"));
        var statusText = new TextBlock { FontWeight = FontWeight.SemiBold };
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusBadgeText"));
        BindMarketplaceResource(statusText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        statusText.Bind(TextBlock.ForegroundProperty, new Binding("StatusBadgeForeground"));
        statusBadge.Child = statusText;
        header.Children.Add(statusBadge);

        var description = new TextBlock { TextWrapping = TextWrapping.Wrap };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        BindMarketplaceResource(description, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindMarketplaceResource(description, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        details.Children.Add(description);

        var compatibility = new TextBlock { TextWrapping = TextWrapping.Wrap };
        compatibility.Bind(TextBlock.TextProperty, new Binding("CompatibilityReason"));
        BindMarketplaceResource(compatibility, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindMarketplaceResource(compatibility, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        details.Children.Add(compatibility);

        var meta = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        details.Children.Add(meta);
        // Each meta entry shares the same muted small style; a Publisher of "X" displays as "by
        // X".
        meta.Children.Add(CreateMarketplaceMetaText(new Binding("Publisher") { StringFormat = "by {0}" }));
        meta.Children.Add(CreateMarketplaceMetaText(new Binding("DownloadCountText")));
        meta.Children.Add(CreateMarketplaceMetaText(new Binding("License")));

        var actionButton = new Button
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(12, 5, 12, 5),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actionButton, 1);
        actionButton.Bind(ContentControl.ContentProperty, new Binding("StatusActionText"));
        BindMarketplaceResource(actionButton, Button.BackgroundProperty, "LorlatoSurface1");
        BindMarketplaceResource(actionButton, Button.BorderBrushProperty, "LorlatoBorder");
        BindMarketplaceResource(actionButton, Button.FontSizeProperty, "LorlatoFontSize11");
        BindMarketplaceResource(actionButton, Button.ForegroundProperty, "LorlatoTextPrimary");
        // The button is enabled only while the item's IsSupported is true.
        actionButton.Bind(InputElement.IsEnabledProperty, new Binding("IsSupported"));
        // The card's own DataContext is the item, so the command path climbs to the nearest
        // ancestor Window and reads the command from that window's DataContext.
        actionButton.Bind(Button.CommandProperty, new Binding("DataContext.ToggleExternalMarketplaceInstallCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // An empty Binding targets the DataContext itself, handing the whole item to the command
        // as its parameter.
        actionButton.Bind(Button.CommandParameterProperty, new Binding());
        grid.Children.Add(actionButton);

        return card;
    }

    /// <summary>
    /// Shared by the three meta entries so they keep one font size and colour; the caller supplies
    /// the binding, including any StringFormat.
    /// </summary>
    private static TextBlock CreateMarketplaceMetaText(Binding textBinding)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, textBinding);
        BindMarketplaceResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindMarketplaceResource(text, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        return text;
    }

    /// <summary>
    /// Binds the property to a resource key rather than a fixed value, so the value tracks the
    /// resource as the control resolves it.
    /// </summary>
    private static void BindMarketplaceResource(Control target, AvaloniaProperty property, string key)
    {
        target.Bind(property, target.GetResourceObservable(key));
    }
}
