using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds one card template for a container item. Every text and colour comes from reflection
    /// bindings on the item's DataContext, so these property names must match the item type
    /// exactly.
    /// </summary>
    private static Control BuildLiveContainerCard()
    {
        var card = new Border
        {
            BorderThickness = new Thickness(1, 1, 1, 1),
            CornerRadius = new CornerRadius(3, 3, 3, 3),
            Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(0, 0, 0, 6)
        };
        BindResource(card, Border.BackgroundProperty, "LorlatoSurface1");
        BindResource(card, Border.BorderBrushProperty, "LorlatoBorder");

        var body = new StackPanel { Spacing = 4 };
        card.Child = body;

        // Auto columns keep the dot and state label at their natural width while the name takes
        // the remaining space and trims with an ellipsis.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        body.Children.Add(header);

        var statusDot = new Ellipse
        {
            Width = 8,
            Height = 8,
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(statusDot, 0);
        statusDot.Bind(Shape.FillProperty, new ReflectionBinding("StatusColor"));
        header.Children.Add(statusDot);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new ReflectionBinding("Name"));
        BindResource(nameText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(nameText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        header.Children.Add(nameText);

        var stateText = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        Grid.SetColumn(stateText, 2);
        stateText.Bind(TextBlock.TextProperty, new ReflectionBinding("StateText"));
        BindResource(stateText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        // The state label shares the dot's StatusColor, so both always show the same colour for a
        // given state.
        stateText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("StatusColor"));
        header.Children.Add(stateText);

        var imageText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        imageText.Bind(TextBlock.TextProperty, new ReflectionBinding("Image"));
        BindResource(imageText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(imageText, TextBlock.ForegroundProperty, "LorlatoTextSecondary");
        body.Children.Add(imageText);

        var statusText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        statusText.Bind(TextBlock.TextProperty, new ReflectionBinding("Status"));
        BindResource(statusText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(statusText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        body.Children.Add(statusText);

        var portsText = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        portsText.Bind(TextBlock.TextProperty, new ReflectionBinding("PortsText"));
        BindResource(portsText, TextBlock.FontFamilyProperty, "LorlatoCodeFont");
        BindResource(portsText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
        BindResource(portsText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        body.Children.Add(portsText);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Margin = new Thickness(0, 2, 0, 0)
        };
        body.Children.Add(actions);

        var startButton = CreateActionButton("Start", "LorlatoSurface1", "LorlatoNeonGreen", "LorlatoBorder", "StartLiveContainerCommand");
        // Start and Stop bind to opposite values of IsRunning, so exactly one of them is visible
        // at a time.
        startButton.Bind(Visual.IsVisibleProperty, new ReflectionBinding("!IsRunning"));
        actions.Children.Add(startButton);

        var stopButton = CreateActionButton("Stop", "LorlatoSurface1", "LorlatoNeonOrange", "LorlatoBorder", "StopLiveContainerCommand");
        stopButton.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsRunning"));
        actions.Children.Add(stopButton);

        var logsButton = CreateActionButton("Logs", "LorlatoSurface1", "LorlatoCyan", "LorlatoBorder", "ShowContainerLogsCommand");
        ToolTip.SetTip(logsButton, "Show this container's recent log output");
        actions.Children.Add(logsButton);

        var shellButton = CreateActionButton("Shell", "LorlatoSurface1", "LorlatoCyan", "LorlatoBorder", "OpenContainerShellCommand");
        // Shell appears only while the container is running, so a shell is never offered for a
        // stopped container.
        shellButton.Bind(Visual.IsVisibleProperty, new ReflectionBinding("IsRunning"));
        ToolTip.SetTip(shellButton, "Run commands inside this container");
        actions.Children.Add(shellButton);

        var removeButton = CreateActionButton("Remove", "LorlatoErrorTint", "LorlatoNeonRed", "LorlatoNeonRed", "RemoveLiveContainerCommand");
        actions.Children.Add(removeButton);

        return card;
    }

    /// <summary>
    /// The three resource keys are looked up at runtime, so a misspelt key leaves that brush or
    /// size unset instead of throwing.
    /// </summary>
    private static Button CreateActionButton(string content, string backgroundKey, string foregroundKey, string borderKey, string commandName)
    {
        var button = new Button
        {
            Content = content,
            Padding = new Thickness(8, 3, 8, 3),
            CornerRadius = new CornerRadius(3, 3, 3, 3),
            BorderThickness = new Thickness(1, 1, 1, 1)
        };
        BindResource(button, TemplatedControl.FontSizeProperty, "LorlatoFontSize9");
        BindResource(button, TemplatedControl.BackgroundProperty, backgroundKey);
        BindResource(button, TemplatedControl.ForegroundProperty, foregroundKey);
        BindResource(button, TemplatedControl.BorderBrushProperty, borderKey);
        // Commands live on the window's view model, not on the card's item, so the binding climbs
        // to the enclosing Window and reads its DataContext. Renaming a command there silently
        // leaves the button inert, because reflection bindings fail without a compile error.
        button.Bind(Button.CommandProperty, new ReflectionBinding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        });
        // An empty binding passes the card's own DataContext, the container item, as the
        // parameter, so one window-level command serves every card.
        button.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        return button;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    private static void BindResource(Control target, AvaloniaProperty property, string resourceKey)
    {
        // Binding to the resource observable rather than reading the value once lets the control
        // follow theme or resource changes after it is built.
        target.Bind(property, target.GetResourceObservable(resourceKey));
    }
#endif
}
