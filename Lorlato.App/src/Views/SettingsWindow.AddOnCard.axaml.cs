/*
 * Builds one add-on card for the settings window entirely in code and returns its root border. A
 * three-column grid holds a round monogram, a stack of text (name, category badge, version,
 * description, author) and an action button. Every text and the button label bind by name to the
 * card's inherited DataContext. Colours and font sizes come from named resources through
 * BindResource, so they follow resource changes. The button reaches out to the enclosing window's
 * view model for its command and passes the card's own item as the parameter.
 */
using System;
using Lorlato.App.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class SettingsWindow : Window
{
    private partial class XamlClosure_39
    {
        /// <summary>
        /// Sets no DataContext, so every ReflectionBinding below resolves only after the caller
        /// places the card where an item object is inherited as DataContext.
        /// </summary>
        public static object Build_1(IServiceProvider serviceProvider)
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(0, 0, 0, 10)
            };
            // Binding to a resource observable rather than assigning a brush once lets the colour
            // update when the resource changes, for example on a theme switch.
            BindResource(card, Border.BackgroundProperty, "LorlatoBgPanel");
            BindResource(card, Border.BorderBrushProperty, "LorlatoBorder");

            // The Auto columns size to the monogram and the button, and the star column takes the
            // remaining width, which is what lets the description wrap instead of pushing the
            // button out.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            card.Child = grid;

            // A corner radius of 21, half of the 42 width and height, turns the square border into
            // a circle.
            var monogram = new Border
            {
                Width = 42,
                Height = 42,
                CornerRadius = new CornerRadius(21),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 14, 0)
            };
            Grid.SetColumn(monogram, 0);
            BindResource(monogram, Border.BackgroundProperty, "LorlatoSurface2");
            BindResource(monogram, Border.BorderBrushProperty, "LorlatoBorder");
            grid.Children.Add(monogram);

            var monogramText = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            monogramText.Bind(TextBlock.TextProperty, new ReflectionBinding("Monogram"));
            BindResource(monogramText, TextBlock.FontSizeProperty, "LorlatoFontSize20");
            monogram.Child = monogramText;

            var info = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(info, 1);
            grid.Children.Add(info);

            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            info.Children.Add(header);

            var nameText = new TextBlock { FontWeight = FontWeight.Bold };
            nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
            BindResource(nameText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
            header.Children.Add(nameText);

            var categoryBadge = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 1, 6, 1)
            };
            BindResource(categoryBadge, Border.BackgroundProperty, "LorlatoSuccessTint");
            header.Children.Add(categoryBadge);

            var categoryText = new TextBlock();
            categoryText.Bind(TextBlock.TextProperty, new ReflectionBinding("Category"));
            BindResource(categoryText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(categoryText, TextBlock.ForegroundProperty, "LorlatoNeonGreen");
            categoryBadge.Child = categoryText;

            var versionText = new TextBlock();
            // StringFormat wraps the raw value, so a Version of "1.2.0" shows as "v1.2.0"; the
            // author line below works the same way with "by {0}".
            versionText.Bind(TextBlock.TextProperty, new ReflectionBinding("Version") { StringFormat = "v{0}" });
            BindResource(versionText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(versionText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            header.Children.Add(versionText);

            var descriptionText = new TextBlock
            {
                Margin = new Thickness(0, 4, 0, 0),
                TextWrapping = TextWrapping.Wrap
            };
            descriptionText.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
            BindResource(descriptionText, TextBlock.FontSizeProperty, "LorlatoFontSize12");
            BindResource(descriptionText, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
            info.Children.Add(descriptionText);

            var authorText = new TextBlock { Margin = new Thickness(0, 2, 0, 0) };
            authorText.Bind(TextBlock.TextProperty, new ReflectionBinding("Author") { StringFormat = "by {0}" });
            BindResource(authorText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(authorText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            info.Children.Add(authorText);

            var actionButton = new Button
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(3),
                Padding = new Thickness(12, 6, 12, 6),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actionButton, 2);
            actionButton.Bind(ContentControl.ContentProperty, new ReflectionBinding("StatusActionText"));
            BindResource(actionButton, Button.BackgroundProperty, "LorlatoSurface1");
            BindResource(actionButton, Button.ForegroundProperty, "LorlatoTextPrimary");
            BindResource(actionButton, Button.BorderBrushProperty, "LorlatoBorder");
            // The item object has no install command, so this binding walks up to the nearest
            // ancestor Window and reads the command from that window's DataContext; until the card
            // is attached under a Window the command stays unresolved.
            actionButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.ToggleMarketplaceItemInstallCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            });
            // A path-less binding yields the DataContext itself, so the command receives the whole
            // item this card shows.
            actionButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            grid.Children.Add(actionButton);

            return card;
        }

        /// <summary>
        /// Looks the key up from the target through its ancestors' resources and pushes each new
        /// value into the property, so a key added or replaced later still reaches the control.
        /// </summary>
        private static void BindResource(Control target, AvaloniaProperty property, string key)
        {
            target.Bind(property, target.GetResourceObservable(key));
        }
    }
}
