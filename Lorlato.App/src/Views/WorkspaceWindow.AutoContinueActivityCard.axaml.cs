/*
 * Builds in code the control tree for one activity card: a bordered panel whose horizontal header
 * shows a timestamp, a prefixed id and an execution mode, above a wrapping description. Text comes
 * from reflection bindings resolved against the card's data context, and every colour, font and
 * size is bound to a theme resource key through the shared helper, so the card follows resource
 * changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private partial class ItemTemplates
    {
        /// <summary>
        /// Nests the controls border, then vertical content panel, then header row plus
        /// description, and returns the Border as the root.
        /// </summary>
        public static object BuildAutoContinueActivityCard(IServiceProvider serviceProvider)
        {
            var border = new Border();
            // Binding the resource key instead of assigning a brush once lets the card restyle
            // when the resource value changes.
            BindDynamicResource(border, Border.BackgroundProperty, "LorlatoSurface0");
            BindDynamicResource(border, Border.BorderBrushProperty, "LorlatoBorder");
            border.BorderThickness = new Thickness(1d, 1d, 1d, 1d);
            border.CornerRadius    = new CornerRadius(4d, 4d, 4d, 4d);
            border.Padding         = new Thickness(7d, 5d, 7d, 5d);
            border.Margin          = new Thickness(0d, 0d, 0d, 4d);

            var content = new StackPanel
            {
                Spacing = 2d
            };
            border.Child = content;

            var header = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing     = 6d
            };
            content.Children.Add(header);

            var timestamp = new TextBlock();
            header.Children.Add(timestamp);
            // The 24-hour format keeps only time of day, so a Timestamp of 14:05:09.832 shows as
            // 14:05:09.
            timestamp.Bind(TextBlock.TextProperty, new ReflectionBinding("Timestamp") { StringFormat = "{0:HH:mm:ss}" });
            BindDynamicResource(timestamp, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
            BindDynamicResource(timestamp, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindDynamicResource(timestamp, TextBlock.ForegroundProperty, "LorlatoTextMuted");

            var uniqueId = new TextBlock();
            header.Children.Add(uniqueId);
            // The format adds a hash prefix, so an id of 42 shows as #42.
            uniqueId.Bind(TextBlock.TextProperty, new ReflectionBinding("UniqueId") { StringFormat = "#{0}" });
            BindDynamicResource(uniqueId, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
            BindDynamicResource(uniqueId, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            uniqueId.FontWeight = FontWeight.SemiBold;
            BindDynamicResource(uniqueId, TextBlock.ForegroundProperty, "LorlatoNeonOrange");

            var executionMode = new TextBlock();
            header.Children.Add(executionMode);
            executionMode.Bind(TextBlock.TextProperty, new ReflectionBinding("ExecutionMode"));
            BindDynamicResource(executionMode, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
            BindDynamicResource(executionMode, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindDynamicResource(executionMode, TextBlock.ForegroundProperty, "LorlatoCyan");
            executionMode.TextTrimming = TextTrimming.CharacterEllipsis;

            var description = new TextBlock();
            content.Children.Add(description);
            description.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
            BindDynamicResource(description, TextBlock.FontSizeProperty, "LorlatoFontSize9");
            BindDynamicResource(description, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
            // The vertical content panel limits the description to the card's width, so long text
            // wraps onto further lines.
            description.TextWrapping = TextWrapping.Wrap;

            return border;
        }

        private static void BindDynamicResource(Control target, AvaloniaProperty property, string resourceKey)
        {
            // The resource observable supplies the current value for the key and pushes a new one
            // whenever that resource changes, which keeps the bound property updated.
            target.Bind(property, target.GetResourceObservable(resourceKey));
        }
    }
}
