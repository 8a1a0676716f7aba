/*
 * Connects the workspace window's menus, preset buttons, project tree, design canvas, colour
 * palette and file pickers to WorkspaceViewModel. Most handlers first check that DataContext is a
 * WorkspaceViewModel and do nothing otherwise; the bug-report handlers resolve their service from
 * App.Services instead. The project tree relies on an order of events: the pointer-press handler
 * records whether a modifier key was held in _projectTreeSelectingRange, and the selection-changed
 * handler that follows reads it. The import and export handlers share one pattern: open a storage
 * picker, stream JSON to or from the view model, and append a timestamped line to SystemLogsText
 * on success or failure.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Avalonia;
using Lorlato.App.Controls;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Lorlato.App.ViewModels;
using Lorlato.Core.Models;

namespace Lorlato.App.Views
{
    public partial class WorkspaceWindow : Window
    {
        /// <summary>
        /// FontScale.ZoomOut derives the next level from the current one; this handler only writes
        /// the result back to ZoomLevel.
        /// </summary>
        private void OnMenuZoomOutClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is WorkspaceViewModel viewModel)
            {
                viewModel.ZoomLevel = FontScale.ZoomOut(viewModel.ZoomLevel);
            }
        }

        private void OnMenuZoomResetClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is WorkspaceViewModel viewModel)
            {
                // Reset writes a fixed 100 directly instead of stepping through FontScale.
                viewModel.ZoomLevel = 100d;
            }
        }

        private void OnAutoContinuePresetClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The preset comes from the clicked button's Tag, so a button with no Tag or a Tag of
            // another type does nothing.
            if (sender is Button { Tag: WorkspaceViewModel.AutoContinuePreset preset }
                && DataContext is WorkspaceViewModel viewModel)
            {
                viewModel.ApplyAutoContinuePreset(preset);
            }
        }

        private void OnRouterPresetClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The same Tag-matching rule as the auto-continue presets applies, here with
            // RouterPreset.
            if (sender is Button { Tag: WorkspaceViewModel.RouterPreset preset }
                && DataContext is WorkspaceViewModel viewModel)
            {
                viewModel.ApplyRouterPreset(preset);
            }
        }

        private void OnFallbackPresetClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The same Tag-matching rule applies, here with FallbackPreset.
            if (sender is Button { Tag: WorkspaceViewModel.FallbackPreset preset }
                && DataContext is WorkspaceViewModel viewModel)
            {
                viewModel.ApplyFallbackPreset(preset);
            }
        }

        private void OnUiFontMenuItemClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The menu item's Header text is used as the font name, so the header must be the
            // exact font name and not a display label.
            if (sender is MenuItem { Header: string name } && DataContext is WorkspaceViewModel viewModel)
            {
                viewModel.UiFontName = name;
                // The name is set before persisting, so the saved appearance already includes the
                // new font.
                viewModel.PersistAppearance();
            }
        }

        private void OnCodeFontMenuItemClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The same Header-as-name rule applies to the code font, followed by the same persist
            // call.
            if (sender is MenuItem { Header: string name } && DataContext is WorkspaceViewModel viewModel)
            {
                viewModel.CodeFontName = name;
                viewModel.PersistAppearance();
            }
        }

        private void OnMenuSettingsClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // Delegates to the settings button handler and passes the sender and arguments through
            // unchanged.
            OnOpenSettingsClicked(sender, e);
        }

        private void OnMenuAboutClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is WorkspaceViewModel viewModel)
            {
                // The log line uses UTC time in HH:mm:ss form and reads the version from
                // AppVersion.Number. The main view then switches to EditorAndChat so the log is on
                // screen.
                viewModel.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [ABOUT] Lorlato IDE v{AppVersion.Number} — Next-Gen AI-Native Code Editor.\n";
                viewModel.ActiveMainView = MainViewMode.EditorAndChat;
            }
        }

        private void OnMenuDocsClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is WorkspaceViewModel viewModel)
            {
                // The log line is appended before the browser is launched, so it stays in the log
                // even if Process.Start throws, which this handler does not catch.
                viewModel.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [DOCS] Opening the Lorlato IDE documentation site.\n";
                // UseShellExecute is needed so the operating system opens the address with its
                // default handler; without it, Process.Start would try to run the address as an
                // executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://lorlato-ide-docs.example/") { UseShellExecute = true });
            }
        }

        private void OnMenuShortcutsClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is WorkspaceViewModel viewModel)
            {
                // No separate shortcut list is shown; this hands off to the view model's command
                // palette toggle.
                viewModel.ToggleCommandPalette();
            }
        }

        /// <summary>
        /// Being static, this handler uses no window or view-model state. The widget comes only
        /// from the pressed control's DataContext, and a control bound to anything else starts no
        /// drag.
        /// </summary>
        private static async void OnPaletteWidgetPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is not Control { DataContext: WidgetDefinition widget })
            {
                return;
            }
            var data = new DataTransfer();
            // The drag carries only the widget's Type string as text. A drop target has to read
            // that text back to know which widget to create.
            data.Add(DataTransferItem.CreateText(widget.Type));
            // The handler is async void, so an exception escaping it would go to the UI
            // synchronization context. Catching everything here makes a failed or interrupted drag
            // end silently.
            try
            {
                await DragDrop.DoDragDropAsync(e, data, DragDropEffects.Copy);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This should be called once per canvas instance, because each call adds another set of
        /// lambda subscriptions. Every lambda reads DataContext again when its event fires, so the
        /// events follow a view model that is swapped later. If there is no canvas, nothing is
        /// wired.
        /// </summary>
        private void WireDesignCanvas()
        {
            if (MainDesignCanvas is null)
            {
                return;
            }
            MainDesignCanvas.WidgetDropped += (widgetType, targetNode) =>
            {
                if (DataContext is WorkspaceViewModel vm)
                {
                    vm.HandleWidgetDrop(widgetType, targetNode);
                }
            };
            MainDesignCanvas.NodeSelected += (node, ctrl) =>
            {
                if (DataContext is WorkspaceViewModel vm)
                {
                    // A true flag from the canvas adds or removes the node in the current
                    // multi-selection through the command. Otherwise the selection is replaced by
                    // this node alone.
                    if (ctrl)
                    {
                        vm.ToggleDesignNodeSelectionCommand.Execute(node);
                    }
                    else
                    {
                        vm.SelectDesignNode(node);
                    }
                }
            };
            // Edits made directly on the canvas are passed to the view model so its design model
            // stays in step with what is drawn.
            MainDesignCanvas.NodeChanged += node =>
            {
                if (DataContext is WorkspaceViewModel vm)
                {
                    vm.OnDesignEditedOnCanvas(node);
                }
            };
            MainDesignCanvas.MarqueeSelection += nodes =>
            {
                if (DataContext is WorkspaceViewModel vm)
                {
                    // The nodes enclosed by a marquee drag become one group selection instead of
                    // being selected one by one.
                    vm.SelectDesignGroup(nodes);
                }
            };
            MainDesignCanvas.NodeEditBegan += node =>
            {
                if (DataContext is WorkspaceViewModel vm)
                {
                    // The start of a canvas edit is reported separately from NodeChanged, so the
                    // view model hears about it before any changes arrive.
                    vm.OnCanvasDragBegan(node);
                }
            };
        }

        /// <summary>
        /// Pushes the view model's current design settings to the canvas and redraws it. It does
        /// nothing when there is no view model or no canvas.
        /// </summary>
        public void RefreshDesignCanvas()
        {
            if (DataContext is WorkspaceViewModel vm && MainDesignCanvas is not null)
            {
                // Framework and grid size are set before Render, so the redraw already uses the
                // new values.
                MainDesignCanvas.Framework = vm.DesignTargetFramework;
                // A hidden grid is passed as cell size 0. For example, visible with
                // DesignGridCellSize 8 gives 8, and hidden gives 0 whatever the stored size.
                MainDesignCanvas.GridCellSize = vm.IsDesignGridVisible ? vm.DesignGridCellSize : 0;
                MainDesignCanvas.Render(vm.CurrentDesign);
                // LivePreview is optional. When it is present, it receives the root node of the
                // same design the canvas just rendered.
                LivePreview?.Show(vm.CurrentDesign.Root);
            }
        }

        private void OnAddRelationClicked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel viewModel)
            {
                return;
            }
            // The relation target is read from a named TextBox at click time; if that control is
            // not found, no relation is added.
            var box = this.FindControl<TextBox>("RelationTargetBox");
            if (box is null)
            {
                return;
            }
            // The text is trimmed before it goes to the command, and a null Text reaches the
            // command as null.
            viewModel.Databases.Designer.AddRelationshipCommand.Execute(box.Text?.Trim());
            // The box is cleared after every attempt, whatever the command did with the value.
            box.Text = string.Empty;
        }

        private void OnProjectFileTapped(object? sender, TappedEventArgs e)
        {
            if (sender is Control { DataContext: ProjectFileItem file })
            {
                if (DataContext is WorkspaceViewModel viewModel)
                {
                    viewModel.SelectProjectFile(file);
                    // Handled is set only after a file was actually selected, so taps with no view
                    // model keep bubbling.
                    e.Handled = true;
                }
            }
        }

        private void OnNavStripPointerEntered(object? sender, PointerEventArgs e)
        {
            if (DataContext is WorkspaceViewModel viewModel)
            {
                // The hover flag is only a view-model property; the matching exit handler below
                // clears it.
                viewModel.IsNavStripHovered = true;
            }
        }

        private void OnNavStripPointerExited(object? sender, PointerEventArgs e)
        {
            if (DataContext is WorkspaceViewModel viewModel)
            {
                viewModel.IsNavStripHovered = false;
            }
        }

        private void OnProjectTreeSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (sender is not TreeView tree || DataContext is not WorkspaceViewModel viewModel)
            {
                return;
            }

            // Every selected ProjectFileItem is collected; selected items of other types are
            // skipped by OfType.
            var selected = tree.SelectedItems.OfType<ProjectFileItem>().ToList();
            // The full selection always goes to the view model first, including multi-file
            // selections.
            viewModel.SetProjectSelection(selected);
            // A single file is opened only when the selection is exactly one item and the last
            // pointer press had no modifier key. For example, a plain click gives 1 item with the
            // flag false, so the file opens. A Ctrl-click that leaves only one item selected gives
            // 1 item with the flag true, so it does not open.
            if (selected.Count == 1 && !_projectTreeSelectingRange)
            {
                viewModel.SelectProjectFile(selected[0]);
            }
        }

        /// <summary>
        /// This runs on pointer press, before the tree raises SelectionChanged, so the flag is set
        /// in time for that handler. It holds until the next press, which means a selection change
        /// not caused by a click sees the value from the last click.
        /// </summary>
        private void OnProjectTreePointerPressed(object? sender, PointerPressedEventArgs e)
        {
            var modifiers = e.KeyModifiers;
            // Control, Meta and Shift all count as range or multi-select gestures, so Meta covers
            // the platform where Command is used for multi-select.
            _projectTreeSelectingRange = modifiers.HasFlag(KeyModifiers.Control)
                || modifiers.HasFlag(KeyModifiers.Meta)
                || modifiers.HasFlag(KeyModifiers.Shift);
        }

        /// <summary>
        /// Design property edits are committed when the TextBox loses focus, not on each keystroke.
        /// The row's Key and its Value at that moment are what get applied.
        /// </summary>
        private void OnDesignPropertyLostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel viewModel)
            {
                return;
            }
            if (sender is TextBox { DataContext: DesignPropertyRow row })
            {
                viewModel.ApplyDesignProperty(row.Key, row.Value);
            }
        }

        private void OnDesignSwatchClicked(object? sender, PointerPressedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel viewModel)
            {
                return;
            }
            // Only a Border bound to a DesignPropertyRow opens the palette, and that row is passed
            // to the view model.
            if (sender is Avalonia.Controls.Border { DataContext: DesignPropertyRow row })
            {
                viewModel.ShowPaletteFor(row);
            }
        }

        private void OnPaletteColourClicked(object? sender, PointerPressedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel viewModel)
            {
                return;
            }
            if (sender is Avalonia.Controls.Border { DataContext: PaletteColour colour })
            {
                // The chosen colour goes to the row in SelectedDesignColourRow, not to the clicked
                // element. Nothing happens when no colour row is selected.
                var target = viewModel.SelectedDesignColourRow;
                if (target is not null)
                {
                    viewModel.ApplyDesignPaletteColour(colour, target);
                }
            }
        }

        private void OnDesignBlendApplyClicked(object? sender, PointerPressedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel viewModel)
            {
                return;
            }
            // The blend also acts on SelectedDesignColourRow and is skipped when no row is
            // selected.
            var row = viewModel.SelectedDesignColourRow;
            if (row is not null)
            {
                viewModel.ApplyDesignBlend(row);
            }
        }

        private async void OnLoadWidgetPackageClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel vm)
            {
                return;
            }
            try
            {
                // ConfigureAwait(true) keeps the code after the picker on the UI thread, where the
                // view model is updated.
                var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = "Select a Widget Package",
                    AllowMultiple = false,
                    FileTypeFilter = new[]
                    {
                        new FilePickerFileType("Widget package") { Patterns = new[] { "*.axwidget", "*.json" } },
                    },
                }).ConfigureAwait(true);
                // A cancelled picker returns no files, and an entry whose LocalPath is empty, such
                // as one with no local file path, is ignored.
                if (files is { Count: > 0 } && files[0].Path.LocalPath is { Length: > 0 } path)
                {
                    vm.LoadWidgetPackageFromFile(path);
                }
            }
            catch (Exception ex)
            {
                // Errors from both the picker and the package load end up here and are logged with
                // the SDK ERROR tag instead of being rethrown.
                vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [SDK ERROR] Could not load the widget package: {ex.Message}\n";
            }
        }

        private void OnMenuReportBugClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The service is looked up from App.Services on each click; when there is no provider
            // or no registered service, the menu item does nothing.
            if (App.Services?.GetService(typeof(Lorlato.Core.Interfaces.IBugReportService))
                is not Lorlato.Core.Interfaces.IBugReportService bugReports)
            {
                return;
            }

            // The report starts from an empty string, and the dialog is shown with this window as
            // its owner.
            var report = bugReports.CreateReport(string.Empty);
            new BugReportWindow(bugReports, report).ShowDialog(this);
        }

        private void OnMenuOpenGitHubIssuesClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (App.Services?.GetService(typeof(Lorlato.Core.Interfaces.IBugReportService))
                is Lorlato.Core.Interfaces.IBugReportService bugReports)
            {
                // The issues page address is built by appending "/issues" to the repository URL
                // exposed by the service.
                bugReports.OpenInBrowser(bugReports.GitHubRepositoryUrl + "/issues");
            }
        }

        private void OnMenuOpenGiteaIssuesClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (App.Services?.GetService(typeof(Lorlato.Core.Interfaces.IBugReportService))
                is Lorlato.Core.Interfaces.IBugReportService bugReports)
            {
                // This builds the address the same way as the handler above, using the other
                // repository URL.
                bugReports.OpenInBrowser(bugReports.GiteaRepositoryUrl + "/issues");
            }
        }

        private async void OnExportFallbackClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel vm) return;
            try
            {
                var storageProvider = StorageProvider;
                var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "Export Fallback Configuration",
                    DefaultExtension = "json",
                    SuggestedFileName = "lorlato-fallback-config.json"
                });

                // A cancelled save picker returns null, so nothing is written or logged.
                if (file is not null)
                {
                    // The JSON is built only after a target file is chosen. Both using scopes
                    // close at the end of this block, still inside the try, so errors from writing
                    // or from the flush on disposal are caught.
                    string json = vm.ExportFallbackConfigJson();
                    await using var stream = await file.OpenWriteAsync();
                    await using var writer = new StreamWriter(stream);
                    await writer.WriteAsync(json);
                    vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [FALLBACK] Exported fallback configuration to {file.Name}\n";
                }
            }
            catch (Exception ex)
            {
                vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [FALLBACK ERROR] Export failed: {ex.Message}\n";
            }
        }

        private async void OnImportFallbackClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel vm) return;
            try
            {
                var storageProvider = StorageProvider;
                // No file type filter is set, so any file can be chosen; its content is read as
                // text whatever its extension.
                var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = "Import Fallback Configuration",
                    AllowMultiple = false
                });

                if (files != null && files.Count > 0)
                {
                    await using var stream = await files[0].OpenReadAsync();
                    using var reader = new StreamReader(stream);
                    // The whole file is read into one string before it is handed to the view
                    // model. Errors thrown while reading or importing are caught and logged with
                    // the FALLBACK ERROR tag.
                    string json = await reader.ReadToEndAsync();
                    vm.ImportFallbackConfigJson(json);
                }
            }
            catch (Exception ex)
            {
                vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [FALLBACK ERROR] Import failed: {ex.Message}\n";
            }
        }

        private async void OnExportAutoContinueClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel vm) return;
            try
            {
                var storageProvider = StorageProvider;
                // This follows the same save, write and log steps as the fallback export, with the
                // auto-continue JSON and its own log tag.
                var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "Export Auto-Continue Configuration",
                    DefaultExtension = "json",
                    SuggestedFileName = "lorlato-autocontinue-config.json"
                });

                if (file is not null)
                {
                    string json = vm.ExportAutoContinueConfigJson();
                    await using var stream = await file.OpenWriteAsync();
                    await using var writer = new StreamWriter(stream);
                    await writer.WriteAsync(json);
                    vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [AUTO-CONTINUE] Exported configuration to {file.Name}\n";
                }
            }
            catch (Exception ex)
            {
                vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [AUTO-CONTINUE ERROR] Export failed: {ex.Message}\n";
            }
        }

        private async void OnImportAutoContinueClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel vm) return;
            try
            {
                var storageProvider = StorageProvider;
                // This follows the same read-all-then-import steps as the fallback import, here
                // passed to ImportAutoContinueConfigJson.
                var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = "Import Auto-Continue Configuration",
                    AllowMultiple = false
                });

                if (files != null && files.Count > 0)
                {
                    await using var stream = await files[0].OpenReadAsync();
                    using var reader = new StreamReader(stream);
                    string json = await reader.ReadToEndAsync();
                    vm.ImportAutoContinueConfigJson(json);
                }
            }
            catch (Exception ex)
            {
                vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [AUTO-CONTINUE ERROR] Import failed: {ex.Message}\n";
            }
        }

        private async void OnExportMcpClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel vm) return;
            try
            {
                var storageProvider = StorageProvider;
                // MCP export suggests mcp.json as the file name and otherwise follows the shared
                // export steps.
                var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "Export MCP Configuration",
                    DefaultExtension = "json",
                    SuggestedFileName = "mcp.json"
                });

                if (file is not null)
                {
                    string json = vm.ExportMcpConfigJson();
                    await using var stream = await file.OpenWriteAsync();
                    await using var writer = new StreamWriter(stream);
                    await writer.WriteAsync(json);
                    vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [MCP] Exported MCP server configuration to {file.Name}\n";
                }
            }
            catch (Exception ex)
            {
                vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [MCP ERROR] Export failed: {ex.Message}\n";
            }
        }

        private async void OnImportMcpClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel vm) return;
            try
            {
                var storageProvider = StorageProvider;
                // MCP import follows the shared import steps, and its failures are logged with the
                // MCP ERROR tag.
                var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = "Import MCP Configuration",
                    AllowMultiple = false
                });

                if (files != null && files.Count > 0)
                {
                    await using var stream = await files[0].OpenReadAsync();
                    using var reader = new StreamReader(stream);
                    string json = await reader.ReadToEndAsync();
                    vm.ImportMcpConfigJson(json);
                }
            }
            catch (Exception ex)
            {
                vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [MCP ERROR] Import failed: {ex.Message}\n";
            }
        }

        private async void OnExportPipelinesClicked(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (DataContext is not WorkspaceViewModel vm) return;
            try
            {
                var storageProvider = StorageProvider;
                // Only custom pipelines are exported here, through ExportCustomPipelinesJson. This
                // file has no matching pipeline import handler.
                var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                {
                    Title = "Export Agent Pipeline DAGs",
                    DefaultExtension = "json",
                    SuggestedFileName = "lorlato-agent-pipelines.json"
                });

                if (file is not null)
                {
                    string json = vm.ExportCustomPipelinesJson();
                    await using var stream = await file.OpenWriteAsync();
                    await using var writer = new StreamWriter(stream);
                    await writer.WriteAsync(json);
                    vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [DAG] Exported pipelines to {file.Name}\n";
                }
            }
            catch (Exception ex)
            {
                vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [DAG ERROR] Export failed: {ex.Message}\n";
            }
        }
    }
}
