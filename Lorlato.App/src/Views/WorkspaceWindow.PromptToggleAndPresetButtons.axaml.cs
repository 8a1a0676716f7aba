using System.ComponentModel;
using Lorlato.Core.Models;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;
namespace Lorlato.App.Views;
public partial class WorkspaceWindow : Window
{
    private Control BuildPromptItemToggle()
    {
        var checkBox = new CheckBox
        {
            Margin = new Thickness(0, 1, 0, 1)
        };
        // Only installed prompt items show the toggle.
        checkBox.Bind(Visual.IsVisibleProperty, new Binding("IsInstalledPromptItem"));
        // TwoWay writes the user's check state back to the item.
        checkBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsEnabledInPrompt") { Mode = BindingMode.TwoWay });
        BindResource(checkBox, CheckBox.FontSizeProperty, "LorlatoFontSize11");
        BindResource(checkBox, CheckBox.ForegroundProperty, "LorlatoTextPrimary");
        checkBox.Content = BuildNameAndDescriptionPanel(wrapDescription: true);
        return checkBox;
    }

    private Control BuildAutoContinuePresetButton()
    {
        var button = CreatePresetButton();
        button.Click += OnAutoContinuePresetClicked;
        return button;
    }

    private Control BuildRouterPresetButton()
    {
        var button = CreatePresetButton();
        button.Click += OnRouterPresetClicked;
        return button;
    }

    private static Button CreatePresetButton()
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(6, 5, 6, 5),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
        // Tag is bound to the whole data context, so each click handler reads its item back from
        // Tag rather than from a captured variable.
        button.Bind(Control.TagProperty, new Binding());
        button.Content = BuildNameAndDescriptionPanel(wrapDescription: false);
        return button;
    }

    private static StackPanel BuildNameAndDescriptionPanel(bool wrapDescription)
    {
        var panel = new StackPanel();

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
        // Only toggles wrap, capped at 230 so long descriptions grow downward; preset buttons keep
        // one line.
        if (wrapDescription)
        {
            descriptionText.TextWrapping = TextWrapping.Wrap;
            descriptionText.MaxWidth = 230;
        }

        return panel;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem's BindResource and the preset handlers of WorkspaceWindow.MenuAndPanelHandlers.axaml.cs, the copies that are built
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        // Binding to the resource observable keeps the value following later resource changes,
        // such as a theme switch, instead of a one-time lookup.
        control.Bind(property, control.GetResourceObservable(key));
    }

    private void OnAutoContinuePresetClicked(object? sender, RoutedEventArgs e)
    {
        // A Tag that is not an auto-continue preset is ignored and the event is left unhandled.
        if (sender is not Button button || button.Tag is not LorlatoAutoContinuePreset preset)
        {
            return;
        }

        _autoContinuePreset = preset;
        UpdateAutoContinuePresetSelection();
        e.Handled = true;
    }
    private void OnRouterPresetClicked(object? sender, RoutedEventArgs e)
    {
        // Router buttons act only when their data context is a string id; any other Tag returns
        // without setting Handled, so the click keeps bubbling.
        if (sender is not Button button || button.Tag is not string presetId)
        {
            return;
        }

        var options = _viewModel.RouterOptions;
        foreach (var option in options)
        {
            // Every option is rewritten with a case-insensitive id match, so a previous selection
            // is cleared, and an unknown id leaves none selected.
            option.IsSelected = string.Equals(option.Id, presetId, StringComparison.OrdinalIgnoreCase);
        }
        UpdateRouterPresetButtonSelection(presetId);
        e.Handled = true;
    }
#endif
}
