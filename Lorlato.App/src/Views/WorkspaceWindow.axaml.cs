using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using AvaloniaEdit;
using System.Linq;
using System.Text.Json;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Lorlato.App.Controls;
using Lorlato.App.ViewModels;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Services;
using AvaloniaEdit.Document;
using Iciclecreek.Avalonia.Terminal;
using Microsoft.Extensions.DependencyInjection;

namespace Lorlato.App.Views;

public partial class WorkspaceWindow : Window
{
    private void OnFileTabHeaderClicked(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control control)
        {
            return;
        }

        var tab = control.DataContext as EditorTab;
        if (tab is null)
        {
            return;
        }

        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.SelectFileTab(tab);
    }

    private void OnSidebarChatClicked(object? sender, RoutedEventArgs e)
    {
        // Chat shares the Create handler, so both buttons open the same view.
        OnSidebarCreateClicked(sender, e);
    }

    private void OnSidebarHistoryClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.History;
    }

    private void OnSidebarMcpClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.Mcp;
    }

    private void OnSidebarAgentsClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.SubAgentPipeline;
    }

    private void OnSidebarDagClicked(object? sender, RoutedEventArgs e)
    {
        // The DAG button opens the same view as Agents, MainViewMode.SubAgentPipeline.
        OnSidebarAgentsClicked(sender, e);
    }
    private void OnQueryEditorKeyDown(object? sender, KeyEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }
        // Only Ctrl+Enter or Cmd (Meta)+Enter runs the query. A plain Enter stays a newline in the
        // query editor.
        if (e.Key != Key.Enter || (!e.KeyModifiers.HasFlag(KeyModifiers.Control) && !e.KeyModifiers.HasFlag(KeyModifiers.Meta)))
        {
            return;
        }

        e.Handled = true;
        // The returned task is not awaited, so a query failure does not surface in this handler.
        vm.Databases.RunQueryCommand.ExecuteAsync(null);
    }
    private void OnSchemaTreeSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        if (sender is not TreeView tree)
        {
            return;
        }

        var node = tree.SelectedItem as DatabaseTreeNode;
        if (node is null)
        {
            return;
        }

        // Only table and view nodes can be browsed. Schema and folder nodes are ignored.
        if (node.Kind != DatabaseTreeNodeKind.Table && node.Kind != DatabaseTreeNodeKind.View)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(node.TableName))
        {
            return;
        }

        // Select this table: show the active schema, reset paging, load the
        // first page, and remember the selection as the current table.
        vm.Databases.ActiveSchema = node.Schema;
        // Paging resets before the browse, so a new table never opens at the previous table's page
        // index. With PageIndex 3 on the old table, the new one still starts at page 0.
        vm.Databases.PageIndex = 0;
        vm.Databases.CurrentTable = node.TableName;
        vm.Databases.BrowseTableCommand.ExecuteAsync(node.TableName);
    }

    private void OnSidebarDatabasesClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.Databases;
        // Connections reload every time the view is opened, so edits made elsewhere show up.
        vm.Databases.ReloadConnectionsCommand.Execute(null);
    }

    private void OnSidebarContextClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.Context;
    }

    private void OnSidebarAutoRouterClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.AutoRouter;
    }

    private void OnSidebarFallbackClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.Fallback;
    }

    private void OnSidebarAutoContinueClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.AutoContinue;
    }

    private void OnSidebarPluginsClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.Marketplace;
    }

    private void OnSidebarMarketplaceClicked(object? sender, RoutedEventArgs e)
    {
        // Marketplace shares the Plugins view.
        OnSidebarPluginsClicked(sender, e);
    }

    private void OnSidebarUsageClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.Usage;
    }

    private void OnSidebarGitClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.SourceControl;
        // Refresh on open so the panel reflects the repo's state right now.
        vm.RefreshGitStatusAsync();
    }

    private void OnSidebarSearchClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.GlobalSearch;
    }

    private void OnSidebarLogsClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        vm.ActiveMainView = MainViewMode.SystemLogs;
    }

    private void OnTerminalInputKeyDown(object? sender, KeyEventArgs e)
    {
        // Enter is left unhandled when there is no view model, so the TextBox still sees it.
        if (e.Key == Key.Enter)
        {
            var vm = DataContext as WorkspaceViewModel;
            if (vm is not null)
            {
                vm.SendTerminalInputCommand.ExecuteAsync(null);
                e.Handled = true;
            }
        }
    }

    private void OnComposerPromptKeyDown(object? sender, KeyEventArgs e)
    {
        // Ctrl+Enter submits the prompt; the composer is multi-line, so a
        // plain Enter keypress is not the submit gesture.
        if (e.Key == Key.Enter && e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            // Ctrl+Enter is always swallowed, even when the prompt is blank, so it never inserts a
            // newline. A blank prompt is simply not sent.
            e.Handled = true;
            var vmSubmit = DataContext as WorkspaceViewModel;
            if (vmSubmit is not null && !string.IsNullOrWhiteSpace(vmSubmit.InputPrompt))
            {
                vmSubmit.SendMessageCommand.Execute(null);
            }

            return;
        }

        // Prompt-history recall: Up/Down walk the previously submitted prompts,
        // but ONLY at the first/last line of the TextBox, so a multi-line
        // draft's own internal Up/Down cursor movement keeps working untouched.
        if (e.Key != Key.Up && e.Key != Key.Down)
        {
            return;
        }

        // Any modifier, such as Shift+Up for extending a selection, leaves the key to the TextBox.
        if (e.KeyModifiers != KeyModifiers.None)
        {
            return;
        }

        if (sender is not TextBox prompt)
        {
            return;
        }

        if (prompt.Text is null)
        {
            return;
        }

        var caret = prompt.CaretIndex;
        // Text before the caret holds no newline, so the caret is on the first line. The caret is
        // clamped to the text length so a stale CaretIndex past the end cannot throw on the range
        // slice.
        var atFirstLine = !prompt.Text[..Math.Min(caret, prompt.Text.Length)].Contains('\n');
        // Text after the caret holds no newline, so the caret is on the last line. A single-line
        // prompt is both first and last, so Up and Down both recall history.
        var atLastLine = !prompt.Text[Math.Min(caret, prompt.Text.Length)..].Contains('\n');

        if (e.Key == Key.Up && !atFirstLine)
        {
            return;
        }

        if (e.Key == Key.Down && !atLastLine)
        {
            return;
        }

        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        var recalled = e.Key == Key.Up
            ? vm.RecallPreviousPrompt()
            : vm.RecallNextPrompt();
        // A null result means there is nothing further to recall in that direction. The key is
        // then not handled, so the TextBox still moves the caret as usual.
        if (recalled is null)
        {
            return;
        }

        // Handled is set only once a prompt was actually recalled, so the TextBox never sees the
        // key and cannot move the caret after the text is replaced.
        e.Handled = true;
        vm.InputPrompt = recalled;
        // The caret goes to the end of the recalled text, so a further Up from a multi-line recall
        // first walks its lines before recalling again.
        prompt.CaretIndex = recalled.Length;
    }

    private void OnEditorKeyDown(object? sender, KeyEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        // Ctrl+Space triggers completion (VS Code convention).
        if (e.Key == Key.Space && e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            e.Handled = true;
            vm.RequestCompletionsCommand.ExecuteAsync(null);
            return;
        }

        // F12 goes to definition; Shift+F12 finds references (VS Code
        // convention).
        if (e.Key == Key.F12)
        {
            e.Handled = true;
            if (e.KeyModifiers.HasFlag(KeyModifiers.Shift))
            {
                vm.FindReferencesCommand.ExecuteAsync(null);
            }
            else
            {
                vm.GoToDefinitionCommand.ExecuteAsync(null);
            }

            return;
        }

        // F2 opens the inline rename panel (VS Code convention).
        if (e.Key == Key.F2)
        {
            e.Handled = true;
            vm.OpenRenamePanel();
            return;
        }

        // Alt+Up / Alt+Down expand / shrink the code-aware selection range.
        if (e.Key == Key.Up && e.KeyModifiers.HasFlag(KeyModifiers.Alt))
        {
            e.Handled = true;
            vm.ExpandSelectionCommand.ExecuteAsync(null);
            return;
        }

        if (e.Key == Key.Down && e.KeyModifiers.HasFlag(KeyModifiers.Alt))
        {
            e.Handled = true;
            vm.ShrinkSelectionCommand.Execute(null);
            return;
        }

        // Ctrl+Alt+H shows the call hierarchy for the symbol under the caret —
        // same chord as VS Code's callHierarchy.show.
        if (e.Key == Key.H
            && e.KeyModifiers.HasFlag(KeyModifiers.Control)
            && e.KeyModifiers.HasFlag(KeyModifiers.Alt))
        {
            e.Handled = true;
            vm.ShowCallHierarchyCommand.ExecuteAsync(null);
            return;
        }

        // Ctrl+. requests LSP code actions (VS Code's quick-fix chord).
        if (e.Key == Key.OemPeriod
            && e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            e.Handled = true;
            vm.RequestCodeActionsCommand.ExecuteAsync(null);
            return;
        }

        // Shift+Alt+F formats the document (VS Code's
        // editor.action.formatDocument chord).
        if (e.Key == Key.F
            && e.KeyModifiers.HasFlag(KeyModifiers.Shift)
            && e.KeyModifiers.HasFlag(KeyModifiers.Alt))
        {
            e.Handled = true;
            vm.FormatDocumentCommand.ExecuteAsync(null);
            return;
        }

        // Ctrl+T searches the whole workspace for symbols — same chord as VS
        // Code's workbench.action.showAllSymbols. Routed before the completion-
        // popup branch below so it still works while a popup is open.
        if (e.Key == Key.T && e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            e.Handled = true;
            vm.SearchWorkspaceSymbolsCommand.ExecuteAsync(null);
            return;
        }

        // The keys below are claimed only while the completion popup is open. Otherwise Escape,
        // Up, Down, Enter and Tab reach the editor unchanged.
        if (!vm.IsCompletionPopupOpen)
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Escape:
                e.Handled = true;
                vm.CloseCompletionPopupCommand.Execute(null);
                break;
            case Key.Down:
                e.Handled = true;
                vm.CompletionSelectNextCommand.Execute(null);
                break;
            case Key.Up:
                e.Handled = true;
                vm.CompletionSelectPreviousCommand.Execute(null);
                break;
            case Key.Enter:
            case Key.Tab:
                e.Handled = true;
                // The selected completion is accepted. The double-tap path instead passes the
                // tapped item.
                vm.AcceptCompletionCommand.Execute(vm.SelectedCompletion);
                break;
        }
    }

    private void OnEditorPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        // Ctrl+Click goes to definition (VS Code convention) — plain clicks
        // still just place the caret.
        if (!e.GetCurrentPoint(sender as Control).Properties.IsLeftButtonPressed)
        {
            return;
        }

        if (!e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            return;
        }

        // Handled stops the editor from also moving the caret or starting a selection on the
        // Ctrl+Click.
        e.Handled = true;
        vm.GoToDefinitionCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Draws (or refreshes) the squiggle layer on the main code editor. Idempotent:
    /// guards against the editor not existing yet and against subscribing twice.
    /// </summary>
    private void WireDiagnosticSquiggles()
    {
        // Returns early until the editor template has built its TextView. A later call can still
        // wire the renderer.
        if (MainCodeEditor?.TextArea?.TextView is null)
        {
            return;
        }

        // A non-null renderer means it is already in LineTransformers. Adding it again would draw
        // each squiggle twice.
        if (_squiggleRenderer is not null)
        {
            return;
        }

        var services = App.Services;
        if (services is null)
        {
            return;
        }

        // Without a registered IDiagnosticMapper no renderer is created.
        // RefreshDiagnosticSquiggles then returns without doing anything.
        if (services.GetService(typeof(IDiagnosticMapper)) is not IDiagnosticMapper mapper)
        {
            return;
        }

        _squiggleRenderer = new DiagnosticSquiggleRenderer(mapper);
        MainCodeEditor.TextArea.TextView.LineTransformers.Add(_squiggleRenderer);
    }

    /// <summary>
    /// Re-pushes the ViewModel's diagnostics into the renderer and redraws the
    /// editor's visible lines so squiggles reflect the latest problem set.
    /// </summary>
    public void RefreshDiagnosticSquiggles()
    {
        // Nothing is pushed until WireDiagnosticSquiggles has created the renderer.
        if (_squiggleRenderer is null || DataContext is not WorkspaceViewModel vm)
        {
            return;
        }

        _squiggleRenderer.SetDiagnostics(vm.Problems);
        // Redraw is needed because the line transformer only runs when lines are rendered. New
        // diagnostics would otherwise appear only after scrolling or editing.
        MainCodeEditor?.TextArea?.TextView?.Redraw();
    }

    // ---- Editor language features: the lists, popups and decorations around MainCodeEditor ----

    private readonly InlayHintRenderer _inlayHintRenderer = new();
    private WorkspaceViewModel? _editorFeaturesViewModel;

    /// <summary>Gives the language-feature lists their rows and the editor its inlay hints.</summary>
    private void WireEditorFeatures()
    {
        ProblemList.ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)ItemTemplates.BuildProblemRow(null!));
        ReferenceList.ItemTemplate = new FuncDataTemplate<object>((_, _) => CreateReferenceButton());
        DocumentSymbolTree.ItemTemplate = new FuncTreeDataTemplate<LspDocumentSymbol>((_, _) => CreateSymbolMatchButton(), symbol => symbol.Children);
        WorkspaceSymbolList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildWorkspaceSymbolItem());
        // Incoming calls take the green rows; the root and the outgoing calls the cyan ones.
        CallHierarchyList.DataTemplates.Add(new FuncDataTemplate<LspCallHierarchyEntry>(entry => entry.Direction == "incoming", (entry, _) => CallHierarchyRowTemplate.Build(entry)));
        CallHierarchyList.DataTemplates.Add(new FuncDataTemplate<LspCallHierarchyEntry>((_, _) => (Control)CallHierarchyEntryTemplate.Build(null!)));
        TodoList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildTodoItem());
        CompletionList.ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildEventRow());
        // Each code action with the files its edit changes.
        CodeActionList.ItemTemplate = new FuncDataTemplate<object>((_, _) => new StackPanel
        {
            Children =
            {
                (Control)ItemTemplates.BuildCodeActionRow(null!),
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Edit.Files"),
                    ItemTemplate = new FuncDataTemplate<object>((_, _) => (Control)ItemTemplates.BuildCodeActionFileCard(null!)),
                },
            },
        });
        MainCodeEditor.TextArea.TextView.LineTransformers.Add(_inlayHintRenderer);
        MainCodeEditor.TextArea.TextView.ElementGenerators.Add(new InlayHintRenderer.SuffixGenerator(_inlayHintRenderer));
        // The editor's selection is the view model's SelectionStart and SelectionEnd, which expand
        // and shrink it.
        MainCodeEditor.TextArea.SelectionChanged += (_, _) =>
        {
            if (_editorFeaturesViewModel is not { } vm) return;
            vm.SelectionStart = MainCodeEditor.SelectionStart;
            vm.SelectionEnd = MainCodeEditor.SelectionStart + MainCodeEditor.SelectionLength;
        };
        DataContextChanged += (_, _) => WatchEditorFeatures(DataContext as WorkspaceViewModel);
    }

    /// <summary>
    /// Selects the view model's range in the editor, once both its ends are set; an empty range
    /// is only ever the editor's own caret.
    /// </summary>
    private void SelectViewModelRange(WorkspaceViewModel vm)
    {
        var length = MainCodeEditor.Document?.TextLength ?? 0;
        var start = Math.Clamp(vm.SelectionStart, 0, length);
        var end = Math.Clamp(vm.SelectionEnd, start, length);
        if (end > start && (MainCodeEditor.SelectionStart != start || MainCodeEditor.SelectionLength != end - start))
            MainCodeEditor.Select(start, end - start);
    }

    /// <summary>Follows the view model's editor state; its semantic colours join the editor's transformers.</summary>
    private void WatchEditorFeatures(WorkspaceViewModel? vm)
    {
        var transformers = MainCodeEditor.TextArea.TextView.LineTransformers;
        if (_editorFeaturesViewModel is { } old)
        {
            old.PropertyChanged -= OnEditorFeaturePropertyChanged;
            old.InlayHints.CollectionChanged -= OnInlayHintsChanged;
            transformers.Remove(old.SemanticTokenProvider);
        }

        _editorFeaturesViewModel = vm;
        if (vm is null) return;
        vm.PropertyChanged += OnEditorFeaturePropertyChanged;
        vm.InlayHints.CollectionChanged += OnInlayHintsChanged;
        transformers.Add(vm.SemanticTokenProvider);
    }

    private void OnInlayHintsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => ShowInlayHints();

    /// <summary>The hints of the selected tab while they are switched on, none otherwise.</summary>
    private void ShowInlayHints()
    {
        if (_editorFeaturesViewModel is not { } vm) return;
        _inlayHintRenderer.SetHints(vm.ShowInlayHints ? vm.InlayHints : []);
        MainCodeEditor.TextArea.TextView.Redraw();
    }

    private void OnEditorFeaturePropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is not WorkspaceViewModel vm) return;
        switch (e.PropertyName)
        {
            case nameof(WorkspaceViewModel.SelectedTab) when vm.SelectedTab is not null:
                // A new file gets its own semantic colours, and its hints while they are shown.
                vm.RefreshSemanticTokensCommand.ExecuteAsync(null);
                if (vm.ShowInlayHints) vm.RefreshInlayHintsCommand.ExecuteAsync(null);
                break;
            case nameof(WorkspaceViewModel.LspFoldingRangesVersion):
                // The text moved under the folds (a format); the server gives them again.
                vm.RefreshFoldingRangesCommand.ExecuteAsync(null);
                break;
            case nameof(WorkspaceViewModel.SelectionStart) or nameof(WorkspaceViewModel.SelectionEnd):
                Avalonia.Threading.Dispatcher.UIThread.Post(() => SelectViewModelRange(vm));
                break;
            case nameof(WorkspaceViewModel.LspSemanticTokensVersion):
                MainCodeEditor.TextArea.TextView.Redraw();
                break;
            case nameof(WorkspaceViewModel.LspInlayHintsVersion):
                ShowInlayHints();
                break;
            case nameof(WorkspaceViewModel.FoldingCollapsedVersion):
                ApplyFoldState(vm);
                break;
            case nameof(WorkspaceViewModel.IsReferencesPanelOpen) when vm.IsReferencesPanelOpen:
                EditorSideTabs.SelectedItem = ReferencesTab;
                break;
            // A search or a hierarchy that reported brings its list to the front.
            case nameof(WorkspaceViewModel.WorkspaceSymbolsStatusText) when vm.WorkspaceSymbolsStatusText is { Length: > 0 }:
                EditorSideTabs.SelectedItem = WorkspaceSymbolsTab;
                WorkspaceSymbolQueryBox.Focus();
                break;
            case nameof(WorkspaceViewModel.CallHierarchyStatusText) when vm.CallHierarchyStatusText is { Length: > 0 }:
                EditorSideTabs.SelectedItem = CallHierarchyTab;
                break;
            case nameof(WorkspaceViewModel.IsRenamePanelOpen) when vm.IsRenamePanelOpen:
                PlaceCaretPopups();
                Avalonia.Threading.Dispatcher.UIThread.Post(() => RenameBox.Focus());
                break;
            case nameof(WorkspaceViewModel.IsCompletionPopupOpen) or nameof(WorkspaceViewModel.HasSignatureHelp) or nameof(WorkspaceViewModel.IsCodeActionsPanelOpen):
                PlaceCaretPopups();
                break;
            case nameof(WorkspaceViewModel.IsRenamePanelOpen):
                // The editor takes the keys back once the rename is applied or cancelled.
                MainCodeEditor.TextArea.Focus();
                break;
        }
    }

    /// <summary>Folds the editor's regions whose range the view model marks collapsed, by start line.</summary>
    private void ApplyFoldState(WorkspaceViewModel vm)
    {
        var manager = MainCodeEditor.TextArea.LeftMargins.OfType<AvaloniaEdit.Folding.FoldingMargin>().FirstOrDefault()?.FoldingManager;
        if (manager is null || MainCodeEditor.Document is not { } document) return;
        foreach (var fold in manager.AllFoldings)
        {
            var line = document.GetLineByOffset(fold.StartOffset).LineNumber;
            fold.IsFolded = vm.FoldingProvider.AllFoldingRanges.Any(range => range.StartLine == line && vm.FoldingProvider.IsCollapsed(range.StartOffset));
        }
    }

    /// <summary>Moves the signature, completion, code-action and rename popups under the caret.</summary>
    private void PlaceCaretPopups()
    {
        var textView = MainCodeEditor.TextArea.TextView;
        var below = textView.GetVisualPosition(MainCodeEditor.TextArea.Caret.Position, AvaloniaEdit.Rendering.VisualYPosition.LineBottom) - textView.ScrollOffset;
        if (textView.TranslatePoint(below, EditorOverlays) is not { } point) return;
        var left = Math.Clamp(point.X, 0, Math.Max(0, EditorOverlays.Bounds.Width - CaretPopups.Width));
        CaretPopups.Margin = new Thickness(left, Math.Max(0, point.Y), 0, 0);
    }

    /// <summary>The text position the last pointer move looked up.</summary>
    private AvaloniaEdit.Document.TextLocation? _hoverLocation;

    /// <summary>
    /// This is async void, so the catch block below is the only thing keeping a hover failure off
    /// the UI thread.
    /// </summary>
    private async void OnEditorPointerMoved(object? sender, PointerEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        if (MainCodeEditor?.TextArea is null)
        {
            return;
        }

        try
        {
            var editor = MainCodeEditor;
            var services = App.Services;
            var mapper = services?.GetService(typeof(IDiagnosticMapper)) as IDiagnosticMapper;
            if (mapper is null)
            {
                return;
            }

            // Uses the position under the mouse pointer (1-based line/column,
            // matching FindAt) to look up a diagnostic or hover info.
            var pointerPosition = editor.GetPositionFromPoint(e.GetPosition(editor));
            // A move within the same character asks for nothing again.
            if (pointerPosition?.Location == _hoverLocation)
            {
                return;
            }

            _hoverLocation = pointerPosition?.Location;
            if (pointerPosition is null)
            {
                ToolTip.SetTip(MainCodeEditor, null);
                return;
            }

            var line = pointerPosition.Value.Line;
            var column = pointerPosition.Value.Column;

            // A diagnostic at the position takes priority over LSP hover, and no hover request is
            // made.
            var target = mapper.FindAt(vm.Problems, line, column);
            if (target is not null)
            {
                var sb = $"{target.Severity}: {target.Message}";
                if (!string.IsNullOrWhiteSpace(target.Source))
                {
                    // Two spaces separate the source from the message, for example "Error: x is
                    // unused  (csc)".
                    sb += $"  ({target.Source})";
                }

                ToolTip.SetTip(MainCodeEditor, sb);
                return;
            }

            // Only show hover info when the position is over an actual
            // identifier, so blank space/operators don't do an LSP round trip
            // or pop a stale tooltip.
            if (!IsOverWord(line, column))
            {
                ToolTip.SetTip(MainCodeEditor, null);
                return;
            }

            // The hover request is awaited, so an earlier, slower request can set its tooltip
            // after a later one.
            var hover = await vm.GetHoverAtCaretAsync(line, column);
            // An empty or absent hover clears the tooltip instead of leaving the previous one
            // shown.
            ToolTip.SetTip(MainCodeEditor, hover?.HasContent == true ? hover.Content : null);
        }
        catch (Exception)
        {
            // Never crash the UI thread for an editor hover.
        }
    }

    /// <summary>
    /// True when the character under (line, column) — 1-based — is a word
    /// character (letter, digit or underscore), so editor hover only fires over
    /// actual identifiers, not blank space or operators. Returns false if the
    /// document or position can't be resolved.
    /// </summary>
    private bool IsOverWord(int line, int column)
    {
        try
        {
            var document = MainCodeEditor?.Document;
            if (document is null)
            {
                return false;
            }

            if (line < 1 || line > document.LineCount)
            {
                return false;
            }

            var documentLine = document.GetLineByNumber(line);
            // Column is 1-based; the offset is clamped into the line. For example, on a line at
            // offset 40 with length 10, column 25 gives offset 50, the line end.
            var offset = documentLine.Offset + Math.Clamp(column - 1, 0, documentLine.Length);
            // A caret at the very end of the document has offset equal to TextLength, so it is
            // rejected before GetCharAt.
            if (offset < 0 || offset >= document.TextLength)
            {
                return false;
            }

            var ch = document.GetCharAt(offset);
            return char.IsLetterOrDigit(ch) || ch == '_';
        }
        catch (Exception)
        {
            return false;
        }
    }
    private void OnEditorTextEntered(object? sender, TextInputEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        try
        {
            // Only the first typed character is examined. Empty or null input maps to '\0', which
            // matches neither branch.
            var ch = e.Text?.Length > 0 ? e.Text[0] : '\0';
            if (ch == '(' || ch == ',')
            {
                // Fire-and-forget: the signature-help task is discarded, so the catch below does
                // not see its exceptions.
                _ = vm.RefreshSignatureHelpAsync();
            }
            else if (ch == '\n' || ch == ')' || ch == ';')
            {
                // Newline, ')' and ';' end the call being typed, so the signature help is cleared.
                vm.ClearSignatureHelp();
            }
        }
        catch (Exception)
        {
            // Never crash the UI thread for signature help.
        }
    }

    private void OnCompletionItemDoubleTapped(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        if (sender is ListBox list && list.SelectedItem is LspCompletionItem item)
        {
            vm.AcceptCompletionCommand.Execute(item);
        }
    }

    private void OnReferenceClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        if (sender is Button button && button.Tag is LspLocation location)
        {
            vm.GoToReferenceCommand.ExecuteAsync(location);
        }
    }

    private async void OnAttachFilesClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        try
        {
            var storageProvider = StorageProvider;
            var openOptions = new FilePickerOpenOptions
            {
                Title = "Select Files to Attach to AI Context",
                AllowMultiple = true
            };
            var results = await storageProvider.OpenFilePickerAsync(openOptions);
            if (results != null && results.Count > 0)
            {
                foreach (var file in results)
                {
                    var path = file.Path.LocalPath;
                    if (!string.IsNullOrEmpty(path))
                    {
                        // Paths with no local form, where LocalPath is empty, are skipped.
                        vm.AttachFilePathToContext(path);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Errors from the picker or from attaching a file are logged, not shown. Files
            // processed before the failure stay attached.
            vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [ERROR] Failed to attach files: {ex.Message}\n";
        }
    }

    public void ScrollChatToBottom()
    {
        // Posted to the dispatcher so the scroll runs after pending layout, letting newly added
        // messages count in the extent.
        Avalonia.Threading.Dispatcher.UIThread.Post(
            () => ChatScrollViewer?.ScrollToEnd());
    }

    private async void OnMenuOpenFolderClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        try
        {
            var storageProvider = StorageProvider;
            var openOptions = new FolderPickerOpenOptions
            {
                Title = "Open Workspace Folder",
                AllowMultiple = false
            };
            var results = await storageProvider.OpenFolderPickerAsync(openOptions);
            if (results != null && results.Count > 0)
            {
                var selectedFolder = results[0];
                var path = selectedFolder.Path.LocalPath;
                if (!string.IsNullOrEmpty(path))
                {
                    // The folder is only opened when the picker returns a non-empty local path. A
                    // cancelled picker does nothing.
                    await vm.InitializeWorkspaceAsync(path);
                }
            }
        }
        catch (Exception ex)
        {
            vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [IO ERROR] Failed to open folder: {ex.Message}\n";
        }
    }

    private async void OnMenuNewProjectFromTemplateClicked(object? sender, RoutedEventArgs e)
    {
        var vm = DataContext as WorkspaceViewModel;
        if (vm is null)
        {
            return;
        }

        try
        {
            var storageProvider = StorageProvider;
            var openOptions = new FolderPickerOpenOptions
            {
                Title = "Choose where to create the project",
                AllowMultiple = false
            };
            var results = await storageProvider.OpenFolderPickerAsync(openOptions);
            if (results == null || results.Count == 0)
            {
                return;
            }

            var parent = results[0].Path.LocalPath;
            if (string.IsNullOrEmpty(parent))
            {
                return;
            }

            // The callback may run while the dialog is still open, or not at all if no project is
            // created.
            var window = new ProjectTemplateWindow(parent, created =>
            {
                // Dispatch back onto the UI thread before mutating the ViewModel —
                // the callback isn't guaranteed to land on the UI thread.
                Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(async () =>
                {
                    try
                    {
                        await vm.InitializeWorkspaceAsync(created);
                    }
                    catch (Exception ex)
                    {
                        vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [IO ERROR] Failed to open the new project: {ex.Message}\n";
                    }
                });
            });
            // Awaited so the parent window stays blocked until the template dialog closes.
            await window.ShowDialog(this);
        }
        catch (Exception ex)
        {
            vm.SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [IO ERROR] Failed to create the project: {ex.Message}\n";
        }
    }

    private void OnMenuExitClicked(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    // ================= File → New Session =================

    private async Task<string?> PickWorkingDirectoryAsync()
    {
        var storageProvider = StorageProvider;
        var openOptions = new FolderPickerOpenOptions
        {
            Title = "Choose the folder this session works in",
            AllowMultiple = false
        };
        var results = await storageProvider.OpenFolderPickerAsync(openOptions);
        if (results == null || results.Count == 0)
        {
            return null;
        }

        // Null means the picker was cancelled. An empty string can still come back for a non-local
        // item.
        return results[0].Path.LocalPath;
    }

    // ================= Clipboard helpers =================
    // Read/write the top-level's clipboard. A clipboard that isn't available
    // simply does nothing.

    private async Task WriteClipboardAsync(string text)
    {
        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard is not null)
        {
            await clipboard.SetTextAsync(text);
        }
    }

    private async Task<string?> ReadClipboardAsync()
    {
        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        // Null covers both a missing clipboard and a clipboard without text.
        return clipboard is null ? null : await clipboard.TryGetTextAsync();
    }

    /// <summary>
    /// Re-tints the currently open editor for the active theme without
    /// re-reading the file off disk. Falls back to installing syntax
    /// highlighting when no cached installation can be re-themed, then applies
    /// or clears the editor's own background/foreground colours.
    /// </summary>
    private void RecolourOpenEditor()
    {
        if (DataContext is not WorkspaceViewModel vm)
        {
            return;
        }

        // Posted, so the re-tint runs later on the UI thread and the caller never waits on it.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            try
            {
                var editor = this.FindControl<AvaloniaEdit.TextEditor>("MainCodeEditor");
                if (editor is null)
                {
                    return;
                }

                // Re-theming the cached installation avoids re-installing the grammar. A false
                // result covers both no installation and a failed re-theme.
                if (!TextMateHelper.TryReapplyTheme(
                        editor.GetValue(Lorlato.App.Controls.TextEditorBindingHelper.TextMateInstallationProperty),
                        vm.EditorThemeChoice,
                        vm.CurrentThemeName))
                {
                    // No cached installation to re-theme — install the grammar afresh.
                    if (editor.DataContext is EditorTab tab && !string.IsNullOrEmpty(tab.FilePath))
                    {
                        var installation = TextMateHelper.InstallSyntaxHighlighting(
                            editor, tab.FilePath, vm.EditorThemeChoice, vm.CurrentThemeName);
                        // The new installation is cached on the editor so the next theme change
                        // can re-theme it in place.
                        editor.SetValue(Lorlato.App.Controls.TextEditorBindingHelper.TextMateInstallationProperty, installation);
                    }
                }

                if (vm.EditorUsesOwnBackground)
                {
                    // Parse throws on a malformed colour string. The catch below then leaves the
                    // editor with its previous colours.
                    editor.Background = Avalonia.Media.SolidColorBrush.Parse(vm.EditorBackgroundColor);
                    editor.Foreground = Avalonia.Media.SolidColorBrush.Parse(vm.EditorForegroundColor);
                }
                else
                {
                    // Clearing the local values lets the background and foreground fall back to
                    // the style or theme.
                    editor.ClearValue(Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty);
                    editor.ClearValue(Avalonia.Controls.Primitives.TemplatedControl.ForegroundProperty);
                }
            }
            catch
            {
                // A failed re-tint never aborts theme application itself.
            }
        });
    }

    private void OnMenuZoomInClicked(object? sender, RoutedEventArgs e)
    {
        if (DataContext is WorkspaceViewModel vm)
        {
            // FontScale.ZoomIn derives the next level from the current one.
            vm.ZoomLevel = FontScale.ZoomIn(vm.ZoomLevel);
        }
    }
}
