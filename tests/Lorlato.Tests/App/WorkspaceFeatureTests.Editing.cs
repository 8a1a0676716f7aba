/*
 * Runs the editing, language-server, chat and tool commands of the workspace view model against
 * real clangd and csharp-ls processes, the local AI provider server, git and the file system. Most
 * tests write a small source into a fresh folder, initialise the workspace, open a tab and wait
 * with UntilAsync for the server's background work before asserting. Edits are checked both on
 * disk and in the tab, and UndoEntries must hold the text each file had before the change. One
 * test shows the window in a headless Avalonia session so real key presses reach the editor.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using Lorlato.App.ViewModels;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// The editing, chat and tool jobs of WorkspaceViewModel.LspAndChatCommands, on the workspace feature tests' fixture.
/// </summary>
public sealed partial class WorkspaceFeatureTests
{
    /// <summary>Waits until the condition holds, checking every 200 ms; fails after the timeout.</summary>
    private static async Task UntilAsync(Func<Task<bool>> condition, int seconds = 60)
    {
        // The token cancels only the delay, so a timeout surfaces as a cancellation exception from
        // Task.Delay; a condition that itself never completes is not cut off.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
        // The condition is checked before the first delay, so one already true returns at once.
        while (!await condition())
        {
            await Task.Delay(200, timeout.Token);
        }
    }

    private const string CalcSource = "int add(int a,int b){return a+b;}\nint main(void)\n{\n    int x = add(1, 2);\n    return x;\n}\n";

    /// <summary>A workspace holding calc.c, opened in a tab; clangd answers for it.</summary>
    private async Task<(WorkspaceViewModel ViewModel, string File)> OpenCalcAsync()
    {
        var folder = NewFolder("calc");
        var file = Path.Combine(folder, "calc.c");
        File.WriteAllText(file, CalcSource);
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        vm.OpenFileCommand.Execute(file);
        // Selecting the tab loads its outline and folds in the background; the tests start once
        // that is done, so no two loads fill the same list at once.
        await UntilAsync(() => Task.FromResult(vm.DocumentSymbols.Count == 2 && vm.FoldingStatusText.Length > 0));
        return (vm, file);
    }

    /// <summary>A folder holding a C# project, which csharp-ls loads.</summary>
    private string NewProjectFolder(string name)
    {
        var folder = NewFolder(name);
        // A bare project file targeting net10.0 is enough for csharp-ls to load the folder as a
        // project.
        File.WriteAllText(Path.Combine(folder, "Tiny.csproj"),
            "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net10.0</TargetFramework></PropertyGroup></Project>");
        return folder;
    }

    [Fact]
    public async Task Rename_through_csharp_ls_changes_both_files_and_an_empty_name_changes_nothing()
    {
        var folder = NewProjectFolder("renamer");
        var calc = Path.Combine(folder, "Calc.cs");
        var use = Path.Combine(folder, "Use.cs");
        File.WriteAllText(calc, "namespace Tiny;\npublic static class Calc\n{\n    public static int Add(int a, int b) => a + b;\n}\n");
        File.WriteAllText(use, "namespace Tiny;\npublic static class Use\n{\n    public static int Twice(int x) => Calc.Add(x, x);\n}\n");

        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        vm.OpenFileCommand.Execute(calc);
        var tab = vm.SelectedTab!;
        tab.CaretLine = 4;
        tab.CaretColumn = 24;
        vm.OpenRenamePanel();
        Assert.Equal("Add", vm.RenameCurrentName);

        // A whitespace-only name is refused: the panel stays open and no undo entry is made.
        vm.RenameNewName = " ";
        await vm.ApplyRenameCommand.ExecuteAsync(null);
        Assert.True(vm.IsRenamePanelOpen);
        Assert.Empty(vm.UndoEntries);

        // The server loads the project in the background; until it has, the rename finds nothing.
        vm.RenameNewName = "Sum";
        // Each attempt runs the rename again for up to 180 seconds; the panel closing is the sign
        // one applied.
        await UntilAsync(async () =>
        {
            await vm.ApplyRenameCommand.ExecuteAsync(null);
            return !vm.IsRenamePanelOpen;
        }, seconds: 180);
        Assert.Contains("public static int Sum(", File.ReadAllText(calc));
        Assert.Contains("Calc.Sum(x, x)", File.ReadAllText(use));
        // The open tab takes the file's new text, and the single undo entry keeps each file's
        // prior text keyed by path, including the file that was not open.
        Assert.Equal(File.ReadAllText(calc), tab.Content);
        Assert.Contains("Calc.Add(x, x)", Assert.Single(vm.UndoEntries).TextBefore[use]);
    }

    [Fact]
    public async Task Rename_through_clangd_edits_another_open_tab_in_its_unsaved_text_and_not_a_tab_of_a_name_differing_in_case()
    {
        var folder = NewFolder("headers");
        // UTIL.h differs from util.h only in case, so the rename must match paths by exact case
        // and leave it alone.
        var (util, upper, main) = (Path.Combine(folder, "util.h"), Path.Combine(folder, "UTIL.h"), Path.Combine(folder, "main.cpp"));
        File.WriteAllText(util, "\nint mul_value(int value, int factor);\n");
        File.WriteAllText(upper, "int other(void);\n");
        File.WriteAllText(main, "#include \"util.h\"\nint main(void) { return mul_value(2, 3); }\n");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        var upperTab = vm.OpenTab(upper);
        var utilTab = vm.OpenTab(util);
        // A code-action request waits for util.h's diagnostics, which clangd publishes once it has indexed the file; parsed as C++, as the
        // header is, main.cpp names the same function.
        await vm.RequestCodeActionsCommand.ExecuteAsync(null);
        // This unsaved edit moves the declaration down a line; the rename must apply to the tab's
        // text, and the written file keeps the added note.
        utilTab.Content = "// note\n" + utilTab.Content;
        vm.OpenTab(main);
        (vm.SelectedTab!.CaretLine, vm.SelectedTab.CaretColumn) = (2, 26);

        vm.OpenRenamePanel();
        vm.RenameNewName = "scale_value";
        await vm.ApplyRenameCommand.ExecuteAsync(null);

        Assert.Equal("// note\n\nint scale_value(int value, int factor);\n", File.ReadAllText(util));
        Assert.Equal(File.ReadAllText(util), utilTab.Content);
        // Both the file and the tab of UTIL.h are unchanged.
        Assert.Equal(("int other(void);\n", "int other(void);\n"), (File.ReadAllText(upper), upperTab.Content));
        Assert.Contains("return scale_value(2, 3);", File.ReadAllText(main));
    }

    [Fact]
    public async Task Format_from_clangd_of_a_tab_with_an_unsaved_edit_is_written_to_the_file_and_the_tab()
    {
        var (vm, file) = await OpenCalcAsync();
        // The format runs on the tab's unsaved text, so the added line appears formatted in the
        // file.
        vm.SelectedTab!.Content = CalcSource.Replace("return x;", "x = x*2;\n    return x;");

        await vm.FormatDocumentCommand.ExecuteAsync(null);

        Assert.StartsWith("int add(int a, int b) { return a + b; }\nint main(void) {\n", File.ReadAllText(file));
        Assert.Contains("\n  x = x * 2;\n  return x;\n", File.ReadAllText(file));
        Assert.Equal(File.ReadAllText(file), vm.SelectedTab!.Content);
        Assert.False(vm.SelectedTab.IsDirty);
        // The undo entry keeps the text on disk before the format, CalcSource, not the tab's
        // unsaved edit.
        Assert.Equal(CalcSource, Assert.Single(vm.UndoEntries).TextBefore[file]);
    }

    [Fact]
    public async Task Document_symbol_is_found_and_the_caret_goes_to_it()
    {
        var (vm, _) = await OpenCalcAsync();

        await vm.RefreshDocumentSymbolsCommand.ExecuteAsync(null);
        Assert.Equal(["add", "main"], vm.DocumentSymbols.Select(s => s.Name));

        vm.GoToSymbolCommand.Execute(vm.DocumentSymbols[1]);
        Assert.Equal((2, 5), (vm.SelectedTab!.CaretLine, vm.SelectedTab.CaretColumn));
    }

    [Fact]
    public async Task Folding_range_of_clangd_toggles_between_collapsed_and_expanded()
    {
        var (vm, _) = await OpenCalcAsync();

        await vm.RefreshFoldingRangesCommand.ExecuteAsync(null);
        // The calc source has one folding range, main's body.
        var body = Assert.Single(vm.FoldingRanges);

        vm.ToggleFoldCommand.Execute(body);
        // Collapse state is looked up by the range's start offset.
        Assert.True(vm.FoldingProvider.IsCollapsed(body.StartOffset));
        Assert.Equal("collapsed", vm.FoldingStatusText);
        vm.ToggleFoldCommand.Execute(body);
        Assert.False(vm.FoldingProvider.IsCollapsed(body.StartOffset));
    }

    [Fact]
    public async Task Selection_expands_one_range_outward_a_step_and_shrinks_back_a_step()
    {
        var (vm, _) = await OpenCalcAsync();
        var addCall = CalcSource.IndexOf("add(1", StringComparison.Ordinal);

        // An empty selection has nothing to expand around.
        vm.SelectionStart = vm.SelectionEnd = addCall;
        await vm.ExpandSelectionCommand.ExecuteAsync(null);
        Assert.Equal("no selection to expand", vm.SelectionRangeStatusText);

        // Selects the three characters "add".
        vm.SelectionEnd = addCall + 3;
        await vm.ExpandSelectionCommand.ExecuteAsync(null);
        // The first step grows to the whole call and the second to the declaration "int x = add(1,
        // 2)", without the semicolon.
        Assert.Equal("add(1, 2)", CalcSource[vm.SelectionStart..vm.SelectionEnd]);
        await vm.ExpandSelectionCommand.ExecuteAsync(null);
        Assert.Equal("int x = add(1, 2)", CalcSource[vm.SelectionStart..vm.SelectionEnd]);

        // Two shrinks step back down the stack to the original three-character selection.
        vm.ShrinkSelectionCommand.Execute(null);
        vm.ShrinkSelectionCommand.Execute(null);
        Assert.Equal((addCall, addCall + 3), (vm.SelectionStart, vm.SelectionEnd));
    }

    [Fact]
    public async Task Alt_up_expands_the_editor_selection_through_clangd_and_alt_down_shrinks_it_a_step()
    {
        var folder = NewFolder("select");
        var file = Path.Combine(folder, "calc.c");
        File.WriteAllText(file, CalcSource);

        // The session is left running: stopping its UI thread hangs the test host.
        var session = HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
        var (expanded, shrunk, inner) = await session.Dispatch(async () =>
        {
            var vm = Lorlato.App.App.Services.GetRequiredService<WorkspaceViewModel>();
            await vm.InitializeWorkspaceAsync(folder);
            vm.OpenFileCommand.Execute(file);
            var window = new Lorlato.App.Views.WorkspaceWindow { DataContext = vm };
            window.Show();
            var editor = window.FindControl<AvaloniaEdit.TextEditor>("MainCodeEditor")!;
            editor.TextArea.Focus();
            // Runs the UI jobs still queued, such as focus and layout, before the selection is
            // made.
            Dispatcher.UIThread.RunJobs();
            editor.Select(CalcSource.IndexOf("add(1", StringComparison.Ordinal), 3);

            window.KeyPress(Key.Up, RawInputModifiers.Alt, PhysicalKey.ArrowUp, null);
            // Waits up to 60 seconds, 600 checks of 100 ms, for the selection to change from three
            // characters.
            for (var wait = 0; wait < 600 && editor.SelectionLength == 3; wait++) await Task.Delay(100);
            var expanded = editor.SelectedText;
            window.KeyPress(Key.Down, RawInputModifiers.Alt, PhysicalKey.ArrowDown, null);
            Dispatcher.UIThread.RunJobs();
            // After Alt+Down the editor's selection must equal the range left on top of the view
            // model's selection stack.
            var shrunk = new LspTextRange(editor.SelectionStart, editor.SelectionStart + editor.SelectionLength);
            window.Close();
            return (expanded, shrunk, vm.SelectionRangeStack[^1].Range);
        }, CancellationToken.None);

        Assert.Equal("add(1, 2)", expanded);
        Assert.Equal(inner, shrunk);
    }

    [Fact]
    public async Task Problems_follow_the_publish_of_clangd_after_the_text_changes()
    {
        var (vm, _) = await OpenCalcAsync();
        vm.SelectedTab!.Content = CalcSource.Replace("return x;", "return x");

        // One request sends the new text; the problems the server then publishes come by themselves.
        await vm.GetHoverAtCaretAsync();
        // Waits for clangd's message about the missing semicolon to reach the problem list.
        await UntilAsync(() => Task.FromResult(vm.Problems.Any(p => p.Message.StartsWith("Expected ';'"))));
    }

    [Fact]
    public async Task Completion_of_clangd_inserts_what_the_server_gives_not_its_label()
    {
        var (vm, _) = await OpenCalcAsync();
        var tab = vm.SelectedTab!;
        tab.Content = CalcSource.Replace("add(1, 2)", "ad(1, 2)");
        (tab.CaretLine, tab.CaretColumn) = (4, 15);

        await vm.RequestCompletionsCommand.ExecuteAsync(null);
        vm.AcceptCompletionCommand.Execute(vm.CompletionItems.First(i => i.Label.Contains("add(")));

        // The accepted item's text turns "ad" back into "add", so the tab equals CalcSource again
        // instead of holding the item's label.
        Assert.Equal(CalcSource, tab.Content);
    }

    [Fact]
    public async Task Quick_fix_of_clangd_for_the_problem_at_the_caret_is_offered_on_the_first_try_and_written_to_the_file()
    {
        var (vm, file) = await OpenCalcAsync();
        var tab = vm.SelectedTab!;
        var asked = System.Diagnostics.Stopwatch.StartNew();
        await vm.RequestCodeActionsCommand.ExecuteAsync(null);
        // The diagnostics published for the text the server holds count at once, however often it was sent.
        Assert.Equal(("no code actions", true), (vm.CodeActionsStatusText, asked.Elapsed < TimeSpan.FromSeconds(4)));

        var broken = CalcSource.Replace("return x;", "return x");
        // The broken text goes to both the file and the tab, so the server and the disk agree
        // before the fix is asked for.
        File.WriteAllText(file, broken);
        tab.Content = broken;
        (tab.CaretLine, tab.CaretColumn) = (6, 1);
        await vm.RequestCodeActionsCommand.ExecuteAsync(null);
        await vm.ApplyCodeActionCommand.ExecuteAsync(Assert.Single(vm.CodeActions));

        // The quick fix restores the semicolon and writes it to the file, which then equals
        // CalcSource.
        Assert.Equal(CalcSource, File.ReadAllText(file));
    }

    [Fact]
    public async Task Completion_of_clangd_lists_what_starts_with_the_typed_word_first()
    {
        var (vm, _) = await OpenCalcAsync();
        var tab = vm.SelectedTab!;
        tab.Content = "#include <stdio.h>\nint scale_value(int value, int factor) { return value * factor; }\nint main(void)\n{\n    int scaled = 1;\n    return sca\n}\n";
        (tab.CaretLine, tab.CaretColumn) = (6, 15);

        await vm.RequestCompletionsCommand.ExecuteAsync(null);

        // scale_value must rank among the first three by FilterText, ahead of items that do not
        // start with "sca".
        Assert.Contains("scale_value", vm.CompletionItems.Take(3).Select(i => i.FilterText));
    }

    [Fact]
    public async Task Tab_of_a_file_with_no_language_server_shows_no_problems_or_semantic_tokens_of_the_tab_before()
    {
        var (vm, file) = await OpenCalcAsync();
        vm.SelectedTab!.Content = CalcSource.Replace("return x;", "return x");
        // Problems and semantic tokens are first established on calc.c, so the switch below has
        // something to clear.
        await vm.GetHoverAtCaretAsync();
        await UntilAsync(() => Task.FromResult(vm.Problems.Count > 0));
        await vm.RefreshSemanticTokensCommand.ExecuteAsync(null);
        Assert.True(vm.SemanticTokenProvider.HasTokens);

        var notes = Path.Combine(Path.GetDirectoryName(file)!, "notes.txt");
        File.WriteAllText(notes, "plain text\n");
        vm.OpenFileCommand.Execute(notes);
        await vm.RefreshSemanticTokensCommand.ExecuteAsync(null);

        // Neither may carry over from calc.c to a tab with no language server.
        Assert.Empty(vm.Problems);
        Assert.False(vm.SemanticTokenProvider.HasTokens);
    }

    [Fact]
    public async Task Inlay_hints_of_csharp_ls_are_not_shown_on_a_tab_with_no_language_server()
    {
        var folder = NewProjectFolder("hints");
        var program = Path.Combine(folder, "Program.cs");
        File.WriteAllText(program, "static int Scale(int value, int factor) => value * factor;\nvar result = Scale(2, 3);\n");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        vm.OpenFileCommand.Execute(program);
        // Inlay hints are turned on before any are asked for.
        await vm.ToggleInlayHintsCommand.ExecuteAsync(null);
        // The server loads the project in the background; until it has, it gives no hints.
        await UntilAsync(async () =>
        {
            await vm.RefreshInlayHintsCommand.ExecuteAsync(null);
            return vm.InlayHints.Count > 0;
        }, seconds: 180);

        var notes = Path.Combine(folder, "notes.txt");
        File.WriteAllText(notes, "plain text\n");
        vm.OpenFileCommand.Execute(notes);
        await vm.RefreshInlayHintsCommand.ExecuteAsync(null);

        // Hints of Program.cs do not remain once a tab with no language server is selected.
        Assert.Empty(vm.InlayHints);
    }

    [Fact]
    public async Task Semantic_tokens_of_clangd_are_asked_for_again_after_a_format_moves_the_text()
    {
        var (vm, _) = await OpenCalcAsync();
        await vm.RefreshSemanticTokensCommand.ExecuteAsync(null);
        var version = vm.LspSemanticTokensVersion;

        await vm.FormatDocumentCommand.ExecuteAsync(null);

        // The format moves the text, so the tokens are asked for again and the version rises by
        // exactly one.
        Assert.Equal(version + 1, vm.LspSemanticTokensVersion);
    }

    [Fact]
    public async Task Prompt_rewritten_by_the_ai_provider_replaces_the_draft_when_accepted()
    {
        using var aiProvider = new Lorlato.Stubs.AiProvider.AiProviderServer();
        // The router is cast to its concrete type to reach its configuration; the added tier
        // points at the local server, which answers "You said: " followed by the prompt.
        var router = (Lorlato.Infrastructure.Routing.HybridAiRouter)_provider.GetRequiredService<IAiRouter>();
        router.Configuration.Tiers.Add(new FallbackTierDto { ProviderName = "Stub", Model = "stub-model", BaseUrl = aiProvider.BaseUrl });
        var vm = NewViewModel();
        vm.InputPrompt = "fix the bug";

        await vm.OptimizePromptCommand.ExecuteAsync(null);
        // The rewrite is offered as a diff whose target path is "prompt".
        Assert.Equal("prompt", vm.PromptOptimizerDiff!.TargetFilePath);

        vm.AcceptPromptOptimizationCommand.Execute(null);
        Assert.Equal("You said: fix the bug", vm.InputPrompt);
        Assert.Null(vm.PromptOptimizerDiff);
    }

    [Fact]
    public async Task Diff_chunk_is_written_to_its_file_and_rejecting_it_takes_it_back()
    {
        var folder = NewFolder("diffs");
        var file = Path.Combine(folder, "notes.txt");
        File.WriteAllText(file, "one\ntwo\n");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        var tab = vm.OpenTab(file);
        var chunk = Assert.Single(_provider.GetRequiredService<IDiffApplierService>()
            .ParseDiffs("--- a/notes.txt\n+++ b/notes.txt\n@@ -1,2 +1,2 @@\n one\n-two\n+three\n", folder));

        await vm.ApplyDiffChunkAsync(chunk);
        Assert.Equal("one\nthree\n", File.ReadAllText(file));
        Assert.Equal("one\nthree\n", tab.Content);
        Assert.True(chunk.IsApplied);

        await vm.RejectDiffChunkAsync(chunk);
        Assert.Equal("one\ntwo\n", File.ReadAllText(file));
        Assert.True(chunk.IsRejected);
        // UndoEntries list the newest first: the reject, then the accept.
        Assert.Equal(["Reject diff in " + chunk.TargetFilePath, "Accept diff in " + chunk.TargetFilePath], vm.UndoEntries.Select(e => e.Label));
    }

    [Fact]
    public async Task Chat_message_comes_back_from_the_ai_provider_and_names_the_chat()
    {
        using var ai = new Lorlato.Stubs.AiProvider.AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("send"));

        vm.InputPrompt = "  ";
        // A blank prompt sends no request to the server.
        await vm.SendMessageCommand.ExecuteAsync(null);
        Assert.Empty(ai.Requests);

        vm.InputPrompt = "hello there\nsecond line";
        await vm.SendMessageCommand.ExecuteAsync(null);

        Assert.Equal(["hello there\nsecond line", "You said: hello there\nsecond line"], vm.ChatMessages.Select(m => m.Content));
        // The chat tab takes its title from the prompt's first line.
        Assert.Equal("hello there", vm.ChatTabTitle);
        Assert.Equal(string.Empty, vm.InputPrompt);
    }

    [Fact]
    public async Task Question_is_answered_by_an_option_or_by_the_next_message_typed()
    {
        using var ai = new Lorlato.Stubs.AiProvider.AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("answer"));
        // The echoed reply contains this question block, so the reply message becomes the pending
        // question card.
        const string ask = "pick\n```lorlato-question\n{\"question\":\"Which one?\",\"options\":[{\"title\":\"A\"},{\"title\":\"B\"}]}\n```";
        vm.InputPrompt = ask;
        await vm.SendMessageCommand.ExecuteAsync(null);
        var card = vm.ChatMessages[1];
        Assert.Same(card, vm.PendingAgentQuestion);

        await vm.AnswerQuestionCommand.ExecuteAsync(card.Question!.Options[1]);
        Assert.Equal((true, "B"), (card.QuestionDismissed, card.QuestionChosenAnswer));
        // Choosing option B sends "B" as a message, adding it and its reply after the first two
        // messages.
        Assert.Equal(["B", "You said: B"], vm.ChatMessages.Skip(2).Select(m => m.Content));

        // While a question waits, a message typed in the composer is its answer.
        vm.InputPrompt = ask;
        await vm.SendMessageCommand.ExecuteAsync(null);
        vm.InputPrompt = "neither";
        await vm.SendMessageCommand.ExecuteAsync(null);
        // Messages 4 and 5 are the second prompt and its question card; typing "neither" answers
        // that card and clears the pending question.
        Assert.Equal("neither", vm.ChatMessages[5].QuestionChosenAnswer);
        Assert.Null(vm.PendingAgentQuestion);
        Assert.Equal("You said: neither", vm.ChatMessages[^1].Content);
    }

    [Fact]
    public async Task Diff_chunk_from_the_ai_provider_waits_for_approval_is_applied_and_the_run_undone()
    {
        using var ai = new Lorlato.Stubs.AiProvider.AiProviderServer();
        var folder = NewFolder("undo-run");
        var file = Path.Combine(folder, "a.txt");
        // The folder is a git repository with a.txt committed before the run.
        Git(folder, "init", "-q", "-b", "trunk");
        File.WriteAllText(file, "one\n");
        Git(folder, "add", "a.txt");
        Git(folder, "commit", "-q", "-m", "first");
        var vm = await ChatAsync(ai, folder);

        vm.InputPrompt = "change it\n```diff\n--- a/a.txt\n+++ b/a.txt\n@@ -1 +1 @@\n-one\n+two\n```";
        await vm.SendMessageCommand.ExecuteAsync(null);
        var reply = vm.ChatMessages[1];
        Assert.Same(reply, vm.ApprovalRequest);
        Assert.Equal(AgentActivity.WaitingForYou, vm.CurrentActivity);
        // The reply waits for approval, and the file stays unchanged until the chunk is applied.
        Assert.Equal("one\n", File.ReadAllText(file));

        await vm.ApplyDiffChunkCommand.ExecuteAsync(Assert.Single(reply.DiffChunks));
        Assert.Equal("two\n", File.ReadAllText(file));

        await vm.UndoAgentRunCommand.ExecuteAsync(null);
        // Undoing the run brings a.txt back to the committed text.
        Assert.Equal("one\n", File.ReadAllText(file));
    }

    [Fact]
    public async Task Toolchains_on_this_machine_are_detected_with_their_versions()
    {
        var vm = NewViewModel();

        await vm.DetectToolchainsCommand.ExecuteAsync(null);

        // Needs dotnet on the path; its version must start with three dotted numbers.
        var dotnet = Assert.Single(vm.Toolchains, t => t.Executable == "dotnet");
        Assert.Matches(@"^\d+\.\d+\.\d+", dotnet.Version);
        Assert.Equal($"{vm.Toolchains.Count} toolchains detected.", vm.PathRepairStatus);
        Assert.False(vm.IsDetectingToolchains);
    }

    [Fact]
    public async Task Todo_markers_of_the_source_files_are_listed_and_one_opens_at_its_line()
    {
        var folder = NewFolder("markers");
        File.WriteAllText(Path.Combine(folder, "main.c"), "int main(void)\n{\n    // TODO: read the input\n    return 0; // FIXME wrong code\n}\n");
        // The copy under bin and the notes file are both left out of the scan: one sits in a build
        // output folder, the other is not a source file.
        Directory.CreateDirectory(Path.Combine(folder, "bin"));
        File.WriteAllText(Path.Combine(folder, "bin", "copy.c"), "// TODO: a build output\n");
        File.WriteAllText(Path.Combine(folder, "notes.txt"), "TODO: not a source file\n");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);

        await vm.ScanTodosCommand.ExecuteAsync(null);

        // Each location is the file and line, and the text follows the tag without its colon.
        Assert.Equal(["TODO main.c:3 read the input", "FIXME main.c:4 wrong code"], vm.TodoItems.Select(t => $"{t.Tag} {t.LocationText} {t.Text}"));
        Assert.Equal("2 markers (1 TODO - 1 FIXME - 0 other)", vm.TodoSummaryText);
        vm.OpenTodoItemCommand.Execute(vm.TodoItems[1]);
        Assert.Equal((Path.Combine(folder, "main.c"), 4), (vm.SelectedTab!.FilePath, vm.SelectedTab.CaretLine));
    }
}
