using System.IO.Pipes;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Iciclecreek.Avalonia.Terminal;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.Document;
using AvaloniaEdit.Rendering;
using AvaloniaEdit.Search;
using Lorlato.App.ViewModels;
using AvaloniaEdit.Highlighting;
using Avalonia.Media.TextFormatting;
using Color = Avalonia.Media.Color;
using Avalonia.Input.Platform;
using AvaloniaEdit.Editing;
using Lsp = Lorlato.Infrastructure.Lsp;
using Path = System.IO.Path;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds one row of the test results list: a status badge, the test name with its
    /// failure message, the file path and the duration. Clicking the row navigates to the test.
    /// </summary>
    private static Control BuildTestResultRow()
    {
        // A transparent, borderless button keeps click and command handling while looking like a
        // plain list row.
        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(8, 5),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        // The tooltip repeats the failure message in full, since the inline copy below is capped
        // at 40 pixels and may be cut off.
        button.Bind(ToolTip.TipProperty, new ReflectionBinding("FailureMessage"));
        // The row's DataContext is the test result, not the window view model, so the command is
        // looked up on the enclosing Window's DataContext through an ancestor binding.
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.GoToTestResultCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // An empty binding passes the row's own DataContext, the test result item, as the
        // parameter, so the command receives the clicked item.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());

        // Columns are badge, text, path and duration; only the text column takes the remaining
        // width, so long names wrap instead of pushing the path and duration off the row.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
        button.Content = grid;

        var statusBadge = new Border
        {
            Width = 16,
            Height = 16,
            CornerRadius = new CornerRadius(3),
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(statusBadge, 0);
        statusBadge.Bind(Border.BackgroundProperty, new ReflectionBinding("StatusColor"));
        var statusLetter = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        statusLetter.Bind(TextBlock.TextProperty, new ReflectionBinding("StatusLetter"));
        BindResource(statusLetter, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(statusLetter, TextBlock.ForegroundProperty, "LorlatoSurface0");
        statusBadge.Child = statusLetter;
        grid.Children.Add(statusBadge);

        var textPanel = new StackPanel { Spacing = 2 };
        Grid.SetColumn(textPanel, 1);
        var nameText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayName"));
        BindResource(nameText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(nameText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        textPanel.Children.Add(nameText);
        // MaxHeight keeps a long failure message from making a single row very tall.
        var failureText = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxHeight = 40 };
        failureText.Bind(TextBlock.TextProperty, new ReflectionBinding("FailureMessage"));
        BindResource(failureText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(failureText, TextBlock.ForegroundProperty, "LorlatoNeonRed");
        // Visibility follows IsFailed, not whether FailureMessage has text.
        failureText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsFailed"));
        textPanel.Children.Add(failureText);
        grid.Children.Add(textPanel);

        var filePathText = new TextBlock
        {
            Margin = new Thickness(8, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(filePathText, 2);
        filePathText.Bind(TextBlock.TextProperty, new ReflectionBinding("FilePath"));
        BindResource(filePathText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(filePathText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        grid.Children.Add(filePathText);

        var durationText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            MinWidth = 50,
            TextAlignment = TextAlignment.Right,
        };
        Grid.SetColumn(durationText, 3);
        durationText.Bind(TextBlock.TextProperty, new ReflectionBinding("DurationText"));
        BindResource(durationText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(durationText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        grid.Children.Add(durationText);

        return button;
    }

    /// <summary>
    /// Builds a small text showing the item's description.
    /// </summary>
    private static Control BuildDescriptionText()
    {
        var tb = new TextBlock();
        tb.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
        BindResource(tb, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        return tb;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        // Binds through the resource observable rather than a one-time lookup, so the value
        // follows theme or resource changes and resolves once the control joins the visual tree.
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif
}
