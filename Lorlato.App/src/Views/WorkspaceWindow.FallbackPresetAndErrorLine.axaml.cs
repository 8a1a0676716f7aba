using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private Control BuildFallbackPresetItem()
    {
        var button = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0, 0, 0, 0),
            Padding = new Thickness(6, 5, 6, 5),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
        button.Click += OnFallbackPresetClicked;
        // An empty Binding binds Tag to the button's own DataContext, so the click handler can
        // read the preset from the sender's Tag.
        button.Bind(Control.TagProperty, new Binding());

        var panel = new StackPanel();
        button.Content = panel;

        var nameText = new TextBlock();
        panel.Children.Add(nameText);
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        BindResource(nameText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(nameText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");

        var descriptionText = new TextBlock();
        panel.Children.Add(descriptionText);
        descriptionText.Bind(TextBlock.TextProperty, new Binding("Description"));
        BindResource(descriptionText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(descriptionText, TextBlock.ForegroundProperty, "LorlatoTextMuted");

        return button;
    }

    private static Control BuildErrorLine()
    {
        var text = new TextBlock();
        // Binds to the DataContext itself, so each item is expected to be the message string.
        text.Bind(TextBlock.TextProperty, new Binding());
        BindResource(text, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(text, TextBlock.ForegroundProperty, "LorlatoNeonRed");
        text.TextWrapping = TextWrapping.Wrap;
        return text;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        // GetResourceObservable re-resolves the key through the control's resource lookup, so
        // theme or resource changes update the property.
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif
}
