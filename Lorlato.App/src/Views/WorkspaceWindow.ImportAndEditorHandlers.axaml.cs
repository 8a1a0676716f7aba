/*
 * Event handlers for the workspace window that move JSON configuration between user-chosen files
 * and the WorkspaceViewModel, and that forward editor and timer events to it. Each import handler
 * reads one picked file fully as text and gives the string to the view model. The export handler
 * asks the view model for JSON and writes it to the chosen file. Failures are caught and appended
 * to the view model's SystemLogsText rather than shown in a dialog. Every handler does nothing
 * unless the DataContext is a WorkspaceViewModel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AvaloniaEdit;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.TextMate;
using TextMateSharp.Grammars;
using Lorlato.App.ViewModels;
using System;
using System.IO;
using Iciclecreek.Terminal;
using AvaloniaApplication = Avalonia.Application;
using AvaloniaColor = Avalonia.Media.Color;
using Avalonia.Media;
using Avalonia.Controls.Documents;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private async void OnImportPipelinesClicked(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not WorkspaceViewModel vm) return;
        try
        {
            var storageProvider = StorageProvider;
            var filePickerOptions = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Import Agent Pipeline DAGs",
                AllowMultiple = false
            };
            var result = await storageProvider.OpenFilePickerAsync(filePickerOptions);
            // Cancelling the picker gives null or an empty list, so nothing is read or imported.
            if (result is not null && result.Count > 0)
            {
                await using var stream = await result[0].OpenReadAsync();
                using var reader = new StreamReader(stream);
                var json = await reader.ReadToEndAsync();
                vm.ImportCustomPipelinesJson(json);
            }
        }
        catch (Exception ex)
        {
            // Any exception is appended to the log with a UTC HH:mm:ss stamp instead of escaping
            // the async void handler. That includes errors from opening the file and from the view
            // model's import.
            vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [DAG ERROR] Import failed: {ex.Message}\n";
        }
    }

    private async void OnExportContextBudgetClicked(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not WorkspaceViewModel vm) return;
        try
        {
            var storageProvider = StorageProvider;
            var filePickerOptions = new Avalonia.Platform.Storage.FilePickerSaveOptions
            {
                Title = "Export Context & Token Budget Configuration",
                DefaultExtension = "json",
                SuggestedFileName = "lorlato-context-budget.json"
            };
            var result = await storageProvider.SaveFilePickerAsync(filePickerOptions);
            if (result is not null)
            {
                // The JSON is built only after a save target is chosen, so cancelling the dialog
                // skips the export entirely.
                var json = vm.ExportContextBudgetConfigJson();
                await using var stream = await result.OpenWriteAsync();
                // The writer is declared after the stream, so it is disposed first. Disposing it
                // flushes its buffered text into the stream before the stream closes.
                await using var writer = new StreamWriter(stream);
                await writer.WriteAsync(json);
                vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [CONTEXT] Exported context budget config to {result.Name}\n";
            }
        }
        catch (Exception ex)
        {
            vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [CONTEXT ERROR] Export failed: {ex.Message}\n";
        }
    }

    private async void OnImportContextBudgetClicked(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not WorkspaceViewModel vm) return;
        try
        {
            var storageProvider = StorageProvider;
            var filePickerOptions = new Avalonia.Platform.Storage.FilePickerOpenOptions
            {
                Title = "Import Context & Token Budget Configuration",
                AllowMultiple = false
            };
            var result = await storageProvider.OpenFilePickerAsync(filePickerOptions);
            if (result is not null && result.Count > 0)
            {
                await using var stream = await result[0].OpenReadAsync();
                using var reader = new StreamReader(stream);
                var json = await reader.ReadToEndAsync();
                vm.ImportContextBudgetConfigJson(json);
            }
        }
        catch (Exception ex)
        {
            // A failed import leaves the view model untouched by this handler and only adds a log
            // line.
            vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [CONTEXT ERROR] Import failed: {ex.Message}\n";
        }
    }

    /// <summary>
    /// Each tick is forwarded to the view model's scheduled auto-save. Without a WorkspaceViewModel
    /// as DataContext, the tick is ignored.
    /// </summary>
    private void OnAutoSaveTimerTick(object? sender, EventArgs e)
    {
        (DataContext as WorkspaceViewModel)?.AutoSaveByScheduleAsync();
    }

    /// <summary>
    /// Every editor text change is reported to the view model through RegisterEditorChange.
    /// </summary>
    private void OnEditorTextChanged(object? sender, EventArgs e)
    {
        (DataContext as WorkspaceViewModel)?.RegisterEditorChange();
    }

    private void OnEditorAttachedToVisualTree(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // If the LorlatoCyan resource is missing or is not a brush, the caret keeps its default
        // brush.
        if (MainCodeEditor?.TextArea != null && this.TryFindResource("LorlatoCyan", out var resource))
        {
            // The resource may be any type, so it is applied only when it is an IBrush.
            if (resource is IBrush caretBrush)
            {
                MainCodeEditor.TextArea.CaretBrush = caretBrush;
            }
        }
    }

    private void FocusCommandPaletteSearchBox()
    {
        // FindControl returns null when no TextBox with that name exists, and then focus and
        // selection are skipped.
        var searchBox = this.FindControl<TextBox>("CommandPaletteSearchBox");
        searchBox?.Focus();
        if (searchBox == null) return;
        // Selecting the existing text means the next keystroke replaces the previous query.
        searchBox.SelectAll();
    }
}
