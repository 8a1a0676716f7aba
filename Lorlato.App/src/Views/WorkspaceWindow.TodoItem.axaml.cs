/*
 * Builds, in code, the visual for one marker-list entry: a flat button whose content row holds a
 * tag badge, a location and the marker text. The visible values come from bindings against the
 * entry's data context. Fonts and colours follow named resources. Clicking runs the window's open
 * command with the entry itself as the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow
{
    /// <summary>
    /// Builds one entry of the marker list: a flat button that opens the file at the
    /// marker, showing the marker's tag badge, its location and its text.
    /// </summary>
    private static Control BuildTodoItem ()
    {
        // A colour with zero alpha gives a fully transparent brush, so the button looks like a
        // plain row while still accepting clicks across its stretched width.
        var button = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4, 3),
            Margin = new Thickness(0, 0, 0, 2),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
        // The button's DataContext is the marker, so the command is looked up on the enclosing
        // Window's DataContext. Without the ancestor lookup, the path would resolve against the
        // marker and find nothing.
        button.Bind(Button.CommandProperty, new Binding("DataContext.OpenTodoItemCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(Window)
            }
        });
        // An empty path binds the whole DataContext, which is the marker, so the command knows
        // which entry was clicked.
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, "Open file at this marker");

        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7
        };
        button.Content = panel;

        var tagBadge = new Border
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(5, 1),
            VerticalAlignment = VerticalAlignment.Center
        };
        tagBadge.Bind(Border.BackgroundProperty, new Binding("TagColor"));
        panel.Children.Add(tagBadge);

        var tagText = new TextBlock
        {
            FontWeight = FontWeight.Bold
        };
        tagText.Bind(TextBlock.TextProperty, new Binding("Tag"));
        // Resource observables keep this value in step with the named resource rather than reading
        // it once.
        tagText.Bind(TextBlock.FontSizeProperty, tagText.GetResourceObservable("LorlatoFontSize8"));
        tagText.Bind(TextBlock.ForegroundProperty, tagText.GetResourceObservable("LorlatoOnAccent"));
        tagBadge.Child = tagText;

        var locationText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center
        };
        locationText.Bind(TextBlock.TextProperty, new Binding("LocationText"));
        locationText.Bind(TextBlock.FontFamilyProperty, locationText.GetResourceObservable("LorlatoCodeFont"));
        locationText.Bind(TextBlock.FontSizeProperty, locationText.GetResourceObservable("LorlatoFontSize9"));
        locationText.Bind(TextBlock.ForegroundProperty, locationText.GetResourceObservable("LorlatoTextMuted"));
        panel.Children.Add(locationText);

        // Long marker text is cut at 240 units with an ellipsis, so one entry cannot widen the
        // list. The tag and location are not clipped.
        var markerText = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 240,
            VerticalAlignment = VerticalAlignment.Center
        };
        markerText.Bind(TextBlock.TextProperty, new Binding("Text"));
        markerText.Bind(TextBlock.FontSizeProperty, markerText.GetResourceObservable("LorlatoFontSize10"));
        markerText.Bind(TextBlock.ForegroundProperty, markerText.GetResourceObservable("LorlatoTextSecondary"));
        panel.Children.Add(markerText);

        return button;
    }
}
