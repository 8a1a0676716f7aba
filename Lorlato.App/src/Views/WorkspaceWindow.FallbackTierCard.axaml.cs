namespace Lorlato.App.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds one card for a fallback tier; every value binds by name against the tier set as
    /// DataContext, so the card can be reused as an item template for each tier in the chain.
    /// </summary>
    private static Control BuildFallbackTierCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 0, 0, 10),
        };
        BindResource(card, Border.BackgroundProperty, "LorlatoSurface1");
        BindResource(card, Border.BorderBrushProperty, "LorlatoBorder");

        // Row 0 holds the header, row 1 the failover hint below it.
        var layout = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto") };
        card.Child = layout;

        // Badge and actions size to content; the middle column takes the remaining width so long
        // endpoints don't push the buttons off the card.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        Grid.SetRow(header, 0);
        layout.Children.Add(header);

        // Round badge with the tier's position in the chain.
        var tierBadge = new Border
        {
            Width = 26,
            Height = 26,
            CornerRadius = new CornerRadius(13),
            Margin = new Thickness(0, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(tierBadge, 0);
        BindResource(tierBadge, Border.BackgroundProperty, "LorlatoInfoTint");
        var tierNumber = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        tierNumber.Bind(TextBlock.TextProperty, new ReflectionBinding("TierNumber"));
        BindResource(tierNumber, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(tierNumber, TextBlock.ForegroundProperty, "LorlatoCyan");
        tierBadge.Child = tierNumber;
        header.Children.Add(tierBadge);

        // Provider, model and badges, with the endpoint below.
        var details = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Spacing = 2 };
        Grid.SetColumn(details, 1);
        header.Children.Add(details);

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        details.Children.Add(titleRow);

        var providerName = new TextBlock { FontWeight = FontWeight.Bold, VerticalAlignment = VerticalAlignment.Center };
        providerName.Bind(TextBlock.TextProperty, new ReflectionBinding("ProviderName"));
        BindResource(providerName, TextBlock.FontSizeProperty, "LorlatoFontSize12");
        BindResource(providerName, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        titleRow.Children.Add(providerName);

        titleRow.Children.Add(CreateChip("Model", "LorlatoFontSize10", "LorlatoCyan", true, null));
        titleRow.Children.Add(CreateChip("PrivacyBadge", "LorlatoFontSize9", "LorlatoTextMuted", false,
            "A local tier keeps your code on your machine; a cloud tier sends it to a provider."));
        titleRow.Children.Add(CreateChip("ReasoningBadge", "LorlatoFontSize9", "LorlatoCyan", false,
            "Thinking + Effort for this tier: Inherit follows the app-wide dial."));

        var baseUrl = new TextBlock();
        baseUrl.Bind(TextBlock.TextProperty, new ReflectionBinding("BaseUrl"));
        BindResource(baseUrl, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(baseUrl, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        BindResource(baseUrl, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
        details.Children.Add(baseUrl);

        // Enable toggle and tier actions.
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(actions, 2);
        header.Children.Add(actions);

        var enabledToggle = new CheckBox
        {
            Margin = new Thickness(0, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // TwoWay so ticking the box writes IsEnabled back to the tier, not only reflects it.
        enabledToggle.Bind(CheckBox.IsCheckedProperty, new ReflectionBinding("IsEnabled") { Mode = BindingMode.TwoWay });
        ToolTip.SetTip(enabledToggle, "Enable/Disable this tier");
        actions.Children.Add(enabledToggle);

        actions.Children.Add(CreateTierButton("▲", "LorlatoFontSize9", new Thickness(6, 2, 6, 2), "LorlatoSurface1",
            "LorlatoTextSecondary", "LorlatoBorder", 3, "MoveTierUpCommand", "Move Tier Up in Priority"));
        actions.Children.Add(CreateTierButton("▼", "LorlatoFontSize9", new Thickness(6, 2, 6, 2), "LorlatoSurface1",
            "LorlatoTextSecondary", "LorlatoBorder", 3, "MoveTierDownCommand", "Move Tier Down in Priority"));
        actions.Children.Add(CreateTierButton(" Edit", "LorlatoFontSize10", new Thickness(8, 3, 8, 3), "LorlatoInfoTint",
            "LorlatoCyan", "LorlatoCyan", 4, "SelectFallbackTierCommand", "Configure this tier on the right"));

        var removeButton = CreateTierButton("", "LorlatoFontSize10", new Thickness(6, 3, 6, 3), null,
            "LorlatoNeonRed", "LorlatoBorder", 4, "RemoveFallbackTierCommand", "Remove tier (min 1 required)");
        // The remove button gets no background key, so a transparent brush is set directly instead
        // of a bound one.
        removeButton.Background = new ImmutableSolidColorBrush(Colors.Transparent);
        actions.Children.Add(removeButton);

        var failoverHint = new TextBlock
        {
            Text = " Fails over on HTTP 429, timeout cap, context saturation, or server errors",
            Margin = new Thickness(36, 6, 0, 0),
        };
        Grid.SetRow(failoverHint, 1);
        BindResource(failoverHint, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(failoverHint, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        layout.Children.Add(failoverHint);

        return card;
    }

    /// <summary>
    /// Builds a small pill bound to the given property path; a null tip leaves the chip without a
    /// tooltip.
    /// </summary>
    private static Border CreateChip(string path, string fontSizeKey, string foregroundKey, bool codeFont, string? tip)
    {
        var chip = new Border
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(6, 1, 6, 1),
            VerticalAlignment = VerticalAlignment.Center,
        };
        BindResource(chip, Border.BackgroundProperty, "LorlatoSurface2");
        if (tip != null)
        {
            ToolTip.SetTip(chip, tip);
        }

        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new ReflectionBinding(path));
        BindResource(text, TextBlock.FontSizeProperty, fontSizeKey);
        BindResource(text, TextBlock.ForegroundProperty, foregroundKey);
        if (codeFont)
        {
            BindResource(text, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
        }

        chip.Child = text;
        return chip;
    }

    /// <summary>
    /// Builds a bordered action button whose command is looked up by name on the window's view
    /// model; a null background key leaves the background to the caller.
    /// </summary>
    private static Button CreateTierButton(
        string content,
        string fontSizeKey,
        Thickness padding,
        string? backgroundKey,
        string foregroundKey,
        string borderKey,
        double cornerRadius,
        string commandName,
        string tip)
    {
        var button = new Button
        {
            Content = content,
            Padding = padding,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(cornerRadius),
        };
        BindResource(button, Button.FontSizeProperty, fontSizeKey);
        if (backgroundKey != null)
        {
            BindResource(button, Button.BackgroundProperty, backgroundKey);
        }

        BindResource(button, Button.ForegroundProperty, foregroundKey);
        BindResource(button, Button.BorderBrushProperty, borderKey);

        // The command lives on the window's view model; the tier itself is the parameter.
        button.Bind(Button.CommandProperty, new ReflectionBinding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
        });
        // An empty binding path passes the card's own DataContext, so each command receives the
        // tier this card shows rather than the window's view model.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        ToolTip.SetTip(button, tip);
        return button;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// Binds a property to a named resource instead of reading it once, so the target updates when
    /// the resource changes.
    /// </summary>
    private static void BindResource(Control target, AvaloniaProperty property, string key)
    {
        // GetResourceObservable tracks the resource key, so brushes and font sizes follow theme or
        // resource changes without rebuilding the card.
        target.Bind(property, target.GetResourceObservable(key));
    }
#endif
}
