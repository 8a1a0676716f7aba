using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    /// <summary>
    /// Builds one row of the changed-files list; bindings assume a DataContext carrying BadgeText,
    /// BadgeColor, FileName, DirectoryPath and DiffSummary.
    /// </summary>
    private static Control BuildGitChangeItem()
    {
        var root = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 4, 6, 4),
            Margin = new Thickness(0, 0, 0, 4)
        };
        BindResource(root, Border.BackgroundProperty, "LorlatoSurface1");
        BindResource(root, Border.BorderBrushProperty, "LorlatoBorder");

        // Columns are badge, name (takes the remaining width), diff summary, discard, stage;
        // indices set below must match this order.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto") };
        root.Child = grid;

        var badge = new Border
        {
            Width = 18,
            Height = 18,
            CornerRadius = new CornerRadius(3),
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(badge, 0);
        BindResource(badge, Border.BackgroundProperty, "LorlatoWarningTint");
        grid.Children.Add(badge);

        var badgeText = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Text and foreground come from the item, but the badge background stays the fixed warning
        // tint resource for every status.
        badgeText.Bind(TextBlock.TextProperty, new ReflectionBinding("BadgeText"));
        BindResource(badgeText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        badgeText.Bind(TextBlock.ForegroundProperty, new ReflectionBinding("BadgeColor"));
        badge.Child = badgeText;

        // The select button fills the stretch column so the whole name area is clickable, while
        // discard and stage stay separate targets.
        var selectButton = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(selectButton, 1);
        selectButton.Bind(Button.CommandProperty, WindowCommand("SelectGitChangeCommand"));
        // An empty-path binding passes the row's own DataContext, the change item, as the
        // parameter to the window command.
        selectButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        grid.Children.Add(selectButton);

        var namePanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Center
        };
        selectButton.Content = namePanel;

        var fileName = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center
        };
        fileName.Bind(TextBlock.TextProperty, new ReflectionBinding("FileName"));
        BindResource(fileName, TextBlock.FontSizeProperty, "LorlatoFontSize11");
        BindResource(fileName, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
        namePanel.Children.Add(fileName);

        var directoryPath = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        directoryPath.Bind(TextBlock.TextProperty, new ReflectionBinding("DirectoryPath"));
        BindResource(directoryPath, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(directoryPath, TextBlock.ForegroundProperty, "LorlatoTextMuted");
        namePanel.Children.Add(directoryPath);

        var diffSummary = new TextBlock
        {
            Margin = new Thickness(6, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(diffSummary, 2);
        diffSummary.Bind(TextBlock.TextProperty, new ReflectionBinding("DiffSummary"));
        BindResource(diffSummary, TextBlock.FontSizeProperty, "LorlatoFontSize10");
        BindResource(diffSummary, TextBlock.ForegroundProperty, "LorlatoNeonOrange");
        grid.Children.Add(diffSummary);

        var discardButton = new Button
        {
            Content = "↩",
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4, 2, 4, 2)
        };
        Grid.SetColumn(discardButton, 3);
        BindResource(discardButton, TemplatedControl.ForegroundProperty, "LorlatoTextMuted");
        BindResource(discardButton, TemplatedControl.FontSizeProperty, "LorlatoFontSize10");
        ToolTip.SetTip(discardButton, "Discard changes in this file");
        discardButton.Bind(Button.CommandProperty, WindowCommand("DiscardFileChangesCommand"));
        discardButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        grid.Children.Add(discardButton);

        var stageButton = new Button
        {
            Content = "+",
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(4, 2, 4, 2)
        };
        Grid.SetColumn(stageButton, 4);
        BindResource(stageButton, TemplatedControl.ForegroundProperty, "LorlatoNeonGreen");
        BindResource(stageButton, TemplatedControl.FontSizeProperty, "LorlatoFontSize11");
        ToolTip.SetTip(stageButton, "Stage this file");
        stageButton.Bind(Button.CommandProperty, WindowCommand("StageFileCommand"));
        stageButton.Bind(Button.CommandParameterProperty, new ReflectionBinding());
        grid.Children.Add(stageButton);

        return root;
    }

#if WORKSPACE_WINDOW_REPEATS // repeats WorkspaceWindow.QueuedMessageItem.axaml.cs, whose copy is built
    /// <summary>
    /// Binds through a resource observable instead of a one-time lookup, so the value follows theme
    /// or resource changes after the row is built.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        // The lookup starts from this control and walks up its ancestors, so a key only resolves
        // once the control is attached to a tree that defines it.
        control.Bind(property, control.GetResourceObservable(key));
    }
#endif

    /// <summary>
    /// Resolves a command on the hosting window's DataContext rather than the row's, so each row's
    /// buttons reach the window view model while their CommandParameter stays the row item.
    /// </summary>
    private static ReflectionBinding WindowCommand(string commandName)
    {
        // Path starts with "DataContext." because the relative source is the Window control
        // itself, not its view model.
        return new ReflectionBinding("DataContext." + commandName)
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
        };
    }
}
