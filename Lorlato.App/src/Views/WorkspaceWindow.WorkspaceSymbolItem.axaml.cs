/*
 * Builds in code the visual for one workspace symbol entry: a transparent, borderless, full-width
 * button holding a grid with the symbol kind on the left and the qualified name stacked above its
 * location beside it. Text, tooltip, command and parameter come from reflection bindings against
 * the item's data context, while font sizes and colours follow named resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media.Immutable;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Takes no item and returns a new control on each call; the item reaches it later as its
    /// DataContext.
    /// </summary>
    private static Control BuildWorkspaceSymbolItem()
    {
        var button = new Button
        {
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(8, 5, 8, 5),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left
        };
        button.Bind(ToolTip.TipProperty, new ReflectionBinding("FilePath"));
        // The command belongs to the window's view model rather than the item, so this binding
        // climbs to the nearest ancestor Window and reads GoToWorkspaceSymbolCommand from its
        // DataContext.
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.GoToWorkspaceSymbolCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // A binding with no path passes the whole item as the command parameter.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());

        // Three columns are declared, but children go only into columns 0 and 1, so the last Auto
        // column stays empty.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };
        button.Content = grid;

        var kindText = new TextBlock
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center,
            MinWidth = 58
        };
        Grid.SetColumn(kindText, 0);
        kindText.Bind(TextBlock.TextProperty, new ReflectionBinding("Kind"));
        // Resource observables re-apply the value whenever the named resource changes instead of
        // reading it once.
        kindText.Bind(TextBlock.FontSizeProperty, kindText.GetResourceObservable("LorlatoFontSize9"));
        kindText.Bind(TextBlock.ForegroundProperty, kindText.GetResourceObservable("LorlatoCyan"));
        grid.Children.Add(kindText);

        var details = new StackPanel
        {
            Spacing = 1
        };
        Grid.SetColumn(details, 1);
        grid.Children.Add(details);

        var nameText = new TextBlock();
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("QualifiedName"));
        nameText.Bind(TextBlock.FontSizeProperty, nameText.GetResourceObservable("LorlatoFontSize11"));
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("LorlatoTextPrimary"));
        details.Children.Add(nameText);

        var locationText = new TextBlock();
        locationText.Bind(TextBlock.TextProperty, new ReflectionBinding("LocationText"));
        locationText.Bind(TextBlock.FontSizeProperty, locationText.GetResourceObservable("LorlatoFontSize9"));
        locationText.Bind(TextBlock.ForegroundProperty, locationText.GetResourceObservable("LorlatoTextMuted"));
        details.Children.Add(locationText);

        return button;
    }
}
