/*
 * Builds two row controls in code for the workspace window. Each one binds its text by property
 * name to whatever data context it is given, and takes its font size, colours and font from
 * dynamic resources so it follows resource changes at runtime. The memory column is a single
 * TextBlock made of inline runs, and the event row is a three-column grid.
 */
using System;
using Lorlato.App.ViewModels;
using Lorlato.Core;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Memory-change line: the changed range, an arrow and the new value in the accent colour.
    /// </summary>
    private static Control BuildMemoryColumn()
    {
        // The font size, muted colour and code font are set once on the TextBlock, and every run
        // inherits them unless it sets its own value.
        var tb = new TextBlock();
        tb.Bind(TextBlock.FontSizeProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoFontSize9"));
        tb.Bind(TextBlock.ForegroundProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoTextMuted"));
        tb.Bind(TextBlock.FontFamilyProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoCodeFont"));

        var range = new Run();
        // ReflectionBinding looks up "RangeText" by name on the data context at runtime, so a
        // renamed property is not a compile error.
        range.Bind(Run.TextProperty, new ReflectionBinding("RangeText"));
        // After this Inlines is used without the null-forgiving operator.
        tb.Inlines!.Add(range);
        tb.Inlines.Add(" ");

        // With the single spaces added before and after, three spaces sit on each side of the
        // arrow: " " + "  →  " + " ".
        var arrow = new Run { Text = "  →  " };
        tb.Inlines.Add(arrow);
        tb.Inlines.Add(" ");

        var newValue = new Run();
        newValue.Bind(Run.TextProperty, new ReflectionBinding("NewText"));
        // Only this run overrides the inherited muted foreground, so the range and the arrow keep
        // the muted colour.
        newValue.Bind(TextElement.ForegroundProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoCyan"));
        tb.Inlines.Add(newValue);

        return tb;
    }

    /// <summary>
    /// Event row: a kind badge, the label and a trimmed detail text.
    /// </summary>
    private static Control BuildEventRow()
    {
        // "Auto,*,Auto" sizes the badge and detail columns to their content, and the label column
        // takes the remaining width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 1, 0, 1),
        };

        var badge = new Border
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(5, 1, 5, 1),
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(badge, 0);
        badge.Bind(Border.BackgroundProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoSurface2"));

        var kind = new TextBlock();
        kind.Bind(TextBlock.TextProperty, new ReflectionBinding("Kind"));
        kind.Bind(TextBlock.FontSizeProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoFontSize9"));
        kind.Bind(TextBlock.ForegroundProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoCyan"));
        badge.Child = kind;
        grid.Children.Add(badge);

        var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(label, 1);
        label.Bind(TextBlock.TextProperty, new ReflectionBinding("Label"));
        label.Bind(TextBlock.FontSizeProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoFontSize11"));
        label.Bind(TextBlock.ForegroundProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoTextPrimary"));
        grid.Children.Add(label);

        // MaxWidth caps the Auto column at 150, and longer detail text is cut at a character with
        // an ellipsis, which leaves the label its width.
        var detail = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            MaxWidth = 150,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        Grid.SetColumn(detail, 2);
        detail.Bind(TextBlock.TextProperty, new ReflectionBinding("Detail"));
        detail.Bind(TextBlock.FontSizeProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoFontSize9"));
        detail.Bind(TextBlock.ForegroundProperty, new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("LorlatoTextMuted"));
        grid.Children.Add(detail);

        return grid;
    }
}
