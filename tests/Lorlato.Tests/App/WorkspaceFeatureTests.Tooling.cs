/*
 * Runs a workspace view model's build, run and debug commands against real tools on the machine: a
 * C# language server, Python and native debuggers, a C compiler, a Python test runner, a container
 * engine, a shell and the system opener. Each test writes a small project into a fresh folder,
 * initializes the view model on it and drives commands in the order a user would. Several tests
 * first check the message shown when a precondition is not met. Tests that change process
 * environment variables save the old value and restore it in finally. Waits on slow tools are
 * bounded by WaitAsync or a cancellation token.
 */
using System.IO.Compression;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Debugging;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// The tooling commands (WorkspaceViewModel.BuildRunDebug) on the same fixture: language server, debugger,
/// toolchain file, build and run, tests, dev containers and widget packages, each through the
/// real tool it drives.
/// </summary>
public sealed partial class WorkspaceFeatureTests
{
    [Fact]
    public async Task Completion_definition_and_problems_come_from_csharp_ls_for_the_selected_tab()
    {
        var folder = NewFolder("tiny");
        File.WriteAllText(Path.Combine(folder, "Tiny.csproj"),
            "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net10.0</TargetFramework></PropertyGroup></Project>");
        // The tab's text ends its fifth line with an unfinished Ad, while the file written to disk
        // holds the finished Add(x, x).
        const string source = "namespace Tiny;\npublic class Calc\n{\n    public int Add(int a, int b) => a + b;\n    public int Twice(int x) => Ad\n}\n";
        var file = Path.Combine(folder, "Calc.cs");
        File.WriteAllText(file, "namespace Tiny;\npublic class Calc\n{\n    public int Add(int a, int b) => a + b;\n    public int Twice(int x) => Add(x, x);\n}\n");

        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        var tab = new EditorTab { FilePath = file, Content = source, CaretLine = 5, CaretColumn = 34 };
        vm.OpenTabs.Add(tab);
        vm.SelectedTab = tab;

        // The server loads the project in the background; completions answer once it has.
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(3));
        // Requests completions every 500 ms until the popup opens. The three-minute token cancels
        // the delay and fails the test if the server never answers.
        do
        {
            await Task.Delay(500, timeout.Token);
            await vm.RequestCompletionsCommand.ExecuteAsync(null);
        }
        while (!vm.IsCompletionPopupOpen);
        Assert.Equal("Add", vm.SelectedCompletion!.Label);

        vm.AcceptCompletionCommand.Execute(vm.SelectedCompletion);
        // Accepting replaces the partial word, so => Ad becomes => Add, and the popup closes.
        Assert.Equal(source.Replace("=> Ad\n", "=> Add\n"), tab.Content);
        Assert.False(vm.IsCompletionPopupOpen);

        tab.CaretColumn = 33;
        await vm.GoToDefinitionCommand.ExecuteAsync(null);
        Assert.Same(tab, vm.SelectedTab);
        Assert.Equal(4, tab.CaretLine);
        Assert.StartsWith("Definition: Calc.cs:4:", vm.StatusMessage);

        // "=> Add" returns a method group: the server's error for it becomes a problem once published.
        while (vm.Problems.FirstOrDefault(p => p.Code == "CS0428") is null)
        {
            // Each pass sends a hover request at the caret and checks again, and the same
            // three-minute token bounds the loop.
            await Task.Delay(200, timeout.Token);
            await vm.GetHoverAtCaretAsync();
        }
        var problem = vm.Problems.First(p => p.Code == "CS0428");
        await vm.GoToProblemCommand.ExecuteAsync(problem);
        Assert.Equal((5, $"Opened Calc.cs:5:{problem.Column}."), (tab.CaretLine, vm.StatusMessage));
        vm.ClearProblemsCommand.Execute(null);
        Assert.Empty(vm.Problems);
    }

    [Fact]
    public async Task Python_session_stops_at_the_caret_line_shows_frame_and_variable_and_runs_to_its_end()
    {
        var folder = NewFolder("debug");
        // Under pyenv this folder uses the system Python, the one Debian's debugpy is installed for.
        File.WriteAllText(Path.Combine(folder, ".python-version"), "system\n");
        var script = Path.Combine(folder, "main.py");
        File.WriteAllText(script, "x = 41\ny = x + 1\nprint(y)\n");
        var vm = NewViewModel();

        // With no workspace and no open tab, starting a debug session only reports the hint.
        await vm.StartDebuggingCommand.ExecuteAsync(null);
        Assert.Equal("Open a source file before debugging.", vm.StatusMessage);

        await vm.InitializeWorkspaceAsync(folder);
        vm.OpenTab(script).CaretLine = 2;
        await vm.ToggleBreakpointCommand.ExecuteAsync(null);
        Assert.Equal(2, Assert.Single(vm.DebugBreakpoints).Line);

        // Bounded to one minute, so a debugger that hangs fails the test instead of blocking it.
        await vm.StartDebuggingCommand.ExecuteAsync(null).WaitAsync(TimeSpan.FromMinutes(1));
        Assert.Equal(DebugSessionState.Paused, vm.DebugState);
        var frame = vm.DebugCallStack[0];
        Assert.Equal((script, 2), (frame.FilePath, frame.Line));
        await vm.SelectDebugFrameCommand.ExecuteAsync(frame);
        Assert.Contains(vm.DebugVariables, v => v.Name == "x" && v.Value == "41");

        await vm.DebugContinueCommand.ExecuteAsync(null);
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        // After continuing, the DebugManager from the service provider is awaited for the next
        // pause or the end. Stopped means the script ran to its end without stopping again.
        Assert.Equal(DebugSessionState.Stopped, await _provider.GetRequiredService<DebugManager>().WaitForPauseOrEndAsync(timeout.Token));
        // What the program printed reaches the debug console.
        await UntilAsync(() => Task.FromResult(vm.DebugConsoleText.Contains("42\n")));
    }

    [Fact]
    public async Task C_session_launches_the_built_program_and_shows_the_caller_s_variables_after_a_step_out()
    {
        var folder = NewFolder("native");
        var source = Path.Combine(folder, "main.c");
        File.WriteAllText(source, "int add(int a, int b)\n{\n    int total = a + b;\n    return total;\n}\n\nint main(void)\n{\n    int x = add(2, 3);\n    return x - 5;\n}\n");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        vm.OpenTab(source).CaretLine = 3;
        await vm.ToggleBreakpointCommand.ExecuteAsync(null);

        await vm.StartDebuggingCommand.ExecuteAsync(null);
        // Before a build there is no program to launch, so debugging refuses with the build hint.
        Assert.Equal("No runnable program detected yet. Build the program before debugging it.", vm.StatusMessage);

        await vm.BuildWorkspaceCommand.ExecuteAsync(null);
        await vm.StartDebuggingCommand.ExecuteAsync(null).WaitAsync(TimeSpan.FromMinutes(1));
        Assert.Equal(DebugSessionState.Paused, vm.DebugState);
        Assert.Equal(("add", 3), (vm.DebugCallStack[0].Name, vm.DebugCallStack[0].Line));
        Assert.Contains(vm.DebugVariables, v => v.Name == "a" && v.Value == "2");
        Assert.NotEmpty(vm.DebugRegisters);
        Assert.NotEmpty(vm.DebugDisassembly);

        // Stepping out returns to main, whose variables include x but not add's parameter a.
        await vm.DebugStepOutCommand.ExecuteAsync(null).WaitAsync(TimeSpan.FromMinutes(1));
        Assert.Equal("main", vm.DebugCallStack[0].Name);
        Assert.Contains(vm.DebugVariables, v => v.Name == "x");
        Assert.DoesNotContain(vm.DebugVariables, v => v.Name == "a");
        await vm.StopDebuggingCommand.ExecuteAsync(null);
    }

    [Fact]
    public async Task Toolchain_file_is_saved_in_the_project_and_loaded_back()
    {
        var folder = NewFolder("toolchain");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);

        vm.LoadToolchainConfigCommand.Execute(null);
        // A freshly initialized folder loads ToolchainConfigLoader.ExampleJson.
        Assert.Equal(ToolchainConfigLoader.ExampleJson, vm.ToolchainConfigJson);

        vm.ToolchainConfigJson = "{ not json";
        vm.SaveToolchainConfigCommand.Execute(null);
        // Invalid JSON is rejected before anything is written: the status reports it and the
        // project config file does not exist.
        Assert.StartsWith("Save failed: Invalid JSON", vm.ToolchainConfigStatus);
        Assert.False(File.Exists(ToolchainConfigLoader.ProjectConfigPath(folder)));

        vm.InsertToolchainConfigExampleCommand.Execute(null);
        vm.SaveToolchainConfigCommand.Execute(null);
        // The inserted example saves with no problems, and a second view model on the same folder
        // then loads it back.
        Assert.Empty(vm.ToolchainConfigProblems);

        var other = NewViewModel();
        await other.InitializeWorkspaceAsync(folder);
        other.LoadToolchainConfigCommand.Execute(null);
        Assert.Equal("Toolchain config loaded.", other.ToolchainConfigStatus);
        // Parsing the loaded JSON shows that the example's c toolchain runs gcc.
        Assert.Equal("gcc", ToolchainConfig.Parse(other.ToolchainConfigJson).Config!.Toolchains["c"].Command);
    }

    [Fact]
    public async Task C_program_is_built_with_gcc_then_run_with_the_run_arguments()
    {
        var folder = NewFolder("hello");
        File.WriteAllText(Path.Combine(folder, "hello.c"),
            "#include <stdio.h>\nint main(int argc, char **argv) { printf(\"hello %s\\n\", argc > 1 ? argv[1] : \"nobody\"); return 0; }\n");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);

        // Running before any build finds no profile to run.
        await vm.RunProgramCommand.ExecuteAsync(null);
        Assert.Equal("No runnable program profile detected yet.", vm.StatusMessage);

        await vm.BuildWorkspaceCommand.ExecuteAsync(null);
        Assert.True(vm.LastBuildResult!.Succeeded, vm.LastBuildResult.Output);
        // The build detected the single-file C / C++ profile, which is named at the start of the
        // status.
        Assert.StartsWith("C / C++ (single file): ", vm.StatusMessage);

        vm.RunArguments = "world";
        // Detecting the profile after the build shows the command line it will run: the executable
        // built beside the source, followed by the run arguments.
        vm.DetectRunProfileCommand.Execute(null);
        Assert.Equal(Path.Combine(folder, "hello") + " world", vm.StatusMessage);
        await vm.RunProgramCommand.ExecuteAsync(null);
        // The program's only output line shows that world reached argv[1].
        Assert.Equal(["hello world"], vm.RunOutput);
        Assert.Equal("Exited with code 0.", vm.RunStatusText);
    }

    [Fact]
    public async Task Pytest_run_lists_the_failing_case_and_opens_its_file()
    {
        var folder = NewFolder("pytests");
        File.WriteAllText(Path.Combine(folder, ".python-version"), "system\n");
        var tests = Path.Combine(folder, "test_calc.py");
        File.WriteAllText(tests, "def test_adds():\n    assert 1 + 1 == 2\n\n\ndef test_breaks():\n    assert 1 + 1 == 3\n");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);

        vm.DetectTestFrameworkCommand.Execute(null);
        // Detection finds pytest from the folder's contents, and RunTests then uses that
        // framework.
        Assert.Equal("pytest", vm.DetectedTestFramework!.Name);
        await vm.RunTestsCommand.ExecuteAsync(null);
        // One of the two cases fails, because test_breaks asserts 1 + 1 == 3.
        Assert.Equal("1 of 2 tests failed.", vm.StatusMessage);
        var failed = Assert.Single(vm.TestResults, r => r.IsFailed);
        Assert.Equal("test_breaks", failed.Name);

        await vm.GoToTestResultCommand.ExecuteAsync(failed);
        // The failing assert is on the file's sixth line, and going to the result opens the tab
        // with the caret there.
        Assert.Equal((tests, 6), (vm.SelectedTab!.FilePath, vm.SelectedTab.CaretLine));
    }

    [Fact]
    public async Task Dev_container_starts_shows_its_logs_and_runs_a_shell_command_in_the_workspace()
    {
        var savedRecords = Environment.GetEnvironmentVariable("DOCKER_STANDIN_HOME");
        // The environment variable points at a fresh folder and is put back in finally, so other
        // tests keep their own value.
        Environment.SetEnvironmentVariable("DOCKER_STANDIN_HOME", NewFolder("docker-records"));
        var folder = NewFolder("devcontainer");
        Directory.CreateDirectory(Path.Combine(folder, ".devcontainer"));
        // The definition gives only a name and an image.
        File.WriteAllText(Path.Combine(folder, ".devcontainer", "devcontainer.json"), """{ "name": "Tiny", "image": "alpine:3" }""");
        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        try
        {
            // Opening the Containers view reads the definition before any detection.
            vm.ActiveMainView = MainViewMode.Containers;
            Assert.Equal("Tiny", vm.DevContainer!.Name);
            await vm.DetectContainersCommand.ExecuteAsync(null);
            await vm.StartDevContainerCommand.ExecuteAsync(null);
            // Detection runs before the start, and starting reports success in the status.
            Assert.Equal("Dev container started.", vm.StatusMessage);

            // Its Start and Stop read the cards again.
            var container = Assert.Single(vm.LiveContainers);
            // The container's name is the definition's name, Tiny, in lower case after a fixed
            // prefix.
            Assert.Equal("lorlato-tiny", container.Name);
            await vm.ShowContainerLogsCommand.ExecuteAsync(container);
            // Showing logs records the container's state under its id and names the container in
            // the action status.
            Assert.Equal(("idle", $"Logs for {container.Id}"), (vm.LiveContainerStates[container.Id], vm.ContainerActionStatus));

            vm.ContainerShellCommand = "echo hi > note.txt && cat note.txt";
            // The command runs in the workspace folder inside the container: its output, hi, comes
            // back, and note.txt appears in the folder on the host.
            await vm.RunContainerShellCommandCommand.ExecuteAsync(null);
            Assert.Equal("hi\n", vm.ContainerDetailText);
            Assert.True(File.Exists(Path.Combine(folder, "note.txt")));

            await vm.StopDevContainerCommand.ExecuteAsync(null);
            // Stopping keeps the card, now marked Stopped, and removing it empties the list.
            Assert.Equal(("Dev container stopped.", "Stopped"), (vm.StatusMessage, Assert.Single(vm.LiveContainers).StateText));
            await vm.RemoveLiveContainerCommand.ExecuteAsync(vm.LiveContainers[0]);
            Assert.Empty(vm.LiveContainers);
        }
        finally
        {
            // Stopping again in finally keeps a failed assertion from leaving the container
            // running.
            await vm.StopDevContainerCommand.ExecuteAsync(null);
            Environment.SetEnvironmentVariable("DOCKER_STANDIN_HOME", savedRecords);
        }
    }

    [Fact]
    public async Task Container_card_shows_the_engines_state_after_a_stop_and_a_start()
    {
        var savedRecords = Environment.GetEnvironmentVariable("DOCKER_STANDIN_HOME");
        Environment.SetEnvironmentVariable("DOCKER_STANDIN_HOME", NewFolder("docker-cards"));
        var vm = NewViewModel();
        (vm.NewContainerImage, vm.NewContainerCommand) = ("alpine:3", "sleep 60");
        try
        {
            await vm.CreateContainerCommand.ExecuteAsync(null);
            var id = Assert.Single(vm.LiveContainers).Id;

            await vm.StopLiveContainerCommand.ExecuteAsync(vm.LiveContainers[0]);
            var card = Assert.Single(vm.LiveContainers);
            // After the stop, the card reads back the engine's state: StateText is Stopped, Status
            // starts with Exited, and the action status names the id.
            Assert.Equal(("Stopped", $"Stop {id}: stopped"), (card.StateText, vm.ContainerActionStatus));
            Assert.StartsWith("Exited", card.Status);

            await vm.StartLiveContainerCommand.ExecuteAsync(card);
            card = Assert.Single(vm.LiveContainers);
            Assert.Equal(("Running", $"Start {id}: running"), (card.StateText, vm.ContainerActionStatus));
            Assert.StartsWith("Up", card.Status);
        }
        finally
        {
            // ToList copies the cards first, because stopping reads LiveContainers again while the
            // loop runs.
            foreach (var container in vm.LiveContainers.ToList()) await vm.StopLiveContainerCommand.ExecuteAsync(container);
            Environment.SetEnvironmentVariable("DOCKER_STANDIN_HOME", savedRecords);
        }
    }

    [Fact]
    public async Task Dev_tool_is_installed_by_its_command_for_this_system_and_then_found_with_its_version()
    {
        var tool = Path.Combine(NewFolder("tools"), "fake-tool");
        // The install command writes a shell script that prints a version and makes it executable.
        // The same command is given for Linux and macOS.
        var install = $"printf '#!/bin/sh\\necho fake-tool 1.2\\n' > {tool} && chmod +x {tool}";
        var card = new DevToolCatalogEntry { Name = "Fake tool", Executable = tool, InstallCommands = PlatformCommands.Of(linux: install, macos: install) };
        var vm = NewViewModel();

        await vm.InstallDevToolCommand.ExecuteAsync(card);

        // After installing, the tool is found at its executable path, and its version is the
        // script's output line.
        Assert.Equal((true, "fake-tool 1.2", "Installed · fake-tool 1.2"), (card.IsInstalled, card.Version, card.StatusText));
        Assert.Equal("Fake tool installed: fake-tool 1.2", vm.StatusMessage);
    }

    [Fact]
    public void Dev_tool_download_page_opens_in_the_browser()
    {
        // The system's opener is a script here that writes down the address it is given.
        var bin = NewFolder("opener");
        var opened = Path.Combine(bin, "opened.txt");
        File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" > {opened}\n");
        // The script needs execute permission to be run as the opener.
        File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var savedPath = Environment.GetEnvironmentVariable("PATH");
        // Prepending the folder makes this opener the first one found on PATH, and the old PATH is
        // restored in finally.
        Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + savedPath);
        try
        {
            NewViewModel().OpenDevToolDownloadPageCommand.Execute(new DevToolCatalogEntry { Name = "Fake tool", DownloadPage = "https://example.org/fake-tool" });
            // The opener runs in another process, so the test spins for up to ten seconds until
            // the file exists and has content.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0, TimeSpan.FromSeconds(10)));
            Assert.Equal("https://example.org/fake-tool", File.ReadAllText(opened).Trim());
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", savedPath);
        }
    }

    [Fact]
    public async Task Widget_package_from_the_registry_is_installed_kept_for_the_next_start_and_uninstalled()
    {
        var savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        // The data home points at a fresh folder and is restored in finally, so installed packages
        // land there.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder("data"));
        try
        {
            // The registry gets three files: a valid package, a package whose manifest has no id
            // and reuses the type Button, and a file that is not a zip.
            var registry = Directory.CreateDirectory(Path.Combine(NewFolder("data"), "Lorlato", "pkgs")).FullName;
            WriteWidgetPackage(Path.Combine(registry, "spin-dial.axwidget"),
                """{ "id": "spin-dial", "type": "SpinDial", "displayName": "Spin dial", "avaloniaControl": "ProgressBar", "version": "1.0.0", "properties": [ { "name": "Value", "type": "int" } ] }""");
            WriteWidgetPackage(Path.Combine(registry, "taken.axwidget"), """{ "type": "Button", "displayName": "Taken", "htmlTag": "b" }""");
            File.WriteAllText(Path.Combine(registry, "junk.axwidget"), "not a zip");
            var vm = NewViewModel();
            var catalog = _provider.GetRequiredService<IWidgetCatalog>();

            // The file that is no package is logged and the others are offered, each as it validates.
            vm.ToggleWidgetSdkPanelCommand.Execute(null);
            Assert.Contains("junk.axwidget", vm.SystemLogsText);
            // Order sorts the labels, so the assertion does not depend on the order in which files
            // are read.
            Assert.Equal(["Button Invalid", "SpinDial Valid"], vm.AvailableWidgetRegistryPackages.Select(p => $"{p.Type} {p.StatusText}").Order());
            var offered = vm.AvailableWidgetRegistryPackages.Single(p => p.Type == "SpinDial");
            Assert.Equal("1 property", offered.PropertyCountText);
            // Installing registers the type in the widget catalog and adds one installed package.
            vm.InstallWidgetPackageCommand.Execute(offered);
            Assert.True(offered.IsInstalled, vm.StatusMessage);
            Assert.NotNull(catalog.Find("SpinDial"));
            var installed = Assert.Single(vm.WidgetPackages);

            // A workspace opened afterwards offers the installed type in its widget list.
            Assert.Contains((await OpenAsync()).FilteredWidgets, w => w.Type == "SpinDial");
            var unpacked = installed.BundleDirectory;
            Assert.True(File.Exists(Path.Combine(unpacked, "spin-dial.axaml")));
            // Uninstalling removes the unpacked bundle directory and unregisters the type from the
            // catalog.
            vm.UninstallWidgetPackageCommand.Execute(installed);
            Assert.Empty(vm.WidgetPackages);
            Assert.False(Directory.Exists(unpacked));
            Assert.Null(catalog.Find("SpinDial"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", savedDataHome);
        }
    }

    /// <summary>
    /// Writes a zip with a widget.json manifest and a spin-dial.axaml bundle holding one
    /// ProgressBar. Every package gets the same bundle file.
    /// </summary>
    private static void WriteWidgetPackage(string path, string manifest)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        // Each entry's writer is disposed in its own using block before the next entry is created,
        // because a zip archive in create mode allows only one open entry at a time.
        using (var writer = new StreamWriter(zip.CreateEntry("widget.json").Open()))
            writer.Write(manifest);
        using (var bundle = new StreamWriter(zip.CreateEntry("spin-dial.axaml").Open()))
            bundle.Write("<ProgressBar />");
    }
}
