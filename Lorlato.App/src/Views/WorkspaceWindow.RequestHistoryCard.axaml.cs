/*
 * Builds the request history card layout in code: a bordered box whose header has the sender on
 * the left and the timestamp on the right, with wrapped content below. The static template ignores
 * its item and parameter arguments and builds a new card on each call. Each card's text comes from
 * the inherited DataContext. Colours and font sizes come from resource lookups, so they follow
 * changes to those resources.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using Lorlato.App.ViewModels;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private ObservableCollection<UserRequestRow> _requestHistory = new();

    /// <summary>Card template: sender and timestamp on top, wrapped content below.</summary>
    private static readonly IDataTemplate MessageCardTemplate =
        new FuncDataTemplate<object>((_, _) => BuildMessageCard());

    /// <summary>Items panel that wraps the cards.</summary>
    private static readonly ITemplate<Panel?> MessageItemsPanelTemplate =
        new FuncTemplate<Panel?>(() => new WrapPanel());

    /// <summary>
    /// Each call returns a new control tree, because a control can have only one parent and cannot
    /// be shared between items.
    /// </summary>
    private static Control BuildMessageCard()
    {
        var senderText = new TextBlock { FontWeight = FontWeight.Bold };
        Grid.SetColumn(senderText, 0);
        // ReflectionBinding finds "Sender" by name at runtime, so a renamed view-model property is
        // not caught at compile time.
        senderText.Bind(TextBlock.TextProperty, new ReflectionBinding("Sender"));
        // GetResourceObservable keeps the font size tied to the resource, so replacing the
        // resource updates existing cards.
        senderText.Bind(TextBlock.FontSizeProperty, senderText.GetResourceObservable("LorlatoFontSize11"));
        senderText.Bind(TextBlock.ForegroundProperty, senderText.GetResourceObservable("LorlatoCyan"));

        var timestampText = new TextBlock();
        Grid.SetColumn(timestampText, 1);
        timestampText.Bind(TextBlock.TextProperty, new ReflectionBinding("FormattedTimestamp"));
        timestampText.Bind(TextBlock.FontSizeProperty, timestampText.GetResourceObservable("LorlatoFontSize10"));
        timestampText.Bind(TextBlock.ForegroundProperty, timestampText.GetResourceObservable("LorlatoTextMuted"));

        // The Star column gives the sender all the width the Auto column does not need for the
        // timestamp, which keeps the timestamp on the right edge.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
            },
        };
        header.Children.Add(senderText);
        header.Children.Add(timestampText);

        var contentText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        contentText.Bind(TextBlock.TextProperty, new ReflectionBinding("Content"));
        contentText.Bind(TextBlock.FontSizeProperty, contentText.GetResourceObservable("LorlatoFontSize11"));
        contentText.Bind(TextBlock.ForegroundProperty, contentText.GetResourceObservable("LorlatoTextPrimary"));

        var stack = new StackPanel { Spacing = 4 };
        stack.Children.Add(header);
        stack.Children.Add(contentText);

        // The bottom margin of 8 puts space between stacked cards, and the padding keeps the text
        // off the border.
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(0, 0, 0, 8),
            Child = stack,
        };
        card.Bind(Border.BackgroundProperty, card.GetResourceObservable("LorlatoSurface1"));
        card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("LorlatoBorder"));
        return card;
    }
}
