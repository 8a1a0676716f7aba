using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Lorlato.App.Views;
public partial class WorkspaceWindow : Window
{
    private static Control BuildValueCell()
    {
        var border = new Border();
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("LorlatoBorder"));
        // Only the right and bottom edges are drawn, so neighbouring cells share a single line
        // instead of doubling it.
        border.BorderThickness = new Thickness(0.0, 0.0, 1.0, 1.0);
        border.MinWidth = 120.0;
        border.Bind(Border.BackgroundProperty, border.GetResourceObservable("LorlatoSurface0"));

        // A Panel stacks every child in the same area, and later children draw above earlier ones.
        var panel = new Panel();
        border.Child = panel;

        var nullText = CreateValueCellTextBox("LorlatoTextMuted");
        nullText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsNullDisplayed"));
        panel.Children.Add(nullText);

        var dirtyText = CreateValueCellTextBox("LorlatoNeonOrange");
        dirtyText.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsDirty"));
        panel.Children.Add(dirtyText);

        // This box has no visibility binding, so it is always shown and sits topmost.
        var valueText = CreateValueCellTextBox("LorlatoTextPrimary");
        valueText.Bind(ToolTip.TipProperty, new ReflectionBinding("DataType"));
        panel.Children.Add(valueText);

        return border;
    }

    private static TextBox CreateValueCellTextBox(string foregroundResourceKey)
    {
        var textBox = new TextBox();
        // Every box is bound two-way to the same Text, so an edit in any of them writes back to
        // it.
        textBox.Bind(TextBox.TextProperty, new ReflectionBinding("Text") { Mode = BindingMode.TwoWay });
        textBox.Bind(TextBox.FontFamilyProperty, textBox.GetResourceObservable("LorlatoCodeFont"));
        textBox.Bind(TextBox.FontSizeProperty, textBox.GetResourceObservable("LorlatoFontSize11"));
        // A transparent background lets the boxes underneath show through.
        textBox.Background = new ImmutableSolidColorBrush(Colors.Transparent);
        textBox.BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
        textBox.Padding = new Thickness(10.0, 4.0, 10.0, 4.0);
        textBox.Bind(TextBox.ForegroundProperty, textBox.GetResourceObservable(foregroundResourceKey));
        return textBox;
    }
}
