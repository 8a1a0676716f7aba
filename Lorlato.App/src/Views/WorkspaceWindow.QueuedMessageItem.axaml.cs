/*
 * Builds in code the visual for one queued message: a bordered row with the item's Content text
 * and three small buttons. Each button binds a command by name on the enclosing Window's
 * DataContext and passes the item itself as the parameter, so one view-model command serves every
 * row. Colours and font sizes come from resource keys through observables, so they follow resource
 * changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : global::Avalonia.Controls.Window
{
    private static Control BuildQueuedMessageItem()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0),
            CornerRadius = new CornerRadius(3.0, 3.0, 3.0, 3.0),
            Padding = new Thickness(8.0, 6.0, 8.0, 6.0),
            Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
        };
        BindResource(border, Border.BackgroundProperty, "LorlatoSurface0");
        BindResource(border, Border.BorderBrushProperty, "LorlatoBorder");

        // The star column gives the text all width the three Auto button columns leave over.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto")
        };
        border.Child = grid;

        // MaxHeight caps the wrapped text at 52 units however long the message is.
        var text = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            MaxHeight = 52.0,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0.0, 0.0, 8.0, 0.0)
        };
        Grid.SetColumn(text, 0);
        // Resolved by name against the row's DataContext at runtime.
        text.Bind(TextBlock.TextProperty, new ReflectionBinding("Content"));
        BindResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(text, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        grid.Children.Add(text);

        grid.Children.Add(CreateQueueButton(1, ">", "LorlatoCyan", "SendQueuedMessageNowCommand", "Send immediately (jumps the queue)"));
        grid.Children.Add(CreateQueueButton(2, "", "LorlatoTextSecondary", "EditQueuedMessageCommand", "Modify — returns the message to the composer"));
        grid.Children.Add(CreateQueueButton(3, "x", "LorlatoNeonRed", "DeleteQueuedMessageCommand", "Delete from queue"));

        return border;
    }

    private static Button CreateQueueButton(int column, string content, string foregroundKey, string commandName, string tip)
    {
        var button = new Button
        {
            Content = content,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0),
            Padding = new Thickness(5.0, 2.0, 5.0, 2.0)
        };
        Grid.SetColumn(button, column);
        BindResource(button, TemplatedControl.ForegroundProperty, foregroundKey);
        BindResource(button, TemplatedControl.FontSizeProperty, "LorlatoFontSize12");
        // The row's own DataContext is the queued message, so the command is looked up on the
        // ancestor Window's DataContext instead, e.g. "DataContext.DeleteQueuedMessageCommand".
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Window)
            }
        });
        // A path-less binding yields the DataContext itself, handing the queued message to the
        // command.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        ToolTip.SetTip(button, tip);
        return button;
    }

    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        // The observable pushes each new value of the resolved resource, so the property updates
        // when the resource changes.
        control.Bind(property, control.GetResourceObservable(key));
    }
}
