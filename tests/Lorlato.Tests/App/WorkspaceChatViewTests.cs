using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Lorlato.App.Views;
using Lorlato.Core.Models;
using Lorlato.Stubs.AiProvider;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>The chat view's composer keys, in the workspace window shown headless over the view model.</summary>
public sealed partial class WorkspaceFeatureTests
{
    [Fact]
    public async Task Composer_sends_on_ctrl_enter_but_not_blank_and_recalls_prompts_from_its_first_and_last_line()
    {
        using var ai = new AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("composer"));
        var session = HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
        var steps = await session.Dispatch(async () =>
        {
            var window = new WorkspaceWindow { DataContext = vm };
            window.Show();
            var box = window.FindControl<TextBox>("InputPromptBox")!;
            box.Focus();
            void Press(Key key, RawInputModifiers modifiers = RawInputModifiers.None) => window.KeyPress(key, modifiers, PhysicalKey.None, null);

            // A blank prompt is not sent, and Ctrl+Enter adds no line to it.
            vm.InputPrompt = "  ";
            Press(Key.Enter, RawInputModifiers.Control);
            var blank = (vm.InputPrompt, vm.ChatMessages.Count);

            vm.InputPrompt = "first";
            Press(Key.Enter, RawInputModifiers.Control);
            await WaitUntil(() => vm.ChatMessages.Count == 2 && !vm.IsThinking);

            // Up on the draft's last line moves the caret; on its first line it recalls the prompt, Down brings the draft back.
            vm.InputPrompt = "draft\nmore";
            box.CaretIndex = box.Text!.Length;
            Press(Key.Up);
            var onLastLine = vm.InputPrompt;
            box.CaretIndex = 0;
            Press(Key.Up);
            var recalled = (vm.InputPrompt, box.CaretIndex);
            Press(Key.Down);
            window.Close();
            return (blank, onLastLine, recalled, draft: vm.InputPrompt);
        }, CancellationToken.None);

        Assert.Equal(("  ", 0), steps.blank);
        Assert.Equal(["first", "You said: first"], vm.ChatMessages.Select(m => m.Content));
        Assert.Equal("draft\nmore", steps.onLastLine);
        Assert.Equal(("first", 5), steps.recalled);
        Assert.Equal("draft\nmore", steps.draft);
    }
}
