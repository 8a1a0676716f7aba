/*
 * Builds, in code, the card that shows one model activity entry: a bordered panel holding a header
 * row with time, provider and model, a usage row with token counts, cost and execution mode, and a
 * description line. Every text block binds by reflection to a property path on the card's data
 * context. Fonts, sizes and colours come from resource keys observed through bindings, so they
 * follow resource changes.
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
        public static object BuildModelActivityCard(IServiceProvider serviceProvider)
        {
            // Local helper: creates a text block, appends it to parent, binds its text to path and
            // its font size and foreground to the given resource keys.
            TextBlock AddText(Panel parent, string path, string? stringFormat, bool codeFont, string fontSizeKey, string foregroundKey)
            {
                var textBlock = new TextBlock();
                parent.Children.Add(textBlock);
                // With a null stringFormat the bound value is shown as its plain string; for
                // example InputTokens 12345 under "in {0:N0}" shows "in 12,345" with
                // culture-dependent grouping.
                textBlock.Bind(TextBlock.TextProperty, new ReflectionBinding(path) { StringFormat = stringFormat });
                if (codeFont)
                {
                    // When codeFont is false no font family is set here, so the block keeps its
                    // inherited family; only the description uses that path.
                    textBlock.Bind(TextBlock.FontFamilyProperty, textBlock.GetResourceObservable("LorlatoCodeFont"));
                }
                textBlock.Bind(TextBlock.FontSizeProperty, textBlock.GetResourceObservable(fontSizeKey));
                textBlock.Bind(TextBlock.ForegroundProperty, textBlock.GetResourceObservable(foregroundKey));
                return textBlock;
            }

            var border = new Border
            {
                BorderThickness = new Thickness(1, 1, 1, 1),
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Padding = new Thickness(7, 5, 7, 5),
                Margin = new Thickness(0, 0, 0, 4)
            };
            border.Bind(Border.BackgroundProperty, border.GetResourceObservable("LorlatoSurface0"));
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("LorlatoBorder"));

            var content = new StackPanel { Spacing = 2 };
            border.Child = content;

            var headerRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            content.Children.Add(headerRow);

            AddText(headerRow, "Timestamp", "{0:HH:mm:ss}", true, "LorlatoFontSize10", "LorlatoTextMuted");

            var provider = AddText(headerRow, "Provider", null, true, "LorlatoFontSize10", "LorlatoCyan");
            provider.FontWeight = FontWeight.SemiBold;

            var model = AddText(headerRow, "Model", null, true, "LorlatoFontSize10", "LorlatoNeonGreen");
            model.TextTrimming = TextTrimming.CharacterEllipsis;

            var usageRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            content.Children.Add(usageRow);

            AddText(usageRow, "InputTokens", "in {0:N0}", true, "LorlatoFontSize10", "LorlatoNeonOrange");
            AddText(usageRow, "OutputTokens", "out {0:N0}", true, "LorlatoFontSize10", "LorlatoTextSecondary");
            // A cost of 0.0123 renders as "~$0.012300"; six fixed decimals keep tiny per-call
            // costs visible.
            AddText(usageRow, "CostUsd", "~${0:0.000000}", true, "LorlatoFontSize10", "LorlatoNeonGreen");

            var executionMode = AddText(usageRow, "ExecutionMode", null, true, "LorlatoFontSize10", "LorlatoTextMuted");
            executionMode.TextTrimming = TextTrimming.CharacterEllipsis;

            var description = AddText(content, "Description", null, false, "LorlatoFontSize9", "LorlatoTextMuted");
            description.TextTrimming = TextTrimming.CharacterEllipsis;

            return border;
        }
    }
}
