/*
 * Drives the real workspace window in a headless Avalonia session and checks its keyboard and
 * pointer handling against the view model taken from the app's service container. InWindowAsync
 * points XDG_CONFIG_HOME at a fresh temporary folder and starts a session for the headless
 * program. It then builds and shows the window on the session's dispatcher and passes the window,
 * the view model and the folder to each test body. Each test sets view-model state, flushes queued
 * UI jobs with RunJobs so bindings and layout catch up, sends input through Click or KeyPress, and
 * then reads the result back. The collection attribute puts these tests in the same xUnit
 * collection as ProgramStartTests, so the two classes never run in parallel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using AvaloniaEdit;
using Lorlato.App.ViewModels;
using Lorlato.App.Views;
using Lorlato.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>The workspace window's own key and click rules, on the program's App started headless.</summary>
[Collection(nameof(ProgramStartTests))]
public sealed class WorkspaceWindowTests
{
    /// <summary>Runs the body with the window shown over the container's view model, its settings in a throwaway folder.</summary>
    private static async Task<T> InWindowAsync<T>(Func<WorkspaceWindow, WorkspaceViewModel, string, T> body)
    {
        // Each call gets its own temporary folder, so settings from one test are not seen by the
        // next; tests also use the folder as a place for their own files.
        var config = Directory.CreateTempSubdirectory("lorlato-window-").FullName;
        // The previous value is kept, possibly null, so the finally block can put it back; setting
        // it back to null removes the variable.
        var savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        try
        {
            // The session is left running: stopping its UI thread hangs the test host.
            var session = HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
            // Dispatch runs the lambda on the session's UI thread, where Avalonia controls must be
            // created and touched, and it hands the lambda's result back to the awaiting caller.
            return await session.Dispatch(() =>
            {
                // The view model is resolved from the container the headless program set up, so
                // tests exercise the app's own registration rather than a hand-built instance.
                var vm = Lorlato.App.App.Services.GetRequiredService<WorkspaceViewModel>();
                var window = new WorkspaceWindow { DataContext = vm };
                // Showing the window gives it a laid-out visual tree, which the visual-descendant
                // searches and TranslatePoint in Click rely on.
                window.Show();
                return body(window, vm, config);
            }, CancellationToken.None);
        }
        finally
        {
            // Restored even when the body throws, so later tests see the environment they started
            // with.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedConfigHome);
        }
    }

    /// <summary>A left click on the middle of a control, once the layout has caught up.</summary>
    private static void Click(WorkspaceWindow window, Control control)
    {
        // Scrolls first so the click point falls in the visible part of any scroller holding the
        // control.
        control.BringIntoView();
        // Runs the queued layout jobs so Bounds and the translated point reflect the scroll.
        Dispatcher.UIThread.RunJobs();
        // The centre in the control's own coordinates, for example (50, 12) for a 100 by 24
        // control, is mapped to window coordinates because MouseDown and MouseUp take window
        // points; when no point is returned, reading Value throws.
        var at = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        // Lets handlers and commands queued by the click run before the caller inspects state.
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Checks that Enter goes to the open completion popup and inserts the selected item, and that
    /// it reaches the editor only after the popup has closed.
    /// </summary>
    [Fact]
    public async Task Enter_takes_the_open_completion_before_the_editor_breaks_the_line()
    {
        var (accepted, broken) = await InWindowAsync((window, vm, config) =>
        {
            // 'Ad' is the unfinished word the completion should complete.
            var tab = new EditorTab { FilePath = Path.Combine(config, "calc.txt"), Content = "return Ad" };
            vm.OpenTabs.Add(tab);
            vm.SelectedTab = tab;
            // Lets the selected tab reach the editor before the editor is looked up and focused.
            Dispatcher.UIThread.RunJobs();
            var editor = window.FindControl<TextEditor>("MainCodeEditor")!;
            // Focus goes to the text area so the key presses below are routed through the editor
            // and the window.
            editor.TextArea.Focus();
            Dispatcher.UIThread.RunJobs();
            // The caret ends the word being typed.
            editor.CaretOffset = tab.Content.Length;

            // The popup state is set directly on the view model, with no language server, and
            // Enter should accept SelectedCompletion.
            vm.CompletionItems = [new LspCompletionItem { Label = "Add" }];
            vm.SelectedCompletion = vm.CompletionItems[0];
            vm.IsCompletionPopupOpen = true;
            window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, "\r");
            // Accepting replaces the typed prefix, so the content becomes 'return Add' rather than
            // 'return AdAdd'.
            var afterAccept = tab.Content;

            // With the popup closed the key is the editor's again.
            window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, "\r");
            return (afterAccept, tab.Content);
        });

        Assert.Equal("return Add", accepted);
        // The line break is normalised from CRLF to LF so the check holds whichever newline the
        // editor inserts.
        Assert.Equal("return Add\n", broken.Replace("\r\n", "\n"));
    }

    /// <summary>
    /// Checks that clicking the snippet text on a search card opens the file at the match's start
    /// line, and that clicking the card's button opens it exactly once.
    /// </summary>
    [Fact]
    public async Task A_click_on_a_search_card_opens_its_match_as_its_button_does()
    {
        var (opened, line, opens) = await InWindowAsync((window, vm, config) =>
        {
            var file = Path.Combine(config, "math.js");
            File.WriteAllText(file, "// sums\nfunction sum(a, b) {\n  return a + b;\n}\n");
            vm.SearchResults = [new CodeChunkMatch { FilePath = file, StartLine = 2, EndLine = 4, SymbolName = "sum", Snippet = "function sum(a, b)" }];
            vm.SwitchViewCommand.Execute("GlobalSearch");
            Dispatcher.UIThread.RunJobs();
            // The item container's single visual child is the card; its descendants hold the
            // snippet TextBlock and the open button.
            var card = (Control)window.FindControl<ItemsControl>("SearchMatchList")!.ContainerFromIndex(0)!.GetVisualChildren().Single();
            // Clicking the text rather than the button tests the card's own click handling.
            Click(window, card.GetVisualDescendants().OfType<TextBlock>().First(t => t.Text == "function sum(a, b)"));
            // Read before the second click, so the file and the caret line come from the card
            // click alone; CaretLine falls back to 0 when no tab is selected.
            var result = (vm.SelectedTab?.FilePath, vm.SelectedTab?.CaretLine ?? 0);

            // The button opens it once, not once more for the card under it.
            vm.SwitchViewCommand.Execute("GlobalSearch");
            // The view is switched back to search first; the card found earlier is then clicked
            // again through its only Button.
            Click(window, card.GetVisualDescendants().OfType<Button>().Single());
            // Splitting on the marker gives one more piece than there are occurrences, so Length -
            // 1 counts the opens over both clicks: 2 means one open per click.
            return (result.Item1, result.Item2, vm.SystemLogsText.Split("[SEARCH] Opened").Length - 1);
        });

        Assert.EndsWith("math.js", opened);
        // Both values are 2: the match's StartLine, and one open for each of the two clicks.
        Assert.Equal((2, 2), (line, opens));
    }

    /// <summary>
    /// Checks that clicking the colour swatch of a property row whose value is empty selects that
    /// row for the palette.
    /// </summary>
    [Fact]
    public async Task A_click_on_the_swatch_of_an_empty_colour_opens_the_palette_for_its_row()
    {
        var row = await InWindowAsync((window, vm, _) =>
        {
            vm.SwitchViewCommand.Execute("Design");
            // Dropping a Button with a null position adds a node, so its property rows, including
            // Background, are shown.
            vm.HandleWidgetDrop("Button", null);
            Dispatcher.UIThread.RunJobs();
            // The swatch is picked by its row's data context and its width of 26, which tells it
            // apart from other borders bound to the same row.
            var swatch = window.GetVisualDescendants().OfType<Border>()
                .First(b => b is { DataContext: DesignPropertyRow { Key: "Background", Value: "" }, Width: 26 });
            Click(window, swatch);
            // Null-conditional, so a click that selects no row yields null and fails the check.
            return vm.SelectedDesignColourRow?.Key;
        });

        Assert.Equal("Background", row);
    }

    /// <summary>
    /// Checks that clicking a button drawn on the design canvas selects the design node behind it.
    /// </summary>
    [Fact]
    public async Task A_click_on_a_button_on_the_design_canvas_selects_its_node()
    {
        var selected = await InWindowAsync((window, vm, _) =>
        {
            vm.SwitchViewCommand.Execute("Design");
            vm.HandleWidgetDrop("Button", null);
            // A second widget is dropped so the selection must land on the clicked node rather
            // than on the only node present.
            vm.HandleWidgetDrop("TextBox", null);
            Dispatcher.UIThread.RunJobs();
            // Single also checks that the canvas holds exactly one Button, the dropped one.
            Click(window, window.FindControl<Control>("MainDesignCanvas")!.GetVisualDescendants().OfType<Button>().Single());
            return vm.SelectedDesignNode?.Type;
        });

        Assert.Equal("Button", selected);
    }
}
