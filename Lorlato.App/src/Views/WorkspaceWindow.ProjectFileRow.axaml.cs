using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Lorlato.App.ViewModels;
using Path = Avalonia.Controls.Shapes.Path;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
#if WORKSPACE_WINDOW_REPEATS // the window's one constructor is WorkspaceWindow.ConstructorAndWiring.axaml.cs, and WorkspaceWindow.MenuAndPanelHandlers.axaml.cs's tap handler over the tree's ProjectFileItem rows is built; these belong to another version (a Terminal control with Start, ProjectFileTreeItemViewModel)
    public WorkspaceWindow()
    {
        InitializeComponent();

        // The terminal starts only once the window is open and is disposed as it closes, so its
        // lifetime matches the window's.
        Opened += (_, _) => Terminal.Start();
        Closing += (_, _) => Terminal.Dispose();
    }

    // File-explorer row: single tap on the name opens the file.
    private void OnProjectFileTapped(object? sender, TappedEventArgs e)
    {
        // Directory rows ignore the tap; only file rows open.
        if ((sender as Control)?.DataContext is ProjectFileTreeItemViewModel item && !item.IsDirectory)
        {
            if (DataContext is WorkspaceViewModel viewModel)
            {
                // The command acts on SelectedProjectFile, so the tapped item must be selected
                // before it runs.
                viewModel.SelectedProjectFile = item;
                viewModel.OpenSelectedProjectFileCommand.Execute(null);
            }
        }
    }
#endif

    // Row of the project file tree: folder/file glyph, name and AI-context marker,
    // with a context menu for the common file actions.
    private Control BuildProjectFileRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
            Margin = new Thickness(0, 2, 0, 2),
        };

        // Delete also passes the row's item and gets the red resource brush to set it apart.
        var deleteItem = CreateWorkspaceMenuItem("Delete", "DeleteProjectItemCommand", passItem: true);
        deleteItem.Bind(TemplatedControl.ForegroundProperty, deleteItem.GetResourceObservable("LorlatoNeonRed"));

        row.ContextMenu = new ContextMenu
        {
            Items =
            {
                CreateWorkspaceMenuItem("Open", "OpenSelectedProjectFilesCommand"),
                CreateWorkspaceMenuItem("Open in Design View", "OpenSelectedInDesignViewCommand"),
                new Separator(),
                CreateWorkspaceMenuItem("Add to AI Context", "AddSelectionToContextCommand"),
                CreateWorkspaceMenuItem("Remove from AI Context", "RemoveSelectionFromContextCommand"),
                new Separator(),
                CreateWorkspaceMenuItem("Reveal in File Explorer", "RevealInExplorerCommand", passItem: true),
                CreateWorkspaceMenuItem("Copy Full Path", "CopyItemPathCommand", passItem: true),
                new Separator(),
                deleteItem,
            },
        };

        // Folder and file icons share column 0; their visibility bindings on IsDirectory and
        // !IsDirectory show exactly one.
        var folderIcon = CreateRowIcon(
            "M3 7a2 2 0 0 1 2-2h4l2 2h8a2 2 0 0 1 2 2v8a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2z",
            "LorlatoCyan",
            "IsDirectory");
        row.Children.Add(folderIcon);

        var fileIcon = CreateRowIcon(
            "M13 3H6a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h12a2 2 0 0 0 2-2V8z M13 3v5h5",
            "LorlatoTextMuted",
            "!IsDirectory");
        row.Children.Add(fileIcon);

        var nameText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Cursor = new Cursor(StandardCursorType.Hand),
        };
        // Name sits in column 1, after the icon column; the marker takes the star column 2.
        Grid.SetColumn(nameText, 1);
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameText.Bind(TextBlock.ForegroundProperty, nameText.GetResourceObservable("LorlatoTextPrimary"));
        // The handler also takes bubbled taps, so a tap on the text's inner parts still opens the
        // file.
        nameText.AddHandler(InputElement.TappedEvent, OnProjectFileTapped, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        ToolTip.SetTip(nameText, "Open this file");
        row.Children.Add(nameText);

        var contextMarker = new Ellipse
        {
            Width = 6,
            Height = 6,
            Margin = new Thickness(8, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(contextMarker, 2);
        contextMarker.Bind(Shape.FillProperty, contextMarker.GetResourceObservable("LorlatoCyan"));
        // The dot is shown only while the item is in the AI context.
        contextMarker.Bind(Visual.IsVisibleProperty, new Binding("IsIncludedInContext"));
        ToolTip.SetTip(contextMarker, "In the AI context");
        row.Children.Add(contextMarker);

        return row;
    }

    private static MenuItem CreateWorkspaceMenuItem(string header, string commandName, bool passItem = false)
    {
        var menuItem = new MenuItem { Header = header };
        // A context menu is not in the window's visual tree, so the command is found through the
        // window's DataContext rather than the row's, up the logical tree the menu shares with its row.
        menuItem.Bind(MenuItem.CommandProperty, new Binding($"DataContext.{commandName}")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window), Tree = TreeType.Logical },
        });
        if (passItem)
        {
            // An empty binding passes the row's own item, so these commands act on that item
            // instead of the selection.
            menuItem.Bind(MenuItem.CommandParameterProperty, new Binding());
        }
        return menuItem;
    }

    private static Path CreateRowIcon(string geometry, string strokeResourceKey, string visibilityPath)
    {
        var icon = new Path
        {
            Width = 13,
            Height = 13,
            Stretch = Stretch.Uniform,
            StrokeThickness = 1.4,
            Margin = new Thickness(0, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Data = Geometry.Parse(geometry),
        };
        Grid.SetColumn(icon, 0);
        // Resource observables keep the brushes in step when the theme resources change.
        icon.Bind(Shape.StrokeProperty, icon.GetResourceObservable(strokeResourceKey));
        icon.Bind(Visual.IsVisibleProperty, new Binding(visibilityPath));
        return icon;
    }
}
