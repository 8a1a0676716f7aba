using AvaloniaEdit;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using AvaloniaEdit.Highlighting.Xshd;
using AvaloniaEdit.Rendering;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Lorlato.App.ViewModels;
using Lorlato.App.Services;
using Lorlato.Core;
using Lorlato.Client;
using Iciclecreek.Avalonia.Terminal;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds one search-hit card in code. Every text value is bound by property name to the
    /// DataContext the card receives, and all colours, sizes and fonts come from named resources.
    /// Because it is static and holds no state, each call yields an independent card tree.
    /// </summary>
    private static Control BuildSearchMatchCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(0, 0, 0, 10),
        };
        BindResource(card, Border.BackgroundProperty, "LorlatoBgPanel");
        BindResource(card, Border.BorderBrushProperty, "LorlatoBorder");

        // Three rows: header, snippet, footer. Auto heights let the card grow to fit the wrapped
        // snippet.
        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,Auto") };
        card.Child = layout;

        // The star column takes the info strip and the Auto column keeps the score badge pinned to
        // the right edge.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Grid.SetRow(header, 0);
        layout.Children.Add(header);

        var info = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(info, 0);
        header.Children.Add(info);

        var filePath = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        filePath.Bind(TextBlock.TextProperty, new Binding("FilePath"));
        BindResource(filePath, TextBlock.FontSizeProperty, "LorlatoFontSize12");
        BindResource(filePath, TextBlock.ForegroundProperty, "LorlatoCyan");
        info.Children.Add(filePath);

        var languageBadge = new Border
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(5, 2, 5, 2),
            VerticalAlignment = VerticalAlignment.Center,
        };
        BindResource(languageBadge, Border.BackgroundProperty, "LorlatoSurface3");
        var language = new TextBlock();
        language.Bind(TextBlock.TextProperty, new Binding("Language"));
        BindResource(language, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(language, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        languageBadge.Child = language;
        info.Children.Add(languageBadge);

        var symbolBadge = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            VerticalAlignment = VerticalAlignment.Center,
        };
        BindResource(symbolBadge, Border.BackgroundProperty, "LorlatoSurface2");
        BindResource(symbolBadge, Border.BorderBrushProperty, "LorlatoBorder");
        var symbol = new TextBlock { FontWeight = FontWeight.SemiBold };
        symbol.Bind(TextBlock.TextProperty, new Binding("DisplaySymbol"));
        BindResource(symbol, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(symbol, TextBlock.ForegroundProperty, "LorlatoCyan");
        symbolBadge.Child = symbol;
        info.Children.Add(symbolBadge);

        var lineRange = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        lineRange.Bind(TextBlock.TextProperty, new Binding("LineRangeText"));
        BindResource(lineRange, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(lineRange, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        info.Children.Add(lineRange);

        var scoreBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 2, 8, 2),
        };
        // Column 1 of the header; it needs no explicit row because it is added to the header grid,
        // not to the layout grid.
        Grid.SetColumn(scoreBadge, 1);
        BindResource(scoreBadge, Border.BackgroundProperty, "LorlatoWarningTint");
        var score = new TextBlock { FontWeight = FontWeight.Bold };
        score.Bind(TextBlock.TextProperty, new Binding("ScorePercentageText"));
        BindResource(score, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(score, TextBlock.ForegroundProperty, "LorlatoNeonOrange");
        scoreBadge.Child = score;
        header.Children.Add(scoreBadge);

        var snippetBox = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(10),
            Margin = new Thickness(0, 8, 0, 8),
        };
        Grid.SetRow(snippetBox, 1);
        BindResource(snippetBox, Border.BackgroundProperty, "LorlatoSurface0");
        BindResource(snippetBox, Border.BorderBrushProperty, "LorlatoBorder");
        // Wrapping keeps long snippet lines within the card width instead of widening it.
        var snippet = new TextBlock { TextWrapping = TextWrapping.Wrap };
        snippet.Bind(TextBlock.TextProperty, new Binding("Snippet"));
        BindResource(snippet, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
        BindResource(snippet, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(snippet, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        snippetBox.Child = snippet;
        layout.Children.Add(snippetBox);

        // Same star/Auto split as the header, so the hint fills the left and the button stays
        // right-aligned.
        var footer = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        Grid.SetRow(footer, 2);
        layout.Children.Add(footer);

        var hint = new TextBlock
        {
            Text = "Click to open file and jump to code signature in editor",
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(hint, 0);
        BindResource(hint, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(hint, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        footer.Children.Add(hint);

        var openButton = new Button
        {
            Content = "Open Match at Line in Editor",
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(12, 5, 12, 5),
        };
        Grid.SetColumn(openButton, 1);
        BindResource(openButton, Button.BorderBrushProperty, "LorlatoBorder");
        BindResource(openButton, Button.ForegroundProperty, "LorlatoCyan");
        BindResource(openButton, Button.FontSizeProperty, "LorlatoFontSize11");
        // The card's DataContext is the match item, so the command is looked up on the enclosing
        // Window's DataContext instead; an unqualified "OpenSearchMatchCommand" binding would
        // resolve against the item and find nothing.
        openButton.Bind(Button.CommandProperty, new Binding("DataContext.OpenSearchMatchCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
        });
        // An empty Binding passes the card's own DataContext, the match item, as the command
        // parameter, so one window-level command serves every card.
        openButton.Bind(Button.CommandParameterProperty, new Binding());
        footer.Children.Add(openButton);

        // A click anywhere else on the card opens the match as the button does; the button's own
        // click is left to its command.
        card.Tapped += (_, e) =>
        {
            if (e.Source is Visual source && source.FindAncestorOfType<Button>(includeSelf: true) is null
                && TopLevel.GetTopLevel(card) is { DataContext: WorkspaceViewModel vm })
            {
                vm.OpenSearchMatchCommand.Execute(card.DataContext);
            }
        };

        return card;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    private static void BindResource(Control target, AvaloniaProperty property, string key)
    {
        // Binding to the resource observable rather than reading the value once keeps the property
        // in step when the resource changes, such as on a theme switch. The lookup walks up from
        // the target, so values resolve only once the control sits in a tree that defines the key.
        target.Bind(property, target.GetResourceObservable(key));
    }
#endif
}
