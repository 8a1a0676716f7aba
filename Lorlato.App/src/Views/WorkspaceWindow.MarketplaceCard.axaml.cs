/*
 * Builds the visual card for one marketplace item entirely in code and returns it as a plain
 * control tree. The card never sets its own DataContext. Every ReflectionBinding on it therefore
 * resolves against whatever item object the host assigns, by property name at runtime. Colours and
 * font sizes are bound to theme resource keys through BindThemeResource rather than set as fixed
 * values. The buttons reach commands on the owning window's DataContext through
 * WindowCommandBinding and pass the card's item as their parameter.
 */
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Lorlato.App.ViewModels;
using Lorlato.Core.Models;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Each call creates a new, independent control tree, so one card instance is never shared
    /// between items.
    /// </summary>
    private static Control BuildMarketplaceItemCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(14, 12, 14, 12),
            Margin = new Thickness(0, 0, 0, 10)
        };
        // Binding to the resource observable lets the brush follow theme changes instead of
        // capturing the brush in effect when the card is built.
        BindThemeResource(card, Border.BackgroundProperty, "LorlatoBgPanel");
        BindThemeResource(card, Border.BorderBrushProperty, "LorlatoBorder");

        var layout = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };
        card.Child = layout;

        // Monogram badge
        var monogramBadge = new Border
        {
            Width = 42,
            Height = 42,
            CornerRadius = new CornerRadius(21),
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(monogramBadge, 0);
        BindThemeResource(monogramBadge, Border.BackgroundProperty, "LorlatoSurface2");
        BindThemeResource(monogramBadge, Border.BorderBrushProperty, "LorlatoBorder");

        var monogram = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        monogram.Bind(TextBlock.TextProperty, new ReflectionBinding("Monogram"));
        BindThemeResource(monogram, TextBlock.FontSizeProperty, "LorlatoFontSize16");
        BindThemeResource(monogram, TextBlock.ForegroundProperty, "LorlatoCyan");
        monogramBadge.Child = monogram;
        layout.Children.Add(monogramBadge);

        // Details
        var details = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 3
        };
        Grid.SetColumn(details, 1);
        layout.Children.Add(details);

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        details.Children.Add(header);

        var name = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            VerticalAlignment = VerticalAlignment.Center
        };
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        BindThemeResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize12");
        BindThemeResource(name, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        header.Children.Add(name);

        var categoryBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 1, 6, 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        BindThemeResource(categoryBadge, Border.BackgroundProperty, "LorlatoSuccessTint");
        var category = new TextBlock();
        category.Bind(TextBlock.TextProperty, new ReflectionBinding("Category"));
        BindThemeResource(category, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindThemeResource(category, TextBlock.ForegroundProperty, "LorlatoNeonGreen");
        categoryBadge.Child = category;
        header.Children.Add(categoryBadge);

        var version = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        // StringFormat prefixes the bound value, so a Version of 1.2 displays as "v1.2".
        version.Bind(TextBlock.TextProperty, new ReflectionBinding("Version") { StringFormat = "v{0}" });
        BindThemeResource(version, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindThemeResource(version, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        header.Children.Add(version);

        var statusBadge = new Border
        {
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 1, 6, 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The status badge background and text foreground are bound to the item rather than to
        // theme keys, so the item chooses the colours that match its current status.
        statusBadge.Bind(Border.BackgroundProperty, new ReflectionBinding("StatusBadgeBackground"));
        var statusText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold
        };
        statusText.Bind(TextBlock.TextProperty, new ReflectionBinding("StatusBadgeText"));
        BindThemeResource(statusText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        statusText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("StatusBadgeForeground"));
        statusBadge.Child = statusText;
        header.Children.Add(statusBadge);

        var description = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap
        };
        description.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
        BindThemeResource(description, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindThemeResource(description, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        details.Children.Add(description);

        var author = new TextBlock();
        // A bound Author of "Ana" displays as "Author: Ana".
        author.Bind(TextBlock.TextProperty, new ReflectionBinding("Author") { StringFormat = "Author: {0}" });
        BindThemeResource(author, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindThemeResource(author, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        details.Children.Add(author);

        // Actions
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(actions, 2);
        layout.Children.Add(actions);

        var promptActive = new CheckBox
        {
            Content = "Prompt Active",
            VerticalAlignment = VerticalAlignment.Center
        };
        // TwoWay mode writes the checkbox state back into IsEnabledInPrompt on the item, not only
        // reads it.
        promptActive.Bind(ToggleButton.IsCheckedProperty, new ReflectionBinding("IsEnabledInPrompt") { Mode = BindingMode.TwoWay });
        BindThemeResource(promptActive, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
        BindThemeResource(promptActive, TemplatedControl.ForegroundProperty, "LorlatoCyan");
        // The checkbox is shown only while the item's IsInstalled value is true.
        promptActive.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsInstalled"));
        ToolTip.SetTip(promptActive, "Inject this skill's instructions into active AI prompts");
        actions.Children.Add(promptActive);

        var setPrimary = new Button
        {
            Content = "Set Primary",
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 4, 8, 4)
        };
        BindThemeResource(setPrimary, TemplatedControl.BackgroundProperty, "LorlatoSurface1");
        BindThemeResource(setPrimary, TemplatedControl.ForegroundProperty, "LorlatoCyan");
        BindThemeResource(setPrimary, TemplatedControl.BorderBrushProperty, "LorlatoCyan");
        BindThemeResource(setPrimary, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
        // IsNotNull turns the bound value into a boolean, so the button is shown only when
        // AssociatedCompactorType is non-null.
        setPrimary.Bind(Visual.IsVisibleProperty, new ReflectionBinding("AssociatedCompactorType") { Converter = ObjectConverters.IsNotNull });
        setPrimary.Bind(Button.CommandProperty, WindowCommandBinding("SetPrimaryCompactorCommand"));
        // A ReflectionBinding with no path binds to the DataContext itself, so the command
        // receives the card's item as its parameter.
        setPrimary.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        ToolTip.SetTip(setPrimary, "Use this engine as primary workspace compactor");
        actions.Children.Add(setPrimary);

        var statusAction = new Button
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(12, 5, 12, 5)
        };
        // The button label comes from StatusActionText on the item. One button therefore serves
        // every status, while its command is resolved on the window.
        statusAction.Bind(ContentControl.ContentProperty, new ReflectionBinding("StatusActionText"));
        BindThemeResource(statusAction, TemplatedControl.BackgroundProperty, "LorlatoSurface1");
        BindThemeResource(statusAction, TemplatedControl.BorderBrushProperty, "LorlatoBorder");
        BindThemeResource(statusAction, TemplatedControl.FontSizeProperty, "LorlatoFontSize11");
        BindThemeResource(statusAction, TemplatedControl.ForegroundProperty, "LorlatoTextPrimary");
        statusAction.Bind(Button.CommandProperty, WindowCommandBinding("ToggleMarketplaceItemInstallCommand"));
        // As with Set Primary, the parameter is the item, which tells the window-level command
        // which entry to act on.
        statusAction.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        actions.Children.Add(statusAction);

        return card;
    }

    /// <summary>
    /// Binds the property to the resource looked up from the target's position in the tree. A key
    /// defined on an ancestor or on the application therefore applies, and the value updates when
    /// that resource changes. No value is applied until the key is found.
    /// </summary>
    private static void BindThemeResource(Control target, AvaloniaProperty property, string resourceKey)
    {
        target.Bind(property, target.GetResourceObservable(resourceKey));
    }

    /// <summary>
    /// Lets a card whose DataContext is an item reach a command on the enclosing window's
    /// DataContext by naming it. For example, "SetPrimaryCompactorCommand" becomes the path
    /// DataContext.SetPrimaryCompactorCommand on the nearest Window ancestor.
    /// </summary>
    private static ReflectionBinding WindowCommandBinding(string commandName)
    {
        // The ancestor can only be found once the card is attached under a Window, so the command
        // stays unbound for a card that is not yet placed in a window.
        return new ReflectionBinding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Window)
            }
        };
    }
}
