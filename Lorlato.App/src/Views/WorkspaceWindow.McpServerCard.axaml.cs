/*
 * Builds, entirely in code, a card that shows one server entry: a header with its name, a
 * transport badge and a status badge, then a wrapped description, then a footer with the tool
 * count, the command or endpoint, and two buttons. Every text value is a ReflectionBinding against
 * the card's DataContext, so the card only shows content once that DataContext is an object
 * exposing those property names. Colours, font sizes and fonts are keyed resource observables, so
 * they resolve when the card joins a tree that defines the keys. The buttons take their commands
 * from the enclosing Window's DataContext and pass the card's own DataContext as the parameter.
 */
#pragma warning disable CS0169, CS0414, CS0649, CA1416, CA1822
namespace Lorlato.App.Views
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Media;

    /// <summary>
    /// WorkspaceWindow
    /// </summary>
    public partial class WorkspaceWindow : Window
    {
        /// <summary>
        /// Static and stateless: each call returns a new, unattached tree, so several cards never
        /// share controls. The layout is one Border around a three-row grid holding the header,
        /// description and footer.
        /// </summary>
        private static Control BuildServerCard()
        {
            var card = new Border();
            // GetResourceObservable follows the key rather than reading it once, so the brush
            // resolves after the card is attached to a tree with the resource and updates if the
            // resource changes.
            card.Bind(Border.BackgroundProperty, card.GetResourceObservable("LorlatoBgPanel"));
            card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("LorlatoBorder"));
            card.BorderThickness = new Thickness(1);
            card.CornerRadius = new CornerRadius(4);
            card.Padding = new Thickness(14, 12, 14, 12);
            // Spacing sits only on the right and bottom, so cards placed next to or below each
            // other get one 10-unit gap each, not two.
            card.Margin = new Thickness(0, 0, 10, 10);

            // All three rows are Auto, so the card's height is the sum of its header, description
            // and footer.
            var layout = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto")
            };
            card.Child = layout;

            // Star then Auto: the title panel takes the leftover width, and the status badge keeps
            // its content width pinned to the right edge.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            Grid.SetRow(header, 0);
            layout.Children.Add(header);

            var titlePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };
            Grid.SetColumn(titlePanel, 0);
            header.Children.Add(titlePanel);

            var serverName = new TextBlock();
            // ReflectionBinding looks up "ServerName" by reflection on the DataContext at runtime.
            // A misspelt or missing property is therefore only found when the card is shown, not
            // at build time.
            serverName.Bind(TextBlock.TextProperty, new ReflectionBinding("ServerName"));
            serverName.FontWeight = FontWeight.Bold;
            serverName.Bind(TextBlock.FontSizeProperty, serverName.GetResourceObservable("LorlatoFontSize13"));
            serverName.Bind(TextBlock.ForegroundProperty, serverName.GetResourceObservable("LorlatoCyan"));
            serverName.VerticalAlignment = VerticalAlignment.Center;
            titlePanel.Children.Add(serverName);

            var transportBadge = new Border();
            transportBadge.Bind(Border.BackgroundProperty, transportBadge.GetResourceObservable("LorlatoSurface2"));
            transportBadge.CornerRadius = new CornerRadius(3);
            transportBadge.Padding = new Thickness(6, 1, 6, 1);
            transportBadge.VerticalAlignment = VerticalAlignment.Center;
            titlePanel.Children.Add(transportBadge);

            var transportType = new TextBlock();
            transportType.Bind(TextBlock.TextProperty, new ReflectionBinding("TransportType"));
            transportType.Bind(TextBlock.FontSizeProperty, transportType.GetResourceObservable("LorlatoFontSize10"));
            transportType.Bind(TextBlock.ForegroundProperty, transportType.GetResourceObservable("LorlatoTextMuted"));
            transportBadge.Child = transportType;

            var statusBadge = new Border();
            Grid.SetColumn(statusBadge, 1);
            // The badge background is the same resource for every item. Only the text below gets a
            // per-item colour, through StatusBadgeColor.
            statusBadge.Bind(Border.BackgroundProperty, statusBadge.GetResourceObservable("LorlatoSuccessTint"));
            statusBadge.CornerRadius = new CornerRadius(4);
            statusBadge.Padding = new Thickness(6, 2, 6, 2);
            statusBadge.VerticalAlignment = VerticalAlignment.Center;
            header.Children.Add(statusBadge);

            var statusText = new TextBlock();
            statusText.Bind(TextBlock.TextProperty, new ReflectionBinding("StatusBadgeText"));
            statusText.Bind(TextBlock.FontSizeProperty, statusText.GetResourceObservable("LorlatoFontSize9"));
            // This binds Foreground to an item property instead of a resource, so StatusBadgeColor
            // must yield a value Foreground accepts, such as a brush.
            statusText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("StatusBadgeColor"));
            statusText.FontWeight = FontWeight.Bold;
            statusBadge.Child = statusText;

            var description = new TextBlock();
            Grid.SetRow(description, 1);
            description.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
            description.Bind(TextBlock.FontSizeProperty, description.GetResourceObservable("LorlatoFontSize11"));
            description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("LorlatoTextSecondary"));
            // Wrapping lets a long description grow its Auto row instead of widening the card. The
            // margin separates it from the header and footer.
            description.TextWrapping = TextWrapping.Wrap;
            description.Margin = new Thickness(0, 6, 0, 8);
            layout.Children.Add(description);

            var footer = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            Grid.SetRow(footer, 2);
            layout.Children.Add(footer);

            var infoPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(infoPanel, 0);
            footer.Children.Add(infoPanel);

            var toolCount = new TextBlock();
            // StringFormat wraps the bound number, so a ToolCount of 5 displays as "5 tools".
            toolCount.Bind(TextBlock.TextProperty, new ReflectionBinding("ToolCount") { StringFormat = "{0} tools" });
            toolCount.Bind(TextBlock.FontSizeProperty, toolCount.GetResourceObservable("LorlatoFontSize10"));
            toolCount.Bind(TextBlock.ForegroundProperty, toolCount.GetResourceObservable("LorlatoNeonGreen"));
            toolCount.FontWeight = FontWeight.Bold;
            toolCount.VerticalAlignment = VerticalAlignment.Center;
            infoPanel.Children.Add(toolCount);

            var commandOrEndpoint = new TextBlock();
            commandOrEndpoint.Bind(TextBlock.TextProperty, new ReflectionBinding("CommandOrEndpoint"));
            commandOrEndpoint.Bind(TextBlock.FontSizeProperty, commandOrEndpoint.GetResourceObservable("LorlatoFontSize10"));
            commandOrEndpoint.Bind(TextBlock.ForegroundProperty, commandOrEndpoint.GetResourceObservable("LorlatoTextMuted"));
            // The command or endpoint is drawn in the code font resource, so it reads as literal
            // text apart from the proportional labels.
            commandOrEndpoint.Bind(TextBlock.FontFamilyProperty, commandOrEndpoint.GetResourceObservable("LorlatoCodeFont"));
            commandOrEndpoint.VerticalAlignment = VerticalAlignment.Center;
            infoPanel.Children.Add(commandOrEndpoint);

            var actionPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6
            };
            Grid.SetColumn(actionPanel, 1);
            footer.Children.Add(actionPanel);

            var inspectButton = new Button();
            inspectButton.Content = "Inspect Tools";
            inspectButton.Bind(Button.BackgroundProperty, inspectButton.GetResourceObservable("LorlatoSurface1"));
            inspectButton.Bind(Button.ForegroundProperty, inspectButton.GetResourceObservable("LorlatoCyan"));
            inspectButton.Bind(Button.BorderBrushProperty, inspectButton.GetResourceObservable("LorlatoBorder"));
            inspectButton.BorderThickness = new Thickness(1);
            inspectButton.Bind(Button.FontSizeProperty, inspectButton.GetResourceObservable("LorlatoFontSize10"));
            inspectButton.Padding = new Thickness(8, 3, 8, 3);
            inspectButton.CornerRadius = new CornerRadius(4);
            // FindAncestor walks up from the button to the nearest Window and reads
            // SelectMcpServerCommand from that Window's DataContext. The item's DataContext is not
            // used for the command. Until the card sits beneath a Window, this path has no source.
            inspectButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.SelectMcpServerCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            });
            // A ReflectionBinding with no path binds to the DataContext itself, so the whole item
            // becomes the command parameter and the window-level command can tell which card was
            // clicked.
            inspectButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            actionPanel.Children.Add(inspectButton);

            var toggleButton = new Button();
            toggleButton.Content = "Toggle";
            // The transparent background is set directly rather than from a resource, so it stays
            // the same across theme changes while the other colours follow their keys.
            toggleButton.Background = Brushes.Transparent;
            toggleButton.Bind(Button.ForegroundProperty, toggleButton.GetResourceObservable("LorlatoTextMuted"));
            toggleButton.Bind(Button.BorderBrushProperty, toggleButton.GetResourceObservable("LorlatoBorder"));
            toggleButton.BorderThickness = new Thickness(1);
            toggleButton.Bind(Button.FontSizeProperty, toggleButton.GetResourceObservable("LorlatoFontSize10"));
            toggleButton.Padding = new Thickness(8, 3, 8, 3);
            toggleButton.CornerRadius = new CornerRadius(4);
            // This uses the same ancestor lookup as the inspect button, so both commands must live
            // on the Window's DataContext, and each receives the item through the empty binding on
            // the next line.
            toggleButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.ToggleMcpServerConnectionCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            });
            toggleButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            actionPanel.Children.Add(toggleButton);

            // The Border is returned as a plain Control. The caller decides where it goes, and its
            // DataContext, inherited or set, fills every binding above.
            return card;
        }
    }
}
#pragma warning restore CS0169, CS0414, CS0649, CA1416, CA1822
