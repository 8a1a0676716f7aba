/*
 * Builds, in code, the control trees for two item templates of the workspace window: a clickable
 * row for one code action and a card for one file's list of edits. Each method creates fresh
 * controls on every call and returns the root control. Item values arrive through
 * ReflectionBinding on the item's DataContext, so property names are resolved only at runtime.
 * Colors and font sizes come from resource observables, so they follow resource changes such as a
 * theme switch.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Lorlato.Core.Models;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private partial class ItemTemplates
    {
        public static object BuildCodeActionRow(IServiceProvider serviceProvider)
        {
            // The background is a brush with alpha 0, not null, so the whole row, including its
            // empty areas, still receives pointer hits and clicks.
            var button = new Button
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(6, 5, 6, 5),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            // The row's DataContext is the code action item, so the command is found on the
            // enclosing Window's DataContext through FindAncestor. If no Window ancestor exists,
            // the binding yields no command and clicks do nothing.
            button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.ApplyCodeActionCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            });
            // An empty-path binding passes the row's own DataContext, the code action item, as the
            // command parameter.
            button.Bind(Button.CommandParameterProperty, new ReflectionBinding());

            // Column 0 holds the kind badge and column 2 the preferred marker, each sized to its
            // content. Column 1 holds the title, which takes the remaining width and wraps inside
            // it.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
            };
            button.Content = grid;

            var kindBadge = new Border
            {
                CornerRadius = new CornerRadius(3, 3, 3, 3),
                Padding = new Thickness(5, 1, 5, 1),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(kindBadge);
            Grid.SetColumn(kindBadge, 0);
            // The resource key is looked up from the badge's place in the visual tree, and a new
            // brush is pushed whenever that resource changes.
            kindBadge.Bind(Border.BackgroundProperty, kindBadge.GetResourceObservable("LorlatoSuccessTint"));

            var kindText = new TextBlock();
            kindBadge.Child = kindText;
            kindText.Bind(TextBlock.TextProperty, new ReflectionBinding("KindText"));
            kindText.Bind(TextBlock.FontSizeProperty, kindText.GetResourceObservable("LorlatoFontSize9"));
            kindText.Bind(TextBlock.ForegroundProperty, kindText.GetResourceObservable("LorlatoNeonGreen"));

            var titleText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(titleText);
            Grid.SetColumn(titleText, 1);
            titleText.Bind(TextBlock.TextProperty, new ReflectionBinding("Title"));
            titleText.Bind(TextBlock.FontSizeProperty, titleText.GetResourceObservable("LorlatoFontSize11"));
            titleText.Bind(TextBlock.ForegroundProperty, titleText.GetResourceObservable("LorlatoTextPrimary"));

            var preferredText = new TextBlock
            {
                Text = "Preferred",
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(preferredText);
            Grid.SetColumn(preferredText, 2);
            preferredText.Bind(TextBlock.FontSizeProperty, preferredText.GetResourceObservable("LorlatoFontSize9"));
            preferredText.Bind(TextBlock.ForegroundProperty, preferredText.GetResourceObservable("LorlatoCyan"));
            // When IsPreferred is false the marker is hidden and takes no layout space, so its
            // Auto column shrinks to zero and the title gets that width.
            preferredText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsPreferred"));

            return button;
        }

        public static object BuildCodeActionFileCard(IServiceProvider serviceProvider)
        {
            // The bottom margin of 6 separates stacked cards when several files are listed.
            var card = new Border
            {
                BorderThickness = new Thickness(1, 1, 1, 1),
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(0, 0, 0, 6)
            };
            card.Bind(Border.BackgroundProperty, card.GetResourceObservable("LorlatoBgPanel"));
            card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("LorlatoBorder"));

            var stack = new StackPanel { Spacing = 3 };
            card.Child = stack;

            // The file name takes the remaining width and the edit count stays pinned to the right
            // edge.
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto")
            };
            stack.Children.Add(header);

            var fileNameText = new TextBlock { FontWeight = FontWeight.SemiBold };
            header.Children.Add(fileNameText);
            Grid.SetColumn(fileNameText, 0);
            fileNameText.Bind(TextBlock.TextProperty, new ReflectionBinding("FileName"));
            fileNameText.Bind(TextBlock.FontSizeProperty, fileNameText.GetResourceObservable("LorlatoFontSize11"));
            fileNameText.Bind(TextBlock.ForegroundProperty, fileNameText.GetResourceObservable("LorlatoTextPrimary"));

            var editCountText = new TextBlock();
            header.Children.Add(editCountText);
            Grid.SetColumn(editCountText, 1);
            editCountText.Bind(TextBlock.TextProperty, new ReflectionBinding("EditCountText"));
            editCountText.Bind(TextBlock.FontSizeProperty, editCountText.GetResourceObservable("LorlatoFontSize9"));
            editCountText.Bind(TextBlock.ForegroundProperty, editCountText.GetResourceObservable("LorlatoTextMuted"));

            var edits = new ItemsControl();
            stack.Children.Add(edits);
            // The item's Edits collection supplies the nested rows, and each element is built by
            // the template assigned below.
            edits.Bind(ItemsControl.ItemsSourceProperty, new ReflectionBinding("Edits"));
            // Each LspTextEdit row is the range and new text line of BuildMemoryColumn.
            edits.ItemTemplate = new FuncDataTemplate<LspTextEdit>((_, _) => BuildMemoryColumn());

            return card;
        }
    }
}
