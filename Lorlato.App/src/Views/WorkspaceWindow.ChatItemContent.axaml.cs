using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Lorlato.App.Controls;
#if ORDERED_CHAT_ITEMS // the newest-first view over ChatItems and its types; the chat view lists ChatMessages in order
using Lorlato.App.Models;
using Lorlato.App.ViewModels;
using Lorlato.Infrastructure.Code;
#endif

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
#if WORKSPACE_WINDOW_REPEATS // the window's one constructor is WorkspaceWindow.ConstructorAndWiring.axaml.cs
    public WorkspaceWindow()
    {
        InitializeComponent();
    }
#endif

#if ORDERED_CHAT_ITEMS // see the usings above
    /// <summary>
    /// Newest-first view over the view model's ChatItems; null when DataContext is not a
    /// WorkspaceViewModel. A new wrapper is built on every read, so cache it where reads repeat.
    /// </summary>
    public IEnumerable<ListItemModel> OrderedChatItems
    {
        get
        {
            var itemModels = (DataContext as WorkspaceViewModel)?.ChatItems;
            return itemModels is null ? null : new ReversedChatItemsView(itemModels);
        }
    }
#endif

    // Content of a single chat entry: plain text, a code block or an image preview.
    private static Control BuildChatItemContent()
    {
        // All three views share one cell; the IsText, IsCode and IsImageDisplayable flags decide
        // which one shows.
        var panel = new Panel();

        var textBlock = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            LineHeight = 20,
        };
        textBlock.Bind(TextBlock.TextProperty, new ReflectionBinding("Content"));
        textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable("LorlatoTextPrimary"));
        // Font size comes from the window's view model, not the item, so every entry follows the
        // user's chosen size; the binding walks up to the nearest Window.
        textBlock.Bind(TextBlock.FontSizeProperty, new ReflectionBinding("DataContext.ChatFontSize")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
        });
        textBlock.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsText"));
        panel.Children.Add(textBlock);

        var codeBlock = new ChatCodeBlockControl();
        // An empty binding path passes the chat item itself through as the control's DataContext.
        codeBlock.Bind(StyledElement.DataContextProperty, new ReflectionBinding());
        codeBlock.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsCode"));
        panel.Children.Add(codeBlock);

        var imageBorder = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(4),
            Margin = new Thickness(0, 2, 0, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        imageBorder.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsImageDisplayable"));
        imageBorder.Bind(Border.BackgroundProperty, imageBorder.GetResourceObservable("LorlatoSurface0"));
        imageBorder.Bind(Border.BorderBrushProperty, imageBorder.GetResourceObservable("LorlatoBorder"));
        panel.Children.Add(imageBorder);

        var imageStack = new StackPanel { Spacing = 4 };
        imageBorder.Child = imageStack;

        // Uniform stretch keeps the aspect ratio while fitting within 520 by 420.
        var image = new Image
        {
            MaxWidth = 520,
            MaxHeight = 420,
            Stretch = Stretch.Uniform,
        };
        // Image and caption both bind to Content, so the caption shows the same value the image
        // loads.
        image.Bind(Image.SourceProperty, new ReflectionBinding("Content"));
        imageStack.Children.Add(image);

        var caption = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 520,
        };
        caption.Bind(TextBlock.TextProperty, new ReflectionBinding("Content"));
        caption.Bind(TextBlock.FontSizeProperty, caption.GetResourceObservable("LorlatoFontSize9"));
        caption.Bind(TextBlock.ForegroundProperty, caption.GetResourceObservable("LorlatoTextMuted"));
        imageStack.Children.Add(caption);

        return panel;
    }
}
