/*
 * Code-behind for the settings window: it fills the theme box with labelled entries, draws the
 * pairing link as a QR image, and forwards each choice to the bound WorkspaceViewModel. The theme,
 * UI font and code font handlers write the chosen value onto the view model, then call
 * PersistAppearance. Theme labels are built in the constructor and parsed back to bare names in
 * OnThemeSelectionChanged, so the two must agree on the label format. The marketplace buttons add
 * entries to the view model's MarketplaceItems, and the navigation buttons switch the workspace
 * view and then close this window.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Interactivity;
using Lorlato.App.ViewModels;
using Lorlato.App.Themes;

namespace Lorlato.App.Views;

public partial class SettingsWindow : Window
{
        public SettingsWindow()
        {
                InitializeComponent();
                // One entry per theme, labelled "Name (Dark)" or "Name (Light)", in the Theme menu's order.
                foreach (var theme in ThemeManager.AvailableThemes)
                {
                        // The label must start with the bare theme name, because
                        // OnThemeSelectionChanged keeps only the text before the first "(". For
                        // example, a theme "Nord" labelled "Nord (Dark, default)" is read back as
                        // "Nord".
                        var kind = ThemeManager.IsLightTheme(theme) ? "Light" : "Dark";
                        ThemeComboBox.Items.Add(new ComboBoxItem { Content = theme == ThemeManager.DefaultTheme ? $"{theme} ({kind}, default)" : $"{theme} ({kind})" });
                }
        }

    /// <summary>The pairing link as its QR code (QrCodeRenderer's modules, dark on white); nothing for no link.</summary>
    public static FuncValueConverter<string?, IImage?> QrCodeImage { get; } = new(text =>
    {
        // BuildScaled gives null for no link; otherwise it gives the module matrix and the side of
        // one module in pixels.
        if (QrCodeRenderer.BuildScaled(text) is not { } scaled)
        {
            return null;
        }

        var (matrix, cell) = scaled;
        // The image side uses only the first dimension, so the matrix is taken as square. For
        // example, 25 modules at a cell of 8 gives a 200-pixel square.
        var size = matrix.GetLength(0) * cell;
        var modules = new GeometryGroup();
        for (var x = 0; x < matrix.GetLength(0); x++)
        {
            for (var y = 0; y < matrix.GetLength(1); y++)
            {
                // The first index is the column and the second the row; each set module becomes
                // one cell-sized square at (x * cell, y * cell).
                if (matrix[x, y]) modules.Children.Add(new RectangleGeometry(new Rect(x * cell, y * cell, cell, cell)));
            }
        }

        var drawing = new DrawingGroup();
        // The white background is added before the black modules so it is painted underneath them.
        drawing.Children.Add(new GeometryDrawing { Brush = Brushes.White, Geometry = new RectangleGeometry(new Rect(0, 0, size, size)) });
        drawing.Children.Add(new GeometryDrawing { Brush = Brushes.Black, Geometry = modules });
        return new DrawingImage(drawing);
    });


    protected override void OnDataContextChanged(EventArgs e)
    {
        // Setting SelectedIndex below raises SelectionChanged, so OnThemeSelectionChanged runs and
        // applies and persists the current theme again.
        base.OnDataContextChanged(e);

        // Initialize theme combo box selection to match the current global theme
        if (DataContext is WorkspaceViewModel viewModel && ThemeComboBox != null)
        {
            // The box lists the themes in AvailableThemes' order; an unknown name leaves it
            // unselected, so opening the window does not switch the theme.
            ThemeComboBox.SelectedIndex = Array.IndexOf(ThemeManager.AvailableThemes, viewModel.CurrentThemeName);
        }
    }

    private void OnUiFontSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (DataContext is not WorkspaceViewModel viewModel)
        {
            return;
        }

        if (sender is not ComboBox comboBox)
        {
            return;
        }

        // Font items are plain strings; a null selection or any other item type leaves the view
        // model unchanged.
        if (comboBox.SelectedItem is not string selectedFont)
        {
            return;
        }

        viewModel.UiFontName = selectedFont;
        // Persisting after the assignment saves the new font along with the rest of the appearance
        // settings.
        viewModel.PersistAppearance();
    }

    private void OnCodeFontSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (DataContext is not WorkspaceViewModel viewModel)
        {
            return;
        }

        if (sender is not ComboBox comboBox)
        {
            return;
        }

        if (comboBox.SelectedItem is not string selectedFont)
        {
            return;
        }

        viewModel.CodeFontName = selectedFont;
        viewModel.PersistAppearance();
    }

    private void OnThemeSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // ThemeComboBox is null-checked because this handler can fire from the SelectedIndex
        // assignment in OnDataContextChanged.
        var selectedItem = ThemeComboBox?.SelectedItem as ComboBoxItem;
        if (selectedItem is null)
        {
            return;
        }

        var itemLabel = selectedItem.Content as string;
        if (itemLabel is null)
        {
            return;
        }

        // Turns a label such as "Nord (Light)" back into "Nord"; a label without "(" is only
        // trimmed.
        var actualThemeName = itemLabel.Contains("(") ? itemLabel.Split('(')[0].Trim() : itemLabel.Trim();

        // Apply the theme live
        ThemeManager.ApplyTheme(actualThemeName);

        // Update view model persistence
        if (DataContext is WorkspaceViewModel viewModel)
        {
            // The theme is already applied above even when no view model is bound; only
            // persistence needs the view model.
            viewModel.CurrentThemeName = actualThemeName;
            viewModel.PersistAppearance();
        }
    }

    private async void OnAddLocalFolderClicked(object? sender, RoutedEventArgs e)
    {
        var storageProvider = StorageProvider;
        var options = new Avalonia.Platform.Storage.FolderPickerOpenOptions
        {
            Title = "Select Plugin, Skill, or MCP Server Directory",
            AllowMultiple = false
        };

        // A cancelled picker returns an empty list, so nothing is added.
        var result = await storageProvider.OpenFolderPickerAsync(options);
        if (result.Count > 0)
        {
            if (DataContext is WorkspaceViewModel viewModel)
            {
                var localPath = result[0].Path.LocalPath;
                // Trimming the trailing separator keeps GetFileName from returning an empty name,
                // so "/home/me/tools/" yields "tools".
                var folderName = System.IO.Path.GetFileName(localPath.TrimEnd(System.IO.Path.DirectorySeparatorChar));

                // The "N" format gives 32 hex digits without hyphens as the new item's Id. The
                // item is marked installed straight away.
                viewModel.MarketplaceItems.Add(new Lorlato.Core.Models.MarketplaceItem
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Name = folderName,
                    Description = $"Imported from local disk: {localPath}",
                    Category = Lorlato.Core.Models.MarketplaceCategory.UiPlugin,
                    Author = "Local User",
                    IsInstalled = true
                });
            }
        }
    }

    private void OnInstallFromGitClicked(object? sender, RoutedEventArgs e)
    {
        if (DataContext is WorkspaceViewModel viewModel)
        {
            // Adds a fixed entry; no repository URL is read here.
            viewModel.MarketplaceItems.Add(new Lorlato.Core.Models.MarketplaceItem
            {
                Id = Guid.NewGuid().ToString("N"),
                Name = "Gitingest Git Compactor",
                Description = "Lightweight prompt extractor cloned from Git repository URL.",
                Category = Lorlato.Core.Models.MarketplaceCategory.AgentSkill,
                Author = "repo-author",
                IsInstalled = true
            });
        }
    }

    private void OnCloseClicked(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private void OnOpenRouterSettingsClicked(object? sender, RoutedEventArgs e)
    {
        // Each navigation button goes through OpenWorkspaceView, so it switches the workspace view
        // and then closes this window.
        OpenWorkspaceView(vm => vm.SwitchToAutoRouter());
    }

    private void OnOpenAutoContinueSettingsClicked(object? sender, RoutedEventArgs e)
    {
        OpenWorkspaceView(vm => vm.SwitchToAutoContinue());
    }

    private void OnOpenUsageSettingsClicked(object? sender, RoutedEventArgs e)
    {
        OpenWorkspaceView(vm => vm.SwitchToUsage());
    }

    private void OnOpenDevToolsSettingsClicked(object? sender, RoutedEventArgs e)
    {
        OpenWorkspaceView(vm => vm.SwitchToTools());
    }

    private void OnOpenMcpSettingsClicked(object? sender, RoutedEventArgs e)
    {
        OpenWorkspaceView(vm => vm.SwitchToMcp());
    }

    private void OnOpenDevContainersSettingsClicked(object? sender, RoutedEventArgs e)
    {
        OpenWorkspaceView(vm => vm.SwitchToContainers());
    }

    private void OnOpenMarketplaceSettingsClicked(object? sender, RoutedEventArgs e)
    {
        OpenWorkspaceView(vm => vm.SwitchToMarketplace());
    }

    private void OnOpenLogsSettingsClicked(object? sender, RoutedEventArgs e)
    {
        OpenWorkspaceView(vm => vm.SwitchToSystemLogs());
    }

    private void OnOpenDesignSettingsClicked(object? sender, RoutedEventArgs e)
    {
        OpenWorkspaceView(vm => vm.SwitchToDesign());
    }

    /// <summary>
    /// Runs the navigation only when a WorkspaceViewModel is bound, but closes the window in every
    /// case.
    /// </summary>
    private void OpenWorkspaceView(System.Action<WorkspaceViewModel> navigate)
    {
        if (DataContext is WorkspaceViewModel viewModel)
        {
            navigate(viewModel);
        }

        Close();
    }

}
