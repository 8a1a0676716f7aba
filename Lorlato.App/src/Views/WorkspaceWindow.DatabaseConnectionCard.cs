/*
 * Builds, in code rather than markup, the card shown for one database connection in a list: a
 * bordered grid holding a status dot, three lines of text, and Open and Edit buttons. Item values
 * such as the name and location bind by name, through reflection, to the card's DataContext.
 * Colors, font sizes and fonts come from named resources, so they follow any change to those
 * resources. The two buttons take their commands from the enclosing ItemsControl's DataContext and
 * pass the item itself as the parameter, so the card only works inside an ItemsControl.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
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
        /// Returns the outer Border as an untyped object. Each call creates a new control tree, so
        /// every list item gets its own card.
        /// </summary>
        public static object BuildConnectionCard(IServiceProvider serviceProvider)
        {
            var border = new Border
            {
                BorderThickness = new Thickness(1, 1, 1, 1),
                CornerRadius = new CornerRadius(3, 3, 3, 3),
                Padding = new Thickness(8, 6, 8, 6),
                Margin = new Thickness(0, 0, 0, 5)
            };
            // Binding to the resource observable, rather than assigning a looked-up brush once,
            // lets the brush update when the resource changes.
            border.Bind(Border.BackgroundProperty, border.GetResourceObservable("LorlatoSurface0"));
            border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("LorlatoBorder"));

            // Columns run dot, details, Open, Edit. Only the star column takes the leftover width,
            // so long text wraps there while the dot and buttons keep their natural size.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto")
            };
            border.Child = grid;

            var stateDot = new Ellipse
            {
                Width = 8,
                Height = 8,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0)
            };
            Grid.SetColumn(stateDot, 0);
            // The path is resolved by reflection against the DataContext when the binding is
            // applied. A misspelled name leaves the dot unfilled instead of failing the build.
            stateDot.Bind(Shape.FillProperty, new ReflectionBinding("StateColor"));
            stateDot.Bind(ToolTip.TipProperty, new ReflectionBinding("StateLabel"));
            grid.Children.Add(stateDot);

            // Stacks name, location and discovery text with one unit of space between lines.
            var details = new StackPanel
            {
                Spacing = 1
            };
            Grid.SetColumn(details, 1);
            grid.Children.Add(details);

            var nameText = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                TextWrapping = TextWrapping.Wrap
            };
            nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
            nameText.Bind(TextBlock.FontSizeProperty, nameText.GetResourceObservable("LorlatoFontSize11"));
            nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("LorlatoTextPrimary"));
            details.Children.Add(nameText);

            // The location is shown in the code font and muted color so it stands apart from the
            // name.
            var locationText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            locationText.Bind(TextBlock.TextProperty, new ReflectionBinding("Location"));
            locationText.Bind(TextBlock.FontSizeProperty, locationText.GetResourceObservable("LorlatoFontSize9"));
            locationText.Bind(TextBlock.ForegroundProperty, locationText.GetResourceObservable("LorlatoTextMuted"));
            locationText.Bind(TextBlock.FontFamilyProperty, locationText.GetResourceObservable("LorlatoCodeFont"));
            details.Children.Add(locationText);

            var discoveryText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            discoveryText.Bind(TextBlock.TextProperty, new ReflectionBinding("DiscoveryLabel"));
            discoveryText.Bind(TextBlock.FontSizeProperty, discoveryText.GetResourceObservable("LorlatoFontSize9"));
            discoveryText.Bind(TextBlock.ForegroundProperty, discoveryText.GetResourceObservable("LorlatoNeonGreen"));
            details.Children.Add(discoveryText);

            var openButton = new Button
            {
                Content = "Open",
                Padding = new Thickness(8, 3, 8, 3),
                CornerRadius = new CornerRadius(3, 3, 3, 3),
                VerticalAlignment = VerticalAlignment.Top,
                BorderThickness = new Thickness(1, 1, 1, 1)
            };
            Grid.SetColumn(openButton, 2);
            openButton.Bind(Button.FontSizeProperty, openButton.GetResourceObservable("LorlatoFontSize9"));
            openButton.Bind(Button.BackgroundProperty, openButton.GetResourceObservable("LorlatoSurface1"));
            openButton.Bind(Button.ForegroundProperty, openButton.GetResourceObservable("LorlatoTextPrimary"));
            openButton.Bind(Button.BorderBrushProperty, openButton.GetResourceObservable("LorlatoBorder"));
            // A plain path would look up the command on the connection item. Walking up to the
            // nearest ItemsControl reads the command from the list's view model instead.
            openButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.OpenConnectionCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            // The "." path binds the whole DataContext, so the command receives the connection
            // item for this card.
            openButton.Bind(Button.CommandParameterProperty, new ReflectionBinding("."));
            grid.Children.Add(openButton);

            // The Edit button uses a zero-alpha brush, so only its border and cyan text show,
            // unlike the filled Open button.
            var editButton = new Button
            {
                Content = "Edit",
                Padding = new Thickness(6, 3, 6, 3),
                CornerRadius = new CornerRadius(3, 3, 3, 3),
                VerticalAlignment = VerticalAlignment.Top,
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                BorderThickness = new Thickness(1, 1, 1, 1)
            };
            Grid.SetColumn(editButton, 3);
            editButton.Bind(Button.FontSizeProperty, editButton.GetResourceObservable("LorlatoFontSize9"));
            editButton.Bind(Button.ForegroundProperty, editButton.GetResourceObservable("LorlatoCyan"));
            editButton.Bind(Button.BorderBrushProperty, editButton.GetResourceObservable("LorlatoBorder"));
            editButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.EditConnectionCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
            });
            editButton.Bind(Button.CommandParameterProperty, new ReflectionBinding("."));
            grid.Children.Add(editButton);

            // The grid and its children are reachable only through the border's Child, so the
            // caller places the whole card by adding this one control.
            return border;
        }
    }
}
