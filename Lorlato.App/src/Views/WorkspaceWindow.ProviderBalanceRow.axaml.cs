/*
 * Builds, in code, one row of a provider balance list: a grid whose stretching left column holds
 * the provider name and fetch time side by side, followed by a used amount and a remaining amount
 * that size to their text. Every text is bound by reflection to the row's data context, and every
 * font size and color is bound to a named resource so it follows resource changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;
public partial class WorkspaceWindow : Window
{
    private partial class ItemTemplates
    {
        /// <summary>
        /// The row's data context must offer Provider, FetchedText, UsedUsd and RemainingText; they
        /// are looked up by name at run time, so a renamed property shows up only as a failed
        /// binding, not a build error.
        /// </summary>
        public static object BuildProviderBalanceRow(IServiceProvider provider)
        {
            // The star column gets whatever width the two auto columns leave, so the amounts keep
            // their full width and the header takes the rest.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                    new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                },
                Margin = new Thickness(0, 0, 0, 3),
            };

            var headerPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
            };
            Grid.SetColumn(headerPanel, 0);
            grid.Children.Add(headerPanel);

            var providerText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
            };
            headerPanel.Children.Add(providerText);
            providerText.Bind(TextBlock.TextProperty, new ReflectionBinding("Provider"));
            BindResource(providerText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(providerText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");

            var fetchedText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
            };
            headerPanel.Children.Add(fetchedText);
            fetchedText.Bind(TextBlock.TextProperty, new ReflectionBinding("FetchedText"));
            BindResource(fetchedText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
            BindResource(fetchedText, TextBlock.ForegroundProperty, "LorlatoTextMuted");

            var usedText = new TextBlock
            {
                Margin = new Thickness(0, 0, 10, 0),
            };
            Grid.SetColumn(usedText, 1);
            grid.Children.Add(usedText);
            // With UsedUsd at 3.5 and a culture using a dot decimal separator, N2 yields "-$3.50
            // used".
            usedText.Bind(TextBlock.TextProperty, new ReflectionBinding("UsedUsd")
            {
                StringFormat = "-${0:N2} used",
            });
            BindResource(usedText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(usedText, TextBlock.ForegroundProperty, "LorlatoNeonOrange");

            var remainingText = new TextBlock();
            Grid.SetColumn(remainingText, 2);
            grid.Children.Add(remainingText);
            remainingText.Bind(TextBlock.TextProperty, new ReflectionBinding("RemainingText"));
            BindResource(remainingText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            remainingText.FontWeight = FontWeight.SemiBold;
            BindResource(remainingText, TextBlock.ForegroundProperty, "LorlatoNeonGreen");

            return grid;
        }

        private static void BindResource(Control target, AvaloniaProperty property, string key)
        {
            // Subscribing instead of reading once lets the value track the resource as found from
            // the control's place in the tree.
            target.Bind(property, target.GetResourceObservable(key));
        }
    }
}
