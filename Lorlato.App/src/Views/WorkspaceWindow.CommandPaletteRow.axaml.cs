using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views
{
    public partial class WorkspaceWindow : Window
    {
        // Row layout for a command entry: monogram tile, title and
        // description, reasoning badge, category chip and shortcut chip.
        // Every colour and font size comes from the theme resources so the
        // row follows theme switches.
        private static Control BuildCommandEntryRow()
        {
            // Five columns: the monogram, reasoning, category and shortcut columns are Auto and
            // take their content's width, and the title column is * and takes what is left. A
            // hidden chip collapses its Auto column to zero width, so the chips to its right close
            // the gap.
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto"),
            };

            // Column 0: monogram tile.
            var monogramTile = new Border
            {
                Width = 22,
                Height = 22,
                CornerRadius = new CornerRadius(4),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The tile has a fixed 22 by 22 size, so every row keeps column 0 the same width and
            // titles line up down the list.
            Grid.SetColumn(monogramTile, 0);
            BindResource(monogramTile, Border.BackgroundProperty, "LorlatoSurface2");
            BindResource(monogramTile, Border.BorderBrushProperty, "LorlatoBorder");

            var monogramText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // ReflectionBinding resolves "Monogram" by name at runtime against the row's
            // DataContext. A renamed or missing property is not caught at compile time and simply
            // leaves the text empty; the same applies to every ReflectionBinding path in this row.
            monogramText.Bind(TextBlock.TextProperty, new ReflectionBinding("Monogram"));
            BindResource(monogramText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(monogramText, TextBlock.ForegroundProperty, "LorlatoCyan");
            monogramTile.Child = monogramText;
            row.Children.Add(monogramTile);

            // Column 1: title and description.
            var textStack = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2,
            };
            Grid.SetColumn(textStack, 1);

            var titleText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
            };
            titleText.Bind(TextBlock.TextProperty, new ReflectionBinding("Title"));
            BindResource(titleText, TextBlock.FontSizeProperty, "LorlatoFontSize13");
            BindResource(titleText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
            textStack.Children.Add(titleText);

            var descriptionText = new TextBlock();
            descriptionText.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
            BindResource(descriptionText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(descriptionText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            // Description binds twice: once for the text, and once through IsNotNullOrEmpty so a
            // null or empty description removes the line. Without it, the StackPanel would still
            // add its 2-pixel spacing under the title and the title would sit off-centre.
            descriptionText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("Description")
            {
                Converter = StringConverters.IsNotNullOrEmpty,
            });
            textStack.Children.Add(descriptionText);
            row.Children.Add(textStack);

            // Column 2: reasoning badge, hidden when the command has none.
            var reasoningChip = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(reasoningChip, 2);
            // The badge is hidden whenever ReasoningBadge is null or empty, so a command with no
            // reasoning setting takes no width in column 2.
            reasoningChip.Bind(Visual.IsVisibleProperty, new ReflectionBinding("ReasoningBadge")
            {
                Converter = StringConverters.IsNotNullOrEmpty,
            });
            BindResource(reasoningChip, Border.BackgroundProperty, "LorlatoSurface1");
            BindResource(reasoningChip, Border.BorderBrushProperty, "LorlatoBorder");
            // The tooltip is plain static text set on the chip, so it is shared by every row,
            // reads the same for every command, and does not follow the bound badge value.
            ToolTip.SetTip(reasoningChip, "This command's own Thinking + Effort. 'Inherit' follows the app-wide dial.");

            var reasoningText = new TextBlock();
            reasoningText.Bind(TextBlock.TextProperty, new ReflectionBinding("ReasoningBadge"));
            BindResource(reasoningText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(reasoningText, TextBlock.ForegroundProperty, "LorlatoNeonPurple");
            reasoningChip.Child = reasoningText;
            row.Children.Add(reasoningChip);

            // Column 3: category chip.
            var categoryChip = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2),
                Margin = new Thickness(8, 0),
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The category chip is always visible, so column 3 never collapses. Its horizontal
            // margin of 8 on each side keeps it apart from the badge and the shortcut chip.
            Grid.SetColumn(categoryChip, 3);
            BindResource(categoryChip, Border.BackgroundProperty, "LorlatoSurface1");
            BindResource(categoryChip, Border.BorderBrushProperty, "LorlatoBorder");

            var categoryText = new TextBlock();
            categoryText.Bind(TextBlock.TextProperty, new ReflectionBinding("Category"));
            BindResource(categoryText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(categoryText, TextBlock.ForegroundProperty, "LorlatoCyan");
            categoryChip.Child = categoryText;
            row.Children.Add(categoryChip);

            // Column 4: keyboard shortcut chip, hidden when unbound.
            var shortcutChip = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 2),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Grid.SetColumn(shortcutChip, 4);
            BindResource(shortcutChip, Border.BackgroundProperty, "LorlatoSurface2");
            BindResource(shortcutChip, Border.BorderBrushProperty, "LorlatoSurface3");
            // A null or empty Shortcut hides the chip, so commands without a key binding show no
            // empty bordered box.
            shortcutChip.Bind(Visual.IsVisibleProperty, new ReflectionBinding("Shortcut")
            {
                Converter = StringConverters.IsNotNullOrEmpty,
            });

            var shortcutText = new TextBlock();
            shortcutText.Bind(TextBlock.TextProperty, new ReflectionBinding("Shortcut"));
            BindResource(shortcutText, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
            BindResource(shortcutText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(shortcutText, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
            shortcutChip.Child = shortcutText;
            row.Children.Add(shortcutChip);

            return row;
        }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
        /// <summary>
        /// GetResourceObservable looks the key up through the control's logical tree and pushes a
        /// new value whenever the resource changes, so a swapped theme restyles rows already on
        /// screen. A key that no ancestor defines yields no value, and the property keeps its
        /// default.
        /// </summary>
        private static void BindResource(Control control, AvaloniaProperty property, string key) =>
            control.Bind(property, control.GetResourceObservable(key));
#endif
    }
}
