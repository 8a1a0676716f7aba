/*
 * Builds, in code, the visual tree for one staged file in a list: a rounded border holding a
 * four-column grid with a status badge, a clickable file name and folder, a diff summary and an
 * unstage button. Text fields bind by reflection to properties of the row's data item. Both
 * buttons reach commands on the enclosing window's DataContext and pass the item itself as the
 * parameter. Colours and font sizes come from named resources rather than fixed values.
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
        /// <summary>
        /// The service provider argument is not read. Each call returns a new, independent control
        /// tree, so every row gets its own controls and bindings.
        /// </summary>
        public static object BuildStagedChangeRow(IServiceProvider serviceProvider)
        {
            var root = new Border
            {
                BorderThickness = new Thickness(1, 1, 1, 1),
                CornerRadius = new CornerRadius(4, 4, 4, 4),
                Padding = new Thickness(6, 4, 6, 4),
                Margin = new Thickness(0, 0, 0, 4)
            };
            // Resource observables push the current value and any later change, so the row follows
            // resource swaps without being rebuilt.
            root.Bind(Border.BackgroundProperty, root.GetResourceObservable("LorlatoSurface1"));
            root.Bind(Border.BorderBrushProperty, root.GetResourceObservable("LorlatoBorder"));

            var grid = new Grid();
            root.Child = grid;
            // Auto, Star, Auto, Auto: the badge, diff text and unstage button size to their
            // content, and the name button in column 1 takes whatever width is left.
            grid.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
            };

            // Status badge
            var badge = new Border
            {
                Width = 18,
                Height = 18,
                CornerRadius = new CornerRadius(3, 3, 3, 3),
                Margin = new Thickness(0, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(badge);
            Grid.SetColumn(badge, 0);
            // The badge background is the same success resource on every row; only the text and
            // its colour vary by item.
            badge.Bind(Border.BackgroundProperty, badge.GetResourceObservable("LorlatoSuccessTint"));

            var badgeText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            badge.Child = badgeText;
            // Both the text and the foreground brush come from the item, so the item decides what
            // the badge shows and its colour.
            badgeText.Bind(TextBlock.TextProperty, new ReflectionBinding("BadgeText"));
            badgeText.Bind(TextBlock.FontSizeProperty, badgeText.GetResourceObservable("LorlatoFontSize10"));
            badgeText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("BadgeColor"));

            // File selection button
            var selectButton = new Button
            {
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                BorderThickness = new Thickness(0, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(0, 0, 0, 0)
            };
            grid.Children.Add(selectButton);
            Grid.SetColumn(selectButton, 1);
            // The row's own DataContext is the change item, so the command path starts from the
            // Window found up the visual tree and reads the command from that window's
            // DataContext. The binding stays empty until the row is attached under a Window.
            selectButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.SelectGitChangeCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            });
            // An empty path binds to the DataContext itself, so the command receives the whole
            // change item, not just its name.
            selectButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());

            var namePanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center
            };
            // The button's content is the name panel, so a click anywhere on the file name or
            // folder text runs the select command.
            selectButton.Content = namePanel;

            var fileNameText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            namePanel.Children.Add(fileNameText);
            fileNameText.Bind(TextBlock.TextProperty, new ReflectionBinding("FileName"));
            fileNameText.Bind(TextBlock.FontSizeProperty, fileNameText.GetResourceObservable("LorlatoFontSize11"));
            fileNameText.Bind(TextBlock.ForegroundProperty, fileNameText.GetResourceObservable("LorlatoTextPrimary"));

            var directoryText = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            namePanel.Children.Add(directoryText);
            // The folder text sits next to the file name in the same horizontal panel, 6 units
            // apart, with muted colour and the smaller font size.
            directoryText.Bind(TextBlock.TextProperty, new ReflectionBinding("DirectoryPath"));
            directoryText.Bind(TextBlock.FontSizeProperty, directoryText.GetResourceObservable("LorlatoFontSize10"));
            directoryText.Bind(TextBlock.ForegroundProperty, directoryText.GetResourceObservable("LorlatoTextMuted"));

            // Diff summary
            var diffText = new TextBlock
            {
                Margin = new Thickness(6, 0, 6, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            grid.Children.Add(diffText);
            Grid.SetColumn(diffText, 2);
            diffText.Bind(TextBlock.TextProperty, new ReflectionBinding("DiffSummary"));
            diffText.Bind(TextBlock.FontSizeProperty, diffText.GetResourceObservable("LorlatoFontSize10"));
            // The diff summary always uses the green resource; its text comes from the item's
            // DiffSummary.
            diffText.Bind(TextBlock.ForegroundProperty, diffText.GetResourceObservable("LorlatoNeonGreen"));

            // Unstage button
            var unstageButton = new Button
            {
                Content = "-",
                Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                BorderThickness = new Thickness(0, 0, 0, 0),
                Padding = new Thickness(4, 2, 4, 2)
            };
            grid.Children.Add(unstageButton);
            Grid.SetColumn(unstageButton, 3);
            unstageButton.Bind(Button.ForegroundProperty, unstageButton.GetResourceObservable("LorlatoTextMuted"));
            unstageButton.Bind(Button.FontSizeProperty, unstageButton.GetResourceObservable("LorlatoFontSize11"));
            ToolTip.SetTip(unstageButton, "Unstage this file");
            // This uses the same ancestor lookup as the select button. Unstaging goes through the
            // window's command with the item as its parameter, and the row does not remove itself.
            unstageButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.UnstageFileCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            });
            unstageButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());

            // The caller receives the outer Border. Bindings without a source resolve against
            // whatever DataContext the host gives this control.
            return root;
        }
    }
}
