using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;
using AvaloniaEdit;
using Lorlato.App.ViewModels;
using Lorlato.App.Views;
using Lorlato.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>The workspace window's own key rules, on the program's App started headless.</summary>
[Collection(nameof(ProgramStartTests))]
public sealed class WorkspaceWindowTests
{
    [Fact]
    public async Task Enter_takes_the_open_completion_before_the_editor_breaks_the_line()
    {
        var config = Directory.CreateTempSubdirectory("lorlato-window-").FullName;
        var savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        try
        {
            // The session is left running: stopping its UI thread hangs the test host.
            var session = HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
            var (accepted, broken) = await session.Dispatch(() =>
            {
                var vm = Lorlato.App.App.Services.GetRequiredService<WorkspaceViewModel>();
                var tab = new EditorTab { FilePath = Path.Combine(config, "calc.txt"), Content = "return Ad" };
                vm.OpenTabs.Add(tab);
                vm.SelectedTab = tab;
                var window = new WorkspaceWindow { DataContext = vm };
                window.Show();
                var editor = window.FindControl<TextEditor>("MainCodeEditor")!;
                editor.TextArea.Focus();
                Dispatcher.UIThread.RunJobs();
                // The caret ends the word being typed.
                editor.CaretOffset = tab.Content.Length;

                vm.CompletionItems = [new LspCompletionItem { Label = "Add" }];
                vm.SelectedCompletion = vm.CompletionItems[0];
                vm.IsCompletionPopupOpen = true;
                window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, "\r");
                var afterAccept = tab.Content;

                // With the popup closed the key is the editor's again.
                window.KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, "\r");
                return (afterAccept, tab.Content);
            }, CancellationToken.None);

            Assert.Equal("return Add", accepted);
            Assert.Equal("return Add\n", broken.Replace("\r\n", "\n"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedConfigHome);
        }
    }
}
