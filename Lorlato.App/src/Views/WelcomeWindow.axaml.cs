/*
 * Handles the welcome screen's buttons, all of which pass a workspace folder path to the
 * WelcomeViewModel found in DataContext. Opening uses the platform folder picker. A new project
 * gets a timestamped folder under the user profile and a template wizard dialog, which opens the
 * folder through a callback. Cloning creates and opens a fixed folder.
 */
using System;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Lorlato.App.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace Lorlato.App.Views;

public partial class WelcomeWindow : Window
{
    public WelcomeWindow()
    {
        InitializeComponent();
    }

    private async void OnOpenFolderClicked(object? sender, RoutedEventArgs e)
    {
        var storageProvider = StorageProvider;
        var options = new FolderPickerOpenOptions
        {
            Title = "Select Workspace Folder",
            AllowMultiple = false
        };

        var results = await storageProvider.OpenFolderPickerAsync(options);
        // An empty result leaves everything unchanged; with AllowMultiple false only the first
        // entry is used.
        if (results.Count > 0)
        {
            var selectedFolder = results[0];
            var path = selectedFolder.Path.LocalPath;
            if (DataContext is WelcomeViewModel vm)
            {
                vm.OpenFolder(path);
            }
        }
    }

    private async void OnNewProjectClicked(object? sender, RoutedEventArgs e)
    {
        // The local time, to the second, keeps names distinct across clicks; CreateDirectory also
        // builds the missing LorlatoProjects parent.
        var defaultFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "LorlatoProjects", $"NewProject_{System.DateTime.Now:yyyyMMdd_HHmmss}");
        System.IO.Directory.CreateDirectory(defaultFolder);
        // The folder already exists at this point, so it stays on disk even without a view model.
        if (DataContext is not WelcomeViewModel vm) return;
        // The folder is opened only if the wizard invokes this callback.
        var wizard = new ProjectTemplateWindow(defaultFolder, folder => vm.OpenFolder(folder));
        await wizard.ShowDialog(this);
    }

    private void OnCloneRepoClicked(object? sender, RoutedEventArgs e)
    {
        // This path is fixed, so repeated clicks reuse the same folder; CreateDirectory does
        // nothing if it already exists.
        var dest = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "LorlatoProjects", "Lorlato-IDE-Clone");
        System.IO.Directory.CreateDirectory(dest);
        if (DataContext is WelcomeViewModel vm)
        {
            vm.OpenFolder(dest);
        }
    }
}
