using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
#if WORKSPACE_WINDOW_REPEATS // the window's one constructor is WorkspaceWindow.ConstructorAndWiring.axaml.cs; this one and its drop handlers belong to another version (Settings.SettingsService, AppHeader, FileDropController)
    public WorkspaceWindow()
    {
        // Restores the saved layout before InitializeComponent so the window opens at its
        // remembered size and place; a width or height of zero or less falls back to 1180 by 760.
        var settings = Settings.SettingsService.LoadSnapshot();
        Width = settings.Workspace.WindowWidth > 0 ? settings.Workspace.WindowWidth : 1180;
        Height = settings.Workspace.WindowHeight > 0 ? settings.Workspace.WindowHeight : 760;
        // Only a saved X above zero restores the position, so a window saved at X zero or on a
        // screen to the left of the origin opens at the default place instead.
        if (settings.Workspace.WindowX > 0) Position = new Avalonia.PixelPoint(settings.Workspace.WindowX, settings.Workspace.WindowY);
        WindowState = settings.Workspace.Maximized ? WindowState.Maximized : WindowState.Normal;

        InitializeComponent();
        AppHeader.WindowRequested += (_, window) =>
        {
            if (window == WindowAction.ToggleMaximize) WindowState = WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        };
        AddHandler(DragDrop.DropEvent, Files_Drop);
        AddHandler(DragDrop.DragOverEvent, Files_DragOver);
        // Saves on Closed rather than on every move or resize; Bounds gives the client size, which
        // is fed back into Width and Height on the next start.
        Closed += (_, _) => Settings.SettingsService.SaveLayout(
            Position.X,
            Position.Y,
            Bounds.Width,
            Bounds.Height,
            WindowState == WindowState.Maximized);
    }

    private void Files_DragOver(object? sender, DragEventArgs e)
    {
        // Copy is offered only when the drop classifies to something, so unsupported data shows
        // the no-drop cursor.
        e.DragEffects = FileDropController.Classify(e) is null
            ? DragDropEffects.None
            : DragDropEffects.Copy;
    }

    /// <summary>
    /// async void is needed for the event handler signature; a drop with no WorkspaceViewModel as
    /// DataContext is ignored.
    /// </summary>
    private async void Files_Drop(object? sender, DragEventArgs e)
    {
        if (DataContext is ViewModels.WorkspaceViewModel viewModel)
            await FileDropController.HandleDropAsync(viewModel, e).ConfigureAwait(true);
    }
#endif

    private static Control BuildCatalogEntry()
    {
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };

        var name = new TextBlock();
        name.Bind(TextBlock.TextProperty, new Binding("DisplayName"));
        name.Bind(TextBlock.FontSizeProperty, name.GetResourceObservable("LorlatoFontSize11"));
        name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("LorlatoTextPrimary"));
        panel.Children.Add(name);

        var category = new TextBlock();
        category.Bind(TextBlock.TextProperty, new Binding("Category") { StringFormat = "[{0}]" });
        category.Bind(TextBlock.FontSizeProperty, category.GetResourceObservable("LorlatoFontSize10"));
        category.Bind(TextBlock.ForegroundProperty, category.GetResourceObservable("LorlatoCyan"));
        panel.Children.Add(category);

        return panel;
    }

    private static Control BuildProviderModelButton()
    {
        var button = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(6, 3),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
        };
        // The command lives on the window's view model, not on the model item, so the binding
        // walks up to the Window; the item itself becomes the parameter.
        button.Bind(Button.CommandProperty, new Binding("DataContext.UseProviderModelCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) },
        });
        button.Bind(Button.CommandParameterProperty, new Binding());
        ToolTip.SetTip(button, "Use this model for this tier");

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        button.Content = panel;

        var id = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        id.Bind(TextBlock.TextProperty, new Binding("Id"));
        id.Bind(TextBlock.FontFamilyProperty, id.GetResourceObservable("LorlatoCodeFont"));
        id.Bind(TextBlock.FontSizeProperty, id.GetResourceObservable("LorlatoFontSize10"));
        id.Bind(TextBlock.ForegroundProperty, id.GetResourceObservable("LorlatoTextPrimary"));
        panel.Children.Add(id);

        var context = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        context.Bind(TextBlock.TextProperty, new Binding("ContextWindow") { StringFormat = "{0:N0} ctx" });
        context.Bind(TextBlock.FontSizeProperty, context.GetResourceObservable("LorlatoFontSize9"));
        context.Bind(TextBlock.ForegroundProperty, context.GetResourceObservable("LorlatoTextMuted"));
        // Hides the context label when ContextWindow converts to false, such as zero or null.
        context.Bind(Visual.IsVisibleProperty, new Binding("ContextWindow"));
        panel.Children.Add(context);

        return button;
    }
}
