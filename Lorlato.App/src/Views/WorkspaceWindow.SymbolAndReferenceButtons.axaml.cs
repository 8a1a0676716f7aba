/*
 * Builds the row buttons for symbol matches and for references in code rather than markup. Each is
 * a transparent, borderless button whose content is a two-column grid: an auto-width label on the
 * left and a star-width main text on the right, filled by reflection bindings against the row's
 * data context. Symbol rows run the window view model's GoToSymbolCommand with the row item as
 * parameter. Reference rows keep the item in Tag and send clicks to OnReferenceClicked.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private Button CreateSymbolMatchButton()
    {
        // The brush's alpha byte is zero, so the background is fully transparent white.
        var button = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            BorderThickness = new Thickness(0d, 0d, 0d, 0d),
            Padding = new Thickness(8d, 3d, 8d, 3d),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        button.Bind(ToolTip.TipProperty, new ReflectionBinding("DisplayText"));
        // The button's own DataContext is the row item, so the binding walks up to the nearest
        // Window and reads the command from that window's DataContext.
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.GoToSymbolCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
        });
        // An empty path binds to the whole data context, so the command receives the match item
        // itself.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0d, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
            },
        };
        button.Content = grid;

        var kindText = new TextBlock();
        grid.Children.Add(kindText);
        Grid.SetColumn(kindText, 0);
        kindText.Bind(TextBlock.TextProperty, new ReflectionBinding("Kind"));
        // GetResourceObservable makes the font size and brush follow the named resources if they
        // change at runtime.
        kindText.Bind(TextBlock.FontSizeProperty, kindText.GetResourceObservable("LorlatoFontSize9"));
        kindText.Bind(TextBlock.ForegroundProperty, kindText.GetResourceObservable("LorlatoTextMuted"));
        kindText.Margin = new Thickness(0d, 0d, 8d, 0d);
        kindText.VerticalAlignment = VerticalAlignment.Center;
        // Each row has its own grid, so the Auto column is sized per row. A 58-unit minimum keeps
        // names lined up wherever kind labels are shorter than that.
        kindText.MinWidth = 58d;

        var nameText = new TextBlock();
        grid.Children.Add(nameText);
        Grid.SetColumn(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        nameText.Bind(TextBlock.FontSizeProperty, nameText.GetResourceObservable("LorlatoFontSize10"));
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("LorlatoTextSecondary"));
        nameText.VerticalAlignment = VerticalAlignment.Center;

        return button;
    }

    private Button CreateReferenceButton()
    {
        var button = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
            BorderThickness = new Thickness(0d, 0d, 0d, 0d),
            Padding = new Thickness(8d, 5d, 8d, 5d),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        // Tag holds the whole item, so the click handler can read it back from the sender.
        button.Bind(Control.TagProperty, new ReflectionBinding());
        // Reference rows use a click handler instead of a command binding.
        button.Click += OnReferenceClicked;

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0d, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
            },
        };
        button.Content = grid;

        var lineText = new TextBlock();
        grid.Children.Add(lineText);
        Grid.SetColumn(lineText, 0);
        // StringFormat prefixes the value; a Line of 42 shows as "Ln 42".
        lineText.Bind(TextBlock.TextProperty, new ReflectionBinding("Line") { StringFormat = "Ln {0}" });
        lineText.Bind(TextBlock.FontSizeProperty, lineText.GetResourceObservable("LorlatoFontSize10"));
        lineText.Bind(TextBlock.ForegroundProperty, lineText.GetResourceObservable("LorlatoTextMuted"));
        lineText.Margin = new Thickness(0d, 0d, 8d, 0d);
        lineText.VerticalAlignment = VerticalAlignment.Center;

        var pathText = new TextBlock();
        grid.Children.Add(pathText);
        Grid.SetColumn(pathText, 1);
        pathText.Bind(TextBlock.TextProperty, new ReflectionBinding("FilePath"));
        pathText.Bind(TextBlock.FontSizeProperty, pathText.GetResourceObservable("LorlatoFontSize11"));
        pathText.Bind(TextBlock.ForegroundProperty, pathText.GetResourceObservable("LorlatoTextPrimary"));
        // Long paths wrap inside the star column instead of widening the row.
        pathText.TextWrapping = TextWrapping.Wrap;

        return button;
    }
}
