/*
 * Builds result-grid visuals in code: a column header showing a bound Name above a smaller
 * DataType, and a row that lays its Cells items out side by side. Colours and font sizes come from
 * resource lookups, so they follow resource changes instead of being read once. Reflection
 * bindings resolve against whatever DataContext the template is applied to.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private partial class ResultTemplates
    {
        public static object BuildColumnHeader(IServiceProvider services)
        {
            var header = new Border();
            header.Bind(Border.BackgroundProperty, header.GetResourceObservable("LorlatoSurface2"));
            header.Bind(Border.BorderBrushProperty, header.GetResourceObservable("LorlatoBorder"));
            // Only the right and bottom edges are drawn, so neighbouring headers share one line
            // between them instead of doubling it.
            header.BorderThickness = new Thickness(0, 0, 1, 1);
            header.Padding = new Thickness(10, 5, 10, 5);
            header.MinWidth = 120;

            var content = new StackPanel { Spacing = 1 };
            header.Child = content;

            var name = new TextBlock();
            name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
            name.Bind(TextBlock.FontSizeProperty, name.GetResourceObservable("LorlatoFontSize11"));
            name.FontWeight = FontWeight.SemiBold;
            name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("LorlatoTextPrimary"));
            content.Children.Add(name);

            var dataType = new TextBlock();
            dataType.Bind(TextBlock.TextProperty, new ReflectionBinding("DataType"));
            dataType.Bind(TextBlock.FontSizeProperty, dataType.GetResourceObservable("LorlatoFontSize9"));
            dataType.Bind(TextBlock.ForegroundProperty, dataType.GetResourceObservable("LorlatoTextMuted"));
            content.Children.Add(dataType);

            return header;
        }

        public static object BuildCellRow(IServiceProvider services)
        {
            var row = new ItemsControl();
            // The path "Cells" is looked up by reflection on the row's DataContext at runtime, so
            // a wrong name is not caught when compiling.
            row.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("Cells"));
            row.ItemsPanel = new FuncTemplate<Panel?>(() => BuildCellRowPanel(services));
            // The item argument is unused; each built cell gets its item through the container's
            // DataContext, which the ItemsControl sets.
            row.ItemTemplate = new FuncDataTemplate<object>((item, scope) => BuildValueCell());
            return row;
        }

        public static Panel BuildCellRowPanel(IServiceProvider services)
        {
            return new StackPanel { Orientation = Orientation.Horizontal };
        }
    }
}
