/*
 * Builds, in code rather than markup, the clickable row that stands for one design layer in a
 * list. Each part of the row reads its values by reflection binding from whatever item is its data
 * context. Clicks are routed to a command found on the enclosing list's data context, so the item
 * itself holds no command.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Returns a new Button tree on each call. Its bindings resolve only once the button is placed
    /// as an item inside an ItemsControl and given an item as its DataContext.
    /// </summary>
    private Control BuildButtonTemplate()
    {
        // The margin comes from the item's Indent, so nesting depth shows as horizontal offset.
        // The command binding walks up to the nearest ItemsControl and uses
        // SelectDesignLayerCommand from its DataContext. The empty path on CommandParameter binds
        // the item itself, so the command receives the clicked layer.
        return new Button
        {
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch,
            HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Left,
            Padding = new Avalonia.Thickness(6, 3),
            [!Avalonia.Layout.Layoutable.MarginProperty] = new Avalonia.Data.ReflectionBinding("Indent"),
            Background = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0xFFFFFF),
            BorderThickness = new Avalonia.Thickness(0),
            [!Avalonia.Controls.ToolTip.TipProperty] = new Avalonia.Data.ReflectionBinding("Tooltip"),
            [!Button.CommandProperty] = new Avalonia.Data.ReflectionBinding("DataContext.SelectDesignLayerCommand")
            {
                RelativeSource = new Avalonia.Data.RelativeSource(Avalonia.Data.RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            },
            [!Button.CommandParameterProperty] = new Avalonia.Data.ReflectionBinding(),
            Content = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    new TextBlock
                    {
                        // This marker is visible only when the item's CanContainChildren is true.
                        // Its size and colour come from dynamic resources, so they follow resource
                        // changes at runtime.
                        Text = "\u25a0",
                        [!Avalonia.Controls.TextBlock.FontSizeProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoFontSize8"),
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        [!Avalonia.Controls.TextBlock.ForegroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoCyan"),
                        [!Avalonia.Visual.IsVisibleProperty] = new Avalonia.Data.ReflectionBinding("CanContainChildren")
                    },
                    new TextBlock
                    {
                        [!Avalonia.Controls.TextBlock.TextProperty] = new Avalonia.Data.ReflectionBinding("Name"),
                        [!Avalonia.Controls.TextBlock.FontSizeProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoFontSize11"),
                        FontWeight = Avalonia.Media.FontWeight.SemiBold,
                        [!Avalonia.Controls.TextBlock.ForegroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoTextPrimary")
                    },
                    new TextBlock
                    {
                        [!Avalonia.Controls.TextBlock.TextProperty] = new Avalonia.Data.ReflectionBinding("Type")
                        {
                            StringFormat = "({0})"
                        },
                        [!Avalonia.Controls.TextBlock.FontSizeProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoFontSize9"),
                        [!Avalonia.Controls.TextBlock.ForegroundProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoTextMuted"),
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
                    }
                }
            }
        };
    }
}
