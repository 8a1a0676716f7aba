using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Lorlato.App.Services;
using Lorlato.App.ViewModels;
using Lorlato.Client;
using Lorlato.McpServer;
using Lorlato.Server;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
#if WORKSPACE_WINDOW_REPEATS // the window's one constructor is WorkspaceWindow.ConstructorAndWiring.axaml.cs
    /// <summary>
    /// Window hosting the workspace; the pointer and key handlers are attached in the tunnel phase
    /// so they see input before child controls can mark it handled.
    /// </summary>
    public WorkspaceWindow()
    {
        InitializeComponent();
        AddHandler(KeyDownEvent, OnWorkspaceKeyDown, RoutingStrategies.Tunnel);
        AddHandler(PointerPressedEvent, OnWorkspacePointerPressed, RoutingStrategies.Tunnel);
        AddHandler(PointerReleasedEvent, OnWorkspacePointerReleased, RoutingStrategies.Tunnel);
        AddHandler(PointerMovedEvent, OnWorkspacePointerMoved, RoutingStrategies.Tunnel);
        Opened += OnOpened;
        Closed += OnClosed;
    }
#endif

    /// <summary>
    /// Builds one row of the detection list; bindings are reflection paths resolved against the
    /// row's DataContext, so each item needs IsDetected, Name, Language and StatusText.
    /// </summary>
    private static Control BuildDetectionRow()
    {
        // Column widths: the dot sizes to content, the name column is a fixed 170 pixels so names
        // line up across rows, the language takes the remaining space and the status sizes to its
        // text.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(170, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                new ColumnDefinition(GridLength.Auto)
            },
            Margin = new Thickness(0, 0, 0, 6)
        };

        // Both dots share one cell; their visibility bindings are opposite, so exactly one shows
        // for any boolean IsDetected.
        var indicator = new Panel
        {
            Width = 10,
            Height = 10,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 8, 0)
        };
        Grid.SetColumn(indicator, 0);
        row.Children.Add(indicator);

        var missingDot = new Ellipse { Width = 10, Height = 10 };
        indicator.Children.Add(missingDot);
        // Fills come from resource observables, so a theme change recolours existing rows without
        // rebuilding them.
        missingDot.Bind(Shape.FillProperty, missingDot.GetResourceObservable("LorlatoTextMuted"));
        missingDot.Bind(Visual.IsVisibleProperty, new ReflectionBinding("!IsDetected"));

        var detectedDot = new Ellipse { Width = 10, Height = 10 };
        indicator.Children.Add(detectedDot);
        detectedDot.Bind(Shape.FillProperty, detectedDot.GetResourceObservable("LorlatoNeonGreen"));
        detectedDot.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsDetected"));

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(nameText, 1);
        row.Children.Add(nameText);
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        nameText.Bind(TextBlock.FontSizeProperty, nameText.GetResourceObservable("LorlatoFontSize13"));
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("LorlatoTextPrimary"));

        var languageText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(languageText, 2);
        row.Children.Add(languageText);
        languageText.Bind(TextBlock.TextProperty, new ReflectionBinding("Language"));
        languageText.Bind(TextBlock.FontSizeProperty, languageText.GetResourceObservable("LorlatoFontSize12"));
        languageText.Bind(TextBlock.ForegroundProperty, languageText.GetResourceObservable("LorlatoTextMuted"));

        var statusText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(statusText, 3);
        row.Children.Add(statusText);
        statusText.Bind(TextBlock.TextProperty, new ReflectionBinding("StatusText"));
        // Status text uses the code font; its size and colour follow the same resource lookups as
        // the other columns.
        statusText.Bind(TextBlock.FontFamilyProperty, statusText.GetResourceObservable("LorlatoCodeFont"));
        statusText.Bind(TextBlock.FontSizeProperty, statusText.GetResourceObservable("LorlatoFontSize12"));
        statusText.Bind(TextBlock.ForegroundProperty, statusText.GetResourceObservable("LorlatoCyan"));

        return row;
    }
}
