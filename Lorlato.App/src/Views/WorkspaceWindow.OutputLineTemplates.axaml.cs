/*
 * Builds list item controls in code for Avalonia templates, using bindings that are resolved at
 * runtime against each item's data context. BuildAddressLine lays out a current-entry marker, a
 * short address and wrapping text in a three-column grid. The two secondary builders each return a
 * single wrapping text block. Every font, size and colour comes from named resources through
 * BindResource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private static class ListItemTemplates
    {
        public static Control BuildAddressLine()
        {
            // The two Auto columns size to the marker and the address, so the star column takes
            // the remaining width and its text wraps inside it.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
                Margin = new Thickness(0, 1, 0, 1)
            };

            // Marker shown only for the current entry.
            var marker = new TextBlock
            {
                Text = "=>",
                FontWeight = FontWeight.Bold,
                MinWidth = 20
            };
            Grid.SetColumn(marker, 0);
            BindResource(marker, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
            BindResource(marker, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(marker, TextBlock.ForegroundProperty, "LorlatoNeonGreen");
            // The marker keeps its column only while IsCurrent is true, because a hidden Avalonia
            // control takes no space in an Auto column.
            marker.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsCurrent"));
            grid.Children.Add(marker);

            var address = new TextBlock
            {
                Margin = new Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(address, 1);
            address.Bind(TextBlock.TextProperty, new ReflectionBinding("ShortAddress"));
            BindResource(address, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
            BindResource(address, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(address, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            grid.Children.Add(address);

            var text = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            Grid.SetColumn(text, 2);
            text.Bind(TextBlock.TextProperty, new ReflectionBinding("Text"));
            BindResource(text, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
            BindResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(text, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
            grid.Children.Add(text);

            return grid;
        }

        public static Control BuildSecondaryTextLine()
        {
            var text = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            // A binding with no path targets the data context itself, so each item is shown as its
            // own text.
            text.Bind(TextBlock.TextProperty, new ReflectionBinding());
            BindResource(text, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
            BindResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(text, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
            return text;
        }

        public static Control BuildSecondaryTextLineAlt()
        {
            var text = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            text.Bind(TextBlock.TextProperty, new ReflectionBinding());
            BindResource(text, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
            BindResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(text, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
            return text;
        }

        /// <summary>
        /// Subscribing to the resource observable re-applies the value whenever the resource under
        /// that key changes or the control moves in the tree. The control therefore follows theme
        /// changes instead of keeping one copied value.
        /// </summary>
        private static void BindResource(Control control, AvaloniaProperty property, string key) =>
            control.Bind(property, control.GetResourceObservable(key));
    }
}
