using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class SettingsWindow : Window
{
#if SETTINGS_WINDOW_REPEATS // repeats SettingsWindow.axaml.cs's constructor; the generated InitializeComponent is used
    public SettingsWindow()
    {
        InitializeComponent();
    }

    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
#endif

    /// <summary>
    /// Every card shares one template; the factory ignores the item and builds a fresh control
    /// tree, leaving the values to bindings on the inherited DataContext.
    /// </summary>
    public static IDataTemplate PairedServerItemTemplate { get; } =
        new FuncDataTemplate<object>((_, _) => CreatePairedServerItem());

    private static Control CreatePairedServerItem()
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius(3),
            Padding = new Thickness(10, 7, 10, 7),
            Margin = new Thickness(0, 0, 0, 6),
        };
        // Colours and sizes follow resource observables rather than one lookup, so they update
        // when the theme's resources change or once the control joins the tree.
        BindResource(border, Border.BackgroundProperty, "LorlatoSurface1");

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
        };
        border.Child = grid;

        var details = new StackPanel { Spacing = 2 };
        Grid.SetColumn(details, 0);
        grid.Children.Add(details);

        var name = new TextBlock { FontWeight = FontWeight.SemiBold };
        name.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        BindResource(name, TextBlock.FontSizeProperty, "LorlatoFontSize12");
        BindResource(name, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        details.Children.Add(name);

        var serverUrl = new TextBlock();
        serverUrl.Bind(TextBlock.TextProperty, new ReflectionBinding("ServerUrl"));
        BindResource(serverUrl, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(serverUrl, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        BindResource(serverUrl, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
        details.Children.Add(serverUrl);

        var token = new TextBlock();
        // A null MaskedToken shows no text, since StringFormat is not applied to null.
        token.Bind(TextBlock.TextProperty, new ReflectionBinding("MaskedToken") { StringFormat = "token {0}" });
        BindResource(token, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(token, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        details.Children.Add(token);

        var unpair = new Button
        {
            Content = "Unpair",
            Padding = new Thickness(10, 4, 10, 4),
            CornerRadius = new CornerRadius(3),
            VerticalAlignment = VerticalAlignment.Center,
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(1),
        };
        Grid.SetColumn(unpair, 1);
        BindResource(unpair, Button.FontSizeProperty, "LorlatoFontSize10");
        BindResource(unpair, Button.BorderBrushProperty, "LorlatoBorder");
        BindResource(unpair, Button.ForegroundProperty, "LorlatoTextMuted");
        // The card's DataContext is the server item, so the command is looked up on the window's
        // DataContext instead; the card only works inside a Window whose DataContext exposes
        // UnpairServerCommand (UnpairServerAsync's command).
        unpair.Bind(Button.CommandProperty, new ReflectionBinding("DataContext.UnpairServerCommand")
        {
            RelativeSource = new RelativeSource
            {
                Mode = RelativeSourceMode.FindAncestor,
                AncestorType = typeof(Window),
            },
        });
        // An empty binding passes the card's own DataContext, the server item, as the command
        // parameter, telling the workspace which pairing to remove.
        unpair.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        grid.Children.Add(unpair);

        return border;
    }

    private static void BindResource(Control control, AvaloniaProperty property, string key)
        => control.Bind(property, control.GetResourceObservable(key));
}
