/*
 * Builds in code the row controls that the schema designer's lists use as item templates. No row
 * sets a data context of its own, so each name-based binding reads from the item the row is shown
 * for: a column entry or a foreign-key entry. Colours and font sizes come from resource keys that
 * are watched as observables. The two buttons reach commands on the data context of the nearest
 * enclosing ItemsControl, and they pass the row's own item as the command parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private static class DesignerTemplates
    {
        /// <summary>Row of the schema designer's column list: key marker, column
        /// name and data type, followed by the primary-key toggle and the remove
        /// button, both bound to the enclosing designer view model.</summary>
        public static Control BuildColumnRow()
        {
            // The star column takes all leftover width for the name and type text, and the two
            // Auto columns shrink to fit their buttons.
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                Margin = new Thickness(0, 2, 0, 2)
            };

            var info = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            Grid.SetColumn(info, 0);
            row.Children.Add(info);

            var keyMarker = new TextBlock { Text = "🔑" };
            BindResource(keyMarker, TextBlock.FontSizeProperty, "LorlatoFontSize9");
            BindResource(keyMarker, TextBlock.ForegroundProperty, "LorlatoNeonOrange");
            // The key glyph takes up space only while the item's IsPrimaryKey value is true.
            keyMarker.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsPrimaryKey"));
            info.Children.Add(keyMarker);

            var name = new TextBlock();
            name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
            BindResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(name, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
            info.Children.Add(name);

            var dataType = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            dataType.Bind(TextBlock.TextProperty, new ReflectionBinding("DataType"));
            BindResource(dataType, TextBlock.FontSizeProperty, "LorlatoFontSize9");
            BindResource(dataType, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            info.Children.Add(dataType);

            var primaryKeyButton = new Button
            {
                Content = "PK",
                Padding = new Thickness(6, 2, 6, 2),
                CornerRadius = new CornerRadius(3),
                BorderThickness = new Thickness(1)
            };
            Grid.SetColumn(primaryKeyButton, 1);
            BindResource(primaryKeyButton, TemplatedControl.FontSizeProperty, "LorlatoFontSize9");
            BindResource(primaryKeyButton, TemplatedControl.BackgroundProperty, "LorlatoSurface1");
            BindResource(primaryKeyButton, TemplatedControl.ForegroundProperty, "LorlatoNeonOrange");
            BindResource(primaryKeyButton, TemplatedControl.BorderBrushProperty, "LorlatoBorder");
            primaryKeyButton.Bind(Button.CommandProperty, DesignerCommand("TogglePrimaryKeyCommand"));
            // A path-less binding resolves to the DataContext itself, so the toggle command is
            // given the column item this row displays.
            primaryKeyButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            ToolTip.SetTip(primaryKeyButton, "Make this the primary key");
            row.Children.Add(primaryKeyButton);

            var removeButton = new Button
            {
                Content = "✕",
                Padding = new Thickness(6, 2, 6, 2),
                CornerRadius = new CornerRadius(3),
                Background = Brushes.Transparent
            };
            Grid.SetColumn(removeButton, 2);
            BindResource(removeButton, TemplatedControl.FontSizeProperty, "LorlatoFontSize9");
            BindResource(removeButton, TemplatedControl.ForegroundProperty, "LorlatoNeonRed");
            removeButton.Bind(Button.CommandProperty, DesignerCommand("RemoveColumnCommand"));
            // As with the PK button, the parameter is the row's own item, which tells the command
            // which column to remove.
            removeButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
            ToolTip.SetTip(removeButton, "Remove this column");
            row.Children.Add(removeButton);

            return row;
        }

        /// <summary>Foreign-key line of the schema designer: "column → table.column".</summary>
        public static Control BuildForeignKeyRow()
        {
            var text = new TextBlock();
            BindResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(text, TextBlock.ForegroundProperty, "LorlatoTextSecondary");

            // Each field goes into its own Run, so a change to one bound value updates only that
            // part of the line.
            var column = new Run();
            column.Bind(Run.TextProperty, new ReflectionBinding("Column"));
            text.Inlines!.Add(column);

            // The separator Runs are fixed text with no binding, which produces the shape "column
            // → table.column".
            text.Inlines.Add(new Run { Text = " → " });

            var referencesTable = new Run();
            referencesTable.Bind(Run.TextProperty, new ReflectionBinding("ReferencesTable"));
            text.Inlines.Add(referencesTable);

            text.Inlines.Add(new Run { Text = "." });

            var referencesColumn = new Run();
            referencesColumn.Bind(Run.TextProperty, new ReflectionBinding("ReferencesColumn"));
            text.Inlines.Add(referencesColumn);

            return text;
        }

        /// <summary>
        /// GetResourceObservable looks the key up from the target control's position in the tree
        /// and emits again whenever the resolved resource changes. A theme switch therefore
        /// restyles rows that already exist.
        /// </summary>
        private static void BindResource(Control target, AvaloniaProperty property, string key)
            => target.Bind(property, target.GetResourceObservable(key));

        /// <summary>
        /// The path is evaluated on the first ItemsControl found above the row, so
        /// "RemoveColumnCommand" becomes that ItemsControl's DataContext.RemoveColumnCommand. It
        /// stays unresolved until the row is attached inside an ItemsControl.
        /// </summary>
        private static ReflectionBinding DesignerCommand(string commandName) => new($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        };
    }
}
