/*
 * Builds in code, not markup, the control tree for one palette widget row: a bordered grid holding
 * an outline icon, a name and type label stack, and a "+" button. Its displayed values come from
 * the row's data context through reflection bindings and from theme resources looked up by key, so
 * one builder serves every item it is templated onto. ItemTemplates.BuildPaletteWidget ignores its
 * service provider and returns a new row from the builder on each call. Pressing the row goes to
 * OnPaletteWidgetPointerPressed, while the button runs the window's AddWidgetToDesignCommand.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Path = Avalonia.Controls.Shapes.Path;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    // Widget palette row: icon, name and type, plus a button that adds the widget to the design.
    private static Border BuildPaletteWidgetRow()
    {
        var row = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(8, 5, 8, 5),
            Margin = new Thickness(0, 0, 0, 3),
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        // Resource observables follow later changes to these theme keys, so the brushes update
        // when the resources change instead of keeping a one-time lookup.
        row.Bind(Border.BackgroundProperty, row.GetResourceObservable("LorlatoSurface1"));
        row.Bind(Border.BorderBrushProperty, row.GetResourceObservable("LorlatoBorder"));
        // ReflectionBinding resolves "Description" against the item at runtime, so property names
        // here are checked only when the row is bound.
        row.Bind(ToolTip.TipProperty, new ReflectionBinding("Description"));
        // Direct catches presses on the border itself and Bubble catches presses that start on its
        // child controls and route upward.
        row.AddHandler(PointerPressedEvent, OnPaletteWidgetPointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // Column 1 is left empty as a fixed 8-pixel spacer, and the star column gives the labels
        // all width not taken by the icon and button.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,8,*,Auto"),
        };
        row.Child = grid;

        var icon = new Path
        {
            Width = 14,
            Height = 14,
            Stretch = Stretch.Uniform,
            StrokeThickness = 1.5,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(icon, 0);
        icon.Bind(Shape.StrokeProperty, icon.GetResourceObservable("LorlatoCyan"));
        // Uniform stretch scales whatever geometry IconData holds to fit the 14 by 14 box without
        // distortion.
        icon.Bind(Path.DataProperty, new ReflectionBinding("IconData"));
        grid.Children.Add(icon);

        var labels = new StackPanel();
        Grid.SetColumn(labels, 2);
        grid.Children.Add(labels);

        var nameText = new TextBlock();
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("DisplayName"));
        nameText.Bind(TextBlock.FontSizeProperty, nameText.GetResourceObservable("LorlatoFontSize11"));
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("LorlatoTextPrimary"));
        labels.Children.Add(nameText);

        var typeText = new TextBlock();
        typeText.Bind(TextBlock.TextProperty, new ReflectionBinding("Type"));
        typeText.Bind(TextBlock.FontSizeProperty, typeText.GetResourceObservable("LorlatoFontSize9"));
        typeText.Bind(TextBlock.ForegroundProperty, typeText.GetResourceObservable("LorlatoTextMuted"));
        labels.Children.Add(typeText);

        var addButton = new Button
        {
            Content = "+",
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(6, 2, 6, 2),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(addButton, 3);
        addButton.Bind(ForegroundProperty, addButton.GetResourceObservable("LorlatoCyan"));
        addButton.Bind(FontSizeProperty, addButton.GetResourceObservable("LorlatoFontSize13"));
        ToolTip.SetTip(addButton, "Add to the design");
        // The row's DataContext is the palette item, so the command is looked up on the
        // DataContext of the nearest ancestor Window.
        addButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.AddWidgetToDesignCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
        });
        // "." passes the row's own item, so the command receives the widget to add.
        addButton.Bind(Button.CommandParameterProperty, new ReflectionBinding("."));
        grid.Children.Add(addButton);

        return row;
    }

    private partial class ItemTemplates
    {
        /// <summary>A widget row of a palette category (BuildPaletteCategory): the palette row above.</summary>
        public static object BuildPaletteWidget(IServiceProvider serviceProvider) => BuildPaletteWidgetRow();
    }
}
