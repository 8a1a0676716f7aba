/*
 * Builds one editable value cell in code: a bordered panel holding a single borderless,
 * transparent text box whose fonts and colours come from theme resources. BuildValueCell takes the
 * box from CreateValueCellTextBox, binds its colour to the cell's state and its tooltip to
 * DataType, and wraps it in the border.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Lorlato.App.Views;
public partial class WorkspaceWindow : Window
{
    private static Control BuildValueCell()
    {
        var border = new Border();
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("LorlatoBorder"));
        // Only the right and bottom edges get a line, so neighbouring cells share one divider
        // instead of drawing two.
        border.BorderThickness = new Thickness(0.0, 0.0, 1.0, 1.0);
        border.MinWidth = 120.0;
        border.Bind(Border.BackgroundProperty, border.GetResourceObservable("LorlatoSurface0"));

        var panel = new Panel();
        border.Child = panel;

        // One box takes every edit, so it keeps the focus while typing; its colour follows the
        // cell: muted while it is SQL NULL, orange once edited.
        var valueText = CreateValueCellTextBox("LorlatoTextPrimary");
        // Values arrive as IsNullDisplayed, IsDirty, then the three brushes. IsDirty is tested
        // first, so a NULL cell that has been edited shows orange rather than muted.
        valueText.Bind(TextBox.ForegroundProperty, new MultiBinding
        {
            Converter = new FuncMultiValueConverter<object?, object?>(v => v.ToArray() switch
            {
                [_, true, _, var orange, _] => orange,
                [true, _, var muted, _, _] => muted,
                [.., var primary] => primary,
            }),
            Bindings =
            {
                new ReflectionBinding("IsNullDisplayed"), new ReflectionBinding("IsDirty"), new DynamicResourceExtension("LorlatoTextMuted"),
                new DynamicResourceExtension("LorlatoNeonOrange"), new DynamicResourceExtension("LorlatoTextPrimary"),
            },
        });
        // Reflection bindings resolve by name against the row object at runtime.
        valueText.Bind(ToolTip.TipProperty, new ReflectionBinding("DataType"));
        panel.Children.Add(valueText);

        return border;
    }

    private static TextBox CreateValueCellTextBox(string foregroundResourceKey)
    {
        var textBox = new TextBox();
        // Two-way, so typing writes back to the row's Text.
        textBox.Bind(TextBox.TextProperty, new ReflectionBinding("Text") { Mode = BindingMode.TwoWay });
        textBox.Bind(TextBox.FontFamilyProperty, textBox.GetResourceObservable("LorlatoCodeFont"));
        textBox.Bind(TextBox.FontSizeProperty, textBox.GetResourceObservable("LorlatoFontSize11"));
        textBox.Background = new ImmutableSolidColorBrush(Colors.Transparent);
        textBox.BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
        textBox.Padding = new Thickness(10.0, 4.0, 10.0, 4.0);
        textBox.Bind(TextBox.ForegroundProperty, textBox.GetResourceObservable(foregroundResourceKey));
        return textBox;
    }
}
