/*
 * Builds, in code, the visual for one problem entry: a flat, stretched button holding a
 * three-column grid with a colored severity badge and letter, a location, and a stacked message
 * and source. Every text and badge color is bound by property name through reflection to the row's
 * data context. Font sizes and text brushes follow named resources, so they update when those
 * resources change. Clicking runs the window's go-to-problem command with the row's item as its
 * parameter.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private partial class ItemTemplates
    {
        public static object BuildProblemRow(IServiceProvider serviceProvider)
        {
            // A fully transparent brush (alpha byte 00) hides the button's usual fill while the
            // whole stretched row still has a background to take clicks.
            var button = new Button
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                BorderThickness = new Thickness(0),
                Padding = new Thickness(8, 5, 8, 5),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
            };
            // The full message is repeated as a tooltip, which helps when the row is narrow.
            button.Bind(ToolTip.TipProperty, new ReflectionBinding("Message"));
            // The command lives on the window's data context, not on the row item, so the binding
            // climbs to the nearest Window ancestor; it resolves only once the row sits inside a
            // Window.
            button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.GoToProblemCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
            });
            // An empty path binds the row's own data context, so the command receives the clicked
            // problem item itself.
            button.Bind(Button.CommandParameterProperty, new ReflectionBinding());

            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
            };
            button.Content = grid;

            var severityBadge = new Border
            {
                Width = 16,
                Height = 16,
                CornerRadius = new CornerRadius(3),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Top,
            };
            Grid.SetColumn(severityBadge, 0);
            severityBadge.Bind(Border.BackgroundProperty, new ReflectionBinding("SeverityColor"));
            grid.Children.Add(severityBadge);

            var severityLetter = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            severityLetter.Bind(TextBlock.TextProperty, new ReflectionBinding("SeverityLetter"));
            // The resource lookup starts from this control's place in the tree and pushes new
            // values whenever the resource changes.
            severityLetter.Bind(TextBlock.FontSizeProperty, severityLetter.GetResourceObservable("LorlatoFontSize10"));
            severityLetter.Bind(TextBlock.ForegroundProperty, severityLetter.GetResourceObservable("LorlatoSurface0"));
            severityBadge.Child = severityLetter;

            var location = new TextBlock
            {
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Top,
            };
            Grid.SetColumn(location, 1);
            location.Bind(TextBlock.TextProperty, new ReflectionBinding("LocationText"));
            location.Bind(TextBlock.FontSizeProperty, location.GetResourceObservable("LorlatoFontSize10"));
            location.Bind(TextBlock.ForegroundProperty, location.GetResourceObservable("LorlatoTextMuted"));
            grid.Children.Add(location);

            var details = new StackPanel
            {
                Spacing = 2,
            };
            Grid.SetColumn(details, 2);
            grid.Children.Add(details);

            // Wrapping only takes effect because the star column limits this block's width.
            var message = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
            };
            message.Bind(TextBlock.TextProperty, new ReflectionBinding("Message"));
            message.Bind(TextBlock.FontSizeProperty, message.GetResourceObservable("LorlatoFontSize11"));
            message.Bind(TextBlock.ForegroundProperty, message.GetResourceObservable("LorlatoTextPrimary"));
            details.Children.Add(message);

            var source = new TextBlock();
            source.Bind(TextBlock.TextProperty, new ReflectionBinding("Source"));
            source.Bind(TextBlock.FontSizeProperty, source.GetResourceObservable("LorlatoFontSize9"));
            source.Bind(TextBlock.ForegroundProperty, source.GetResourceObservable("LorlatoTextMuted"));
            details.Children.Add(source);

            return button;
        }
    }
}
