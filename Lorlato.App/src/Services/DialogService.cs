using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Platform.Storage;

namespace Lorlato.App.Services;

/// <summary>Small modal prompts and file pickers the view models ask for, shown over the program's window.</summary>
public sealed class DialogService
{
    public static DialogService Instance { get; } = new();

    /// <summary>Asks for one line of text; null when the prompt is cancelled or no window can own it.</summary>
    public async Task<string?> RequestInputAsync(string title, string prompt, string defaultValue)
    {
        if (Owner is not { } owner)
        {
            return null;
        }

        string? result = null;
        var input = new TextBox { Text = defaultValue, MinWidth = 320 };
        var ok = new Button { Content = "OK", IsDefault = true };
        var cancel = new Button { Content = "Cancel", IsCancel = true };
        var dialog = NewDialog(title, [new TextBlock { Text = prompt }, input], ok, cancel);
        ok.Click += (_, _) => { result = input.Text; dialog.Close(); };
        cancel.Click += (_, _) => dialog.Close();
        dialog.Opened += (_, _) => input.Focus(NavigationMethod.Tab);
        await dialog.ShowDialog(owner);
        return result;
    }

    /// <summary>Asks before a deletion; false when it is declined or no window can own it.</summary>
    public async Task<bool> ConfirmDeleteAsync(string question)
    {
        if (Owner is not { } owner)
        {
            return false;
        }

        var result = false;
        var yes = new Button { Content = "Delete" };
        var no = new Button { Content = "Cancel" };
        var dialog = NewDialog("Confirm", [new TextBlock { Text = question }], yes, no);
        yes.Click += (_, _) => { result = true; dialog.Close(); };
        no.Click += (_, _) => dialog.Close();
        await dialog.ShowDialog(owner);
        return result;
    }

    /// <summary>A small modal window: its rows, then its buttons side by side.</summary>
    private static Window NewDialog(string title, Control[] rows, params Button[] buttons)
    {
        var body = new StackPanel { Margin = new Avalonia.Thickness(16), Spacing = 12 };
        body.Children.AddRange(rows);
        var buttonRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        buttonRow.Children.AddRange(buttons);
        body.Children.Add(buttonRow);
        return new Window { Title = title, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner, Content = body };
    }

    /// <summary>Asks where to save a file; null when the picker is cancelled or no window can own it.</summary>
    public async Task<IStorageFile?> PickSaveFileAsync(string title, string suggestedFileName)
        => Owner is { } owner
            ? await owner.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions { Title = title, SuggestedFileName = suggestedFileName })
            : null;

    /// <summary>Asks for one file to open; null when the picker is cancelled or no window can own it.</summary>
    public async Task<IStorageFile?> PickOpenFileAsync(string title)
        => Owner is { } owner
            ? (await owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { Title = title })).FirstOrDefault()
            : null;

    /// <summary>The program's main window while it shows (the welcome window closes once a workspace opens), else the first window showing.</summary>
    private static Window? Owner => Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop
        ? desktop.MainWindow is { IsVisible: true } main ? main : desktop.Windows.FirstOrDefault(window => window.IsVisible)
        : null;
}
