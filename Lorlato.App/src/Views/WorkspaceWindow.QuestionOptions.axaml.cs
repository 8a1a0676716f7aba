/*
 * Builds in code the visual for one question option and a panel to lay such options out. The
 * option is a button whose data context is the option item. It sends that item to the window's
 * answer command and shows the item's index, title, recommended flag and description. The panel is
 * a horizontal stack with its defaults set at template priority.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.VisualTree;
using Lorlato.App.ViewModels;
namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// The returned tree reads Index, Title, Recommended and Description from its data context by
    /// reflection, so these names are resolved only at runtime.
    /// </summary>
    private static Control BuildQuestionOption()
    {
        var button = new Button();
        button.Classes.Add("question-option");
        button.Margin = new Thickness(0, 0, 0, 4);
        // The button's own data context is the option, so the command is looked up on the nearest
        // ancestor Window's data context instead.
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.AnswerQuestionCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // An empty path binds to the data context itself, so the command receives the whole option
        // object as its parameter.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());

        var grid = new Grid();
        // The fixed 26-pixel column holds the 22-pixel badge with 4 pixels to spare. The star
        // column takes the remaining width so the title and description wrap inside it.
        grid.ColumnDefinitions = new ColumnDefinitions
        {
            new ColumnDefinition(26, GridUnitType.Pixel),
            new ColumnDefinition(1, GridUnitType.Star)
        };
        button.Content = grid;

        var badge = new Border();
        grid.Children.Add(badge);
        Grid.SetColumn(badge, 0);
        badge.Width = 22;
        badge.Height = 22;
        // A radius of 11 is half the 22-pixel size, which makes the badge a circle.
        badge.CornerRadius = new CornerRadius(11, 11, 11, 11);
        // Resource observables re-resolve when the resource changes, so theme brushes and font
        // sizes follow the active theme instead of being read once.
        badge.Bind(Border.BackgroundProperty, badge.GetResourceObservable("LorlatoInfoTint"));
        badge.Bind(Border.BorderBrushProperty, badge.GetResourceObservable("LorlatoBorder"));
        badge.BorderThickness = new Thickness(1, 1, 1, 1);
        badge.VerticalAlignment = VerticalAlignment.Top;

        var index = new TextBlock();
        badge.Child = index;
        index.Bind(TextBlock.TextProperty, new ReflectionBinding("Index"));
        index.Bind(TextBlock.FontSizeProperty, index.GetResourceObservable("LorlatoFontSize11"));
        index.FontWeight = FontWeight.Bold;
        index.Bind(TextBlock.ForegroundProperty, index.GetResourceObservable("LorlatoCyan"));
        index.HorizontalAlignment = HorizontalAlignment.Center;
        index.VerticalAlignment = VerticalAlignment.Center;

        var body = new StackPanel();
        grid.Children.Add(body);
        Grid.SetColumn(body, 1);
        body.Spacing = 2;
        body.Margin = new Thickness(6, 0, 0, 0);

        var header = new StackPanel();
        body.Children.Add(header);
        header.Orientation = Orientation.Horizontal;
        header.Spacing = 6;

        var title = new TextBlock();
        header.Children.Add(title);
        title.Bind(TextBlock.TextProperty, new ReflectionBinding("Title"));
        title.FontWeight = FontWeight.SemiBold;
        title.Bind(TextBlock.FontSizeProperty, title.GetResourceObservable("LorlatoFontSize11"));
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("LorlatoTextPrimary"));
        title.TextWrapping = TextWrapping.Wrap;

        var recommendedTag = new Border();
        header.Children.Add(recommendedTag);
        // The tag is shown only when the option's Recommended value is true.
        recommendedTag.Bind(Visual.IsVisibleProperty, new ReflectionBinding("Recommended"));
        recommendedTag.Bind(Border.BackgroundProperty, recommendedTag.GetResourceObservable("LorlatoSuccessTint"));
        recommendedTag.CornerRadius = new CornerRadius(3, 3, 3, 3);
        recommendedTag.Padding = new Thickness(4, 1, 4, 1);
        recommendedTag.VerticalAlignment = VerticalAlignment.Center;

        var recommendedText = new TextBlock();
        recommendedTag.Child = recommendedText;
        recommendedText.Text = "Recommended";
        recommendedText.Bind(TextBlock.FontSizeProperty, recommendedText.GetResourceObservable("LorlatoFontSize9"));
        recommendedText.Bind(TextBlock.ForegroundProperty, recommendedText.GetResourceObservable("LorlatoNeonGreen"));

        var description = new TextBlock();
        body.Children.Add(description);
        description.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
        description.Bind(TextBlock.FontSizeProperty, description.GetResourceObservable("LorlatoFontSize10"));
        description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("LorlatoTextMuted"));
        description.TextWrapping = TextWrapping.Wrap;
        // Hiding an empty description removes it from layout, so the body's 2-pixel spacing adds
        // no gap under the header.
        description.Bind(Visual.IsVisibleProperty, new ReflectionBinding("Description")
        {
            Converter = StringConverters.IsNotNullOrEmpty
        });

        return button;
    }

    /// <summary>
    /// Returns a horizontal stack with 6 pixels between options.
    /// </summary>
    private static Panel BuildQuestionOptionsPanel()
    {
        var panel = new StackPanel();
        // Template priority makes these defaults lower than local values, so a value set later on
        // the panel still overrides them.
        panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        panel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
        return panel;
    }
}
