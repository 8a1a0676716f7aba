/*
 * Builds a session card as a control tree in code, with no XAML. The card shows a title and
 * relative time, a wrapping preview, and a footer with a message-count badge and a resume button.
 * Text fields use reflection bindings against the card's DataContext. Colours and font sizes come
 * from resource keys through BindResource, so they follow resource changes. The resume button
 * takes its command from the enclosing Window's DataContext and passes the card's own DataContext
 * as the parameter.
 */
using Lorlato.App.ViewModels;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Themes.Fluent;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Returns a new, unshared tree on every call, so each card gets its own controls and bindings.
    /// </summary>
    private static Control BuildConversationSessionCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 0, 0, 8)
        };
        BindResource(card, Border.BackgroundProperty, "LorlatoSurface1");
        BindResource(card, Border.BorderBrushProperty, "LorlatoBorder");

        // Three auto-sized rows, stacked in order: header, preview, footer.
        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto") };
        card.Child = layout;

        // Title and time
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Grid.SetRow(header, 0);
        layout.Children.Add(header);

        // The title sits in the star column and trims with an ellipsis, so a long title shrinks
        // instead of pushing the relative time out of view.
        var title = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(title, 0);
        title.Bind(TextBlock.TextProperty, new ReflectionBinding("Title"));
        BindResource(title, TextBlock.FontSizeProperty, "LorlatoFontSize12");
        BindResource(title, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        header.Children.Add(title);

        var relativeTime = new TextBlock { Margin = new Thickness(6, 0, 0, 0) };
        Grid.SetColumn(relativeTime, 1);
        relativeTime.Bind(TextBlock.TextProperty, new ReflectionBinding("RelativeTime"));
        BindResource(relativeTime, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(relativeTime, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        header.Children.Add(relativeTime);

        // Preview
        var preview = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 5, 0, 8)
        };
        Grid.SetRow(preview, 1);
        preview.Bind(TextBlock.TextProperty, new ReflectionBinding("PreviewSnippet"));
        BindResource(preview, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(preview, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        layout.Children.Add(preview);

        // Message count and resume action
        var footer = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        // The empty star column in the middle takes the spare width, which pushes the resume
        // button to the right edge.
        Grid.SetRow(footer, 2);
        layout.Children.Add(footer);

        var countBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2)
        };
        Grid.SetColumn(countBadge, 0);
        BindResource(countBadge, Border.BackgroundProperty, "LorlatoSurface2");
        footer.Children.Add(countBadge);

        var count = new TextBlock();
        // StringFormat wraps the raw count, so a MessageCount of 3 shows as "3 messages".
        count.Bind(TextBlock.TextProperty, new ReflectionBinding("MessageCount") { StringFormat = "{0} messages" });
        BindResource(count, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(count, TextBlock.ForegroundProperty, "LorlatoCyan");
        countBadge.Child = count;

        var resume = new Button
        {
            Content = "Resume Session ->",
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(8, 3, 8, 3),
            CornerRadius = new CornerRadius(4)
        };
        Grid.SetColumn(resume, 2);
        BindResource(resume, Button.BorderBrushProperty, "LorlatoCyan");
        BindResource(resume, Button.ForegroundProperty, "LorlatoCyan");
        BindResource(resume, Button.FontSizeProperty, "LorlatoFontSize10");
        // The command lives on the window's DataContext, not on the item, so the binding walks up
        // to the nearest ancestor Window and reads it from there.
        resume.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.LoadConversationSessionCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // A path-less binding resolves to the DataContext itself, so the command receives the
        // card's session item.
        resume.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        footer.Children.Add(resume);

        return card;
    }

    private static void BindResource(StyledElement target, AvaloniaProperty property, string key)
    {
        // The resource observable pushes the value for the key and pushes again whenever that
        // resource changes, so the property tracks it rather than taking a one-time copy.
        target.Bind(property, target.GetResourceObservable(key));
    }
}
