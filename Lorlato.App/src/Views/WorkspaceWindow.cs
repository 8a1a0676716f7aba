/*
 * Builds the visual tree for one palette category in code: a header row with the category name and
 * a count, above a list of widget rows. Text and the list come from name-based bindings on the
 * inherited data context, while font sizes and brushes follow named resources.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;

namespace Lorlato.App.Views
{
    public partial class WorkspaceWindow : Window
    {
        private partial class ItemTemplates
        {
            public static object BuildPaletteCategory(IServiceProvider serviceProvider)
            {
                // Spacing of 4 separates the header from the widget list, and the 10 bottom margin
                // separates one category from the next.
                var root = new StackPanel
                {
                    Spacing = 4d,
                    Margin = new Thickness(0d, 0d, 0d, 10d)
                };

                var header = new Grid();
                root.Children.Add(header);
                // The star column takes all the width the count does not need, so the Auto-sized
                // count sits at the right edge.
                header.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto)
                };

                var categoryText = new TextBlock();
                header.Children.Add(categoryText);
                Grid.SetColumn(categoryText, 0);
                // ReflectionBinding looks the property up by name at runtime, so a renamed
                // property fails silently instead of at compile time.
                categoryText.Bind(TextBlock.TextProperty, new ReflectionBinding("Category"));
                // The resource observable re-applies the size whenever the resource changes, such
                // as on a theme switch.
                categoryText.Bind(TextBlock.FontSizeProperty, categoryText.GetResourceObservable("LorlatoFontSize10"));
                categoryText.FontWeight = FontWeight.Bold;
                categoryText.Bind(TextBlock.ForegroundProperty, categoryText.GetResourceObservable("LorlatoTextSecondary"));

                var countText = new TextBlock();
                header.Children.Add(countText);
                Grid.SetColumn(countText, 1);
                countText.Bind(TextBlock.TextProperty, new ReflectionBinding("CountText"));
                countText.Bind(TextBlock.FontSizeProperty, countText.GetResourceObservable("LorlatoFontSize9"));
                countText.Bind(TextBlock.ForegroundProperty, countText.GetResourceObservable("LorlatoTextMuted"));

                var widgetList = new ItemsControl();
                root.Children.Add(widgetList);
                widgetList.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("Widgets"));
                // Each widget row is built fresh by BuildPaletteWidget, sharing this service provider.
                widgetList.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)BuildPaletteWidget(serviceProvider));

                return root;
            }
        }
    }
}
