/*
 * Builds, in code, a chip for one prompt-context item: a bordered horizontal row holding the
 * item's name and a remove button. Colors and font sizes come from named theme resources, while
 * the text and the remove action bind to the chip's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
	private static Control BuildPromptContextItem()
	{
		var border = new Border
		{
			BorderThickness = new Thickness(1),
			CornerRadius = new CornerRadius(4),
			Padding = new Thickness(6, 2, 6, 2),
		};
		// Resource observables track the key, so the brushes update if the resource value changes.
		border.Bind(Border.BackgroundProperty, border.GetResourceObservable("LorlatoSurface1"));
		border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("LorlatoBorderHover"));

		var panel = new StackPanel
		{
			Orientation = Orientation.Horizontal,
			Spacing = 4,
		};
		border.Child = panel;

		var nameText = new TextBlock
		{
			VerticalAlignment = VerticalAlignment.Center,
		};
		// Reads Name from the data context by reflection at runtime.
		nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
		nameText.Bind(TextBlock.FontSizeProperty, nameText.GetResourceObservable("LorlatoFontSize10"));
		nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("LorlatoTextPrimary"));
		panel.Children.Add(nameText);

		var removeButton = new Button
		{
			Content = "×",
			Background = Brushes.Transparent,
			Padding = new Thickness(2, 0, 2, 0),
		};
		removeButton.Bind(Button.ForegroundProperty, removeButton.GetResourceObservable("LorlatoTextMuted"));
		removeButton.Bind(Button.FontSizeProperty, removeButton.GetResourceObservable("LorlatoFontSize10"));
		// The command sits on the window's data context rather than the item's, so the binding
		// climbs to the nearest ancestor Window.
		removeButton.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.RemoveFromContextCommand")
		{
			RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
			{
				AncestorType = typeof(Window),
			},
		});
		// An empty binding passes the chip's own data context, which is the item the command
		// should remove.
		removeButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
		ToolTip.SetTip(removeButton, "Remove from prompt context");
		panel.Children.Add(removeButton);

		return border;
	}
}
