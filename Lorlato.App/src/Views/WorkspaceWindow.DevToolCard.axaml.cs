/*
 * Builds in code the item template for one development-tool card. The card is a fixed-width
 * bordered panel that stacks a header (name and language badge), a wrapped description, either the
 * install command or a reason there is none, a status row, an optional probe-skip note, and two
 * buttons. Text, colours and visibility bind by property name to the item in the card's data
 * context. Fonts and theme colours use dynamic resource bindings, so they follow a theme switch
 * without rebuilding the card. Both buttons reach commands on the enclosing window's data context
 * through WindowCommand and pass the card's own item as the parameter.
 */
namespace Lorlato.App.Views
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Shapes;
    using Avalonia.Data;
    using Avalonia.Input;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;

    /// <summary>
    /// WorkspaceWindow
    /// </summary>
    public partial class WorkspaceWindow : Avalonia.Controls.Window
    {
        private partial class ItemTemplates
        {
            /// <summary>
            /// The service provider argument is ignored. Each call creates a new control tree, so
            /// every item gets its own controls and no control is shared between cards.
            /// </summary>
            public static object BuildDevToolCard(System.IServiceProvider _)
            {
                Border card = new Border
                {
                    Width = 296,
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(12, 10, 12, 10),
                    Margin = new Thickness(0, 0, 8, 8)
                };
                card.Bind(Border.BackgroundProperty, new DynamicResourceExtension("LorlatoSurface1"));
                card.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("LorlatoBorder"));

                StackPanel stack = new StackPanel { Spacing = 4 };
                card.Child = stack;

                // "*,Auto" gives the name all remaining width and sizes the language badge to its
                // content at the right edge.
                Grid header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
                stack.Children.Add(header);

                TextBlock nameText = new TextBlock
                {
                    FontWeight = FontWeight.Bold,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Column 0 is the star column, so a long name is what gets squeezed when the
                // 296-wide card runs out of room.
                Grid.SetColumn(nameText, 0);
                nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
                nameText.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize13"));
                nameText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LorlatoCyan"));
                header.Children.Add(nameText);

                Border languageBadge = new Border
                {
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(3),
                    Padding = new Thickness(4, 1, 4, 1)
                };
                Grid.SetColumn(languageBadge, 1);
                languageBadge.Bind(Border.BackgroundProperty, new DynamicResourceExtension("LorlatoSurface1"));
                languageBadge.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("LorlatoBorder"));
                header.Children.Add(languageBadge);

                TextBlock languageText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
                languageText.Bind(TextBlock.TextProperty, new Binding("Language"));
                languageText.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize10"));
                languageText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LorlatoTextMuted"));
                languageBadge.Child = languageText;

                // MaxHeight 40 caps the wrapped description; text that would grow taller is cut
                // and ends with an ellipsis instead of stretching the card.
                TextBlock descriptionText = new TextBlock
                {
                    TextWrapping = TextWrapping.Wrap,
                    MaxHeight = 40,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
                descriptionText.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize11"));
                descriptionText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LorlatoTextSecondary"));
                stack.Children.Add(descriptionText);

                TextBlock installCommandText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
                installCommandText.Bind(TextBlock.TextProperty, new Binding("InstallCommand"));
                installCommandText.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("LorlatoCodeFont"));
                installCommandText.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize11"));
                installCommandText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LorlatoNeonGreen"));
                // The install command and the no-install reason bind to the same flag, with "!"
                // negating it for the second, so only one of the two is visible at a time.
                installCommandText.Bind(Visual.IsVisibleProperty, new Binding("HasInstallForThisPlatform"));
                stack.Children.Add(installCommandText);

                TextBlock noInstallText = new TextBlock { TextWrapping = TextWrapping.Wrap };
                noInstallText.Bind(TextBlock.TextProperty, new Binding("NoInstallReason"));
                noInstallText.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize11"));
                noInstallText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LorlatoTextMuted"));
                noInstallText.Bind(Visual.IsVisibleProperty, new Binding("!HasInstallForThisPlatform"));
                stack.Children.Add(noInstallText);

                Grid statusRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
                stack.Children.Add(statusRow);

                Ellipse statusDot = new Ellipse
                {
                    Width = 8,
                    Height = 8,
                    Margin = new Thickness(0, 0, 6, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(statusDot, 0);
                // StatusColor feeds both the dot's fill and the status text's foreground, so it
                // must be a brush, and the dot and label always share a colour.
                statusDot.Bind(Shape.FillProperty, new Binding("StatusColor"));
                statusRow.Children.Add(statusDot);

                TextBlock statusText = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                Grid.SetColumn(statusText, 1);
                statusText.Bind(TextBlock.TextProperty, new Binding("StatusText"));
                statusText.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize11"));
                statusText.Bind(TextBlock.ForegroundProperty, new Binding("StatusColor"));
                statusRow.Children.Add(statusText);

                TextBlock probeSkipText = new TextBlock { TextWrapping = TextWrapping.Wrap };
                probeSkipText.Bind(TextBlock.TextProperty, new Binding("ProbeSkipReason"));
                probeSkipText.Bind(TextBlock.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize11"));
                probeSkipText.Bind(TextBlock.ForegroundProperty, new DynamicResourceExtension("LorlatoTextMuted"));
                // The skip reason is shown only when WasProbeSkipped is true, independent of the
                // status row above it.
                probeSkipText.Bind(Visual.IsVisibleProperty, new Binding("WasProbeSkipped"));
                stack.Children.Add(probeSkipText);

                Button installButton = new Button
                {
                    FontWeight = FontWeight.Bold,
                    Padding = new Thickness(8, 4, 8, 4),
                    CornerRadius = new CornerRadius(4),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                installButton.Bind(ContentControl.ContentProperty, new Binding("InstallButtonText"));
                installButton.Bind(Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty, new DynamicResourceExtension("LorlatoCyan"));
                installButton.Bind(Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty, new DynamicResourceExtension("LorlatoOnAccent"));
                installButton.Bind(Avalonia.Controls.Primitives.TemplatedControl.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize12"));
                // The button appears only when an install command exists for this platform.
                // Binding IsEnabled to "!IsInstalling" greys it out while an install is running,
                // so it cannot be clicked again mid-install.
                installButton.Bind(Visual.IsVisibleProperty, new Binding("HasInstallForThisPlatform"));
                installButton.Bind(InputElement.IsEnabledProperty, new Binding("!IsInstalling"));
                // The command comes from the window's view model, not the item. The empty Binding
                // on the next line binds to the data context itself, so the command receives this
                // card's tool item.
                installButton.Bind(Button.CommandProperty, WindowCommand("InstallDevToolCommand"));
                installButton.Bind(Button.CommandParameterProperty, new Binding());
                ToolTip.SetTip(installButton, "Runs the install command in the integrated terminal");
                stack.Children.Add(installButton);

                // The background colour has alpha zero, so it is fully transparent and the button
                // shows only its outline and cyan text.
                Button downloadButton = new Button
                {
                    Content = "Download page",
                    Background = new ImmutableSolidColorBrush(Color.FromUInt32(0x00FFFFFF)),
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(8, 4, 8, 4),
                    CornerRadius = new CornerRadius(4),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                downloadButton.Bind(Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty, new DynamicResourceExtension("LorlatoCyan"));
                downloadButton.Bind(Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("LorlatoBorder"));
                downloadButton.Bind(Avalonia.Controls.Primitives.TemplatedControl.FontSizeProperty, new DynamicResourceExtension("LorlatoFontSize12"));
                // This visibility flag is separate from the install flag, so the install and
                // download buttons can both show, or both be hidden.
                downloadButton.Bind(Visual.IsVisibleProperty, new Binding("HasDownloadFallback"));
                downloadButton.Bind(Button.CommandProperty, WindowCommand("OpenDevToolDownloadPageCommand"));
                downloadButton.Bind(Button.CommandParameterProperty, new Binding());
                ToolTip.SetTip(downloadButton, "Opens the project's download page in your browser");
                stack.Children.Add(downloadButton);

                return card;
            }

            /// <summary>
            /// Builds a binding that walks up the visual tree to the nearest Window and reads a
            /// path on its DataContext. For example, "InstallDevToolCommand" becomes
            /// "DataContext.InstallDevToolCommand" on that window. This is needed because the
            /// card's own DataContext is the tool item, which does not hold the commands.
            /// </summary>
            private static Binding WindowCommand(string commandName)
            {
                return new Binding("DataContext." + commandName)
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(Avalonia.Controls.Window)
                    }
                };
            }
        }
    }
}
