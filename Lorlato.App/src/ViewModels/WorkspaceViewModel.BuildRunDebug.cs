using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Platform.Storage;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.App.Services;
using Lorlato.Client;
using Lorlato.Core.Build;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Git;
using Lorlato.Infrastructure.Lsp;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
    // ── LSP problems (v0.121) ──────────────────────────────────────────────

    [RelayCommand] private async Task GoToProblemAsync(LspDiagnostic? diagnostic)
    {
        if (diagnostic is null || string.IsNullOrWhiteSpace(diagnostic.FilePath)) return;
        var filePath = diagnostic.FilePath;
        var file = OpenTabs.FirstOrDefault(candidate =>
            string.Equals(candidate.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        // Reuses an already-open file (paths compared case-insensitively) and opens the file only
        // when it is not already open.
        file ??= OpenTab(filePath);
        SelectedTab = file;
        (file.CaretLine, file.CaretColumn) = (diagnostic.Line, diagnostic.Column);
        StatusMessage = $"Opened {Path.GetFileName(filePath)}:{diagnostic.Line}:{diagnostic.Column}.";
    }

    [RelayCommand] private void ClearProblems()
    {
        Problems.Clear();
        StatusMessage = "Problems cleared.";
    }

    // ── LSP autocomplete (v0.122) ──────────────────────────────────────────

    [RelayCommand] private async Task RequestCompletionsAsync()
    {
        if (OpenTabs.FirstOrDefault(candidate => string.Equals(candidate.FilePath, CompletionFilePath, StringComparison.OrdinalIgnoreCase)) is not null)
        {
            var len = WordBoundaryStart(CompletionContent);
            await LoadCompletionsAsync(CompletionFilePath!, CompletionContent![..len]);
            return;
        }

        await LoadCompletionsAsync(CompletionFilePath ?? "untitled.cs", CompletionContent ?? string.Empty);
    }

    [RelayCommand] private void AcceptCompletion(LspCompletionItem? item)
    {
        if (item is null || SelectedTab is null) return;
        // The word before the caret is replaced by what the server says to insert (else the
        // label); the text after the caret stays.
        var content = CompletionContent!;
        var len = WordBoundaryStart(content);
        var text = item.InsertText is { Length: > 0 } insert ? insert : item.Label;
        SetBuffer(content[..len] + text + SelectedTab.Content![content.Length..]);
        CompletionItems.Clear();
        IsCompletionPopupOpen = false;
        CompletionStatusText = "Completion accepted.";
    }

    [RelayCommand] private void CompletionSelectNext()
    {
        if (SelectedCompletion is null || CompletionIndex < 0) return;
        // Wraps from the last item back to the first: index 4 of 5 becomes (4 + 1) % 5 = 0. A
        // negative index is rejected above, so the step always starts from a valid position.
        var next = (CompletionIndex + 1) % CompletionItems.Count;
        CompletionIndex = next;
        SelectedCompletion = CompletionItems[next];
    }

    [RelayCommand] private void CompletionSelectPrevious()
    {
        if (SelectedCompletion is null || CompletionIndex < 0) return;
        // Adding Count before the modulo keeps the result non-negative: index 0 of 5 becomes (0 -
        // 1 + 5) % 5 = 4, the last item. The % operator alone would give -1.
        var prev = (CompletionIndex - 1 + CompletionItems.Count) % CompletionItems.Count;
        CompletionIndex = prev;
        SelectedCompletion = CompletionItems[prev];
    }

    [RelayCommand] private void CloseCompletionPopup()
    {
        CompletionItems.Clear();
        IsCompletionPopupOpen = false;
        CompletionStatusText = "Completion dismissed.";
    }

    // ── LSP go-to-definition + find-references (v0.123) ────────────────────

    [RelayCommand] private async Task GoToDefinitionAsync()
    {
        if (SelectedTab is null) return;
        var projectPath = Workspace?.RootPath;
        await LoadDefinitionLocationsAsync();
        if (DefinitionLocations.Count == 0)
        {
            StatusMessage = "No definition found.";
            return;
        }

        var loc = DefinitionLocations[0];
        var filePath = loc.FilePath;
        var file = OpenTabs.FirstOrDefault(f =>
            string.Equals(f.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        // This only records whether the target is already open. Files already open skip the
        // workspace and existence check; only files that still need opening are checked.
        Func<EditorTab?, bool>? openAction = file is not null ? uf => uf == file : null;
        if (openAction is null)
        {
            // A separator is appended so a sibling folder that shares a prefix does not pass. With
            // "/a/proj/", the path "/a/project2/x.cs" is rejected. If no project path is set, the
            // prefix is empty and every path passes this test, so only the existence check decides.
            var projectPrefix = projectPath is null
                ? string.Empty
                : Path.GetFullPath(projectPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(filePath).StartsWith(projectPrefix, StringComparison.OrdinalIgnoreCase)
                || !File.Exists(filePath))
            {
                StatusMessage = $"Definition is outside the allowed workspace: {filePath}";
                return;
            }
            file = OpenTab(filePath);
        }
        SelectedTab = file;
        (file!.CaretLine, file.CaretColumn) = (loc.Line, loc.Column);
        StatusMessage = $"Definition: {Path.GetFileName(filePath)}:{loc.Line}:{loc.Column}";
    }

    [RelayCommand] private async Task FindReferencesAsync()
    {
        if (SelectedTab is null) return;
        await LoadReferenceLocationsAsync();
    }

    [RelayCommand] private async Task GoToReferenceAsync(LspLocation? loc)
    {
        if (loc is null) return;
        var filePath = loc.FilePath;
        var file = OpenTabs.FirstOrDefault(f =>
            string.Equals(f.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        file ??= OpenTab(filePath);
        SelectedTab = file;
        (file.CaretLine, file.CaretColumn) = (loc.Line, loc.Column);
        StatusMessage = $"Reference: {Path.GetFileName(filePath)}:{loc.Line}:{loc.Column}";
    }

    [RelayCommand] private void CloseReferencesPanel()
    {
        IsReferencesPanelOpen = false;
        References.Clear();
    }

    // ── Debug Studio (v0.135-v0.136) ───────────────────────────────────────

    [RelayCommand] private async Task SelectDebugFrameAsync(DebugStackFrame? frame)
    {
        if (frame is null) return;
        await LoadDebugScopesAsync(frame.Id);
        // Shows the variables of the first scope. With no scopes, reference 0 is passed.
        await LoadDebugVariablesAsync(DebugScopes.FirstOrDefault()?.VariablesReference ?? 0);
    }

    [RelayCommand] private async Task StartDebuggingAsync()
    {
        if (SelectedTab is null)
        {
            StatusMessage = "Open a source file before debugging.";
            return;
        }
        // The new session receives a copy of the breakpoints in its start request; an earlier
        // session ends first, as the debug manager runs one at a time.
        var breakpoints = DebugBreakpoints.ToList();
        await _debugManager.StopAsync();
        DebugCallStack.Clear();
        DebugScopes.Clear();
        DebugVariables.Clear();
        DebugConsoleText = string.Empty;
        DebugStatusText = "Debugger initializing.";
        await LoadDebugAdapterCapabilitiesAsync();

        // A compiled language's adapter (the tab's file's) launches the program the run profile
        // finds, as Run does; a file that runs from source is launched itself.
        if (DetectedRunProfile is null)
            LoadRunProfiles();
        var program = DetectedBuildProfile is { HasNoBuildStep: false } ? DetectedRunProfile?.Program : SelectedTab.FilePath;
        if (program is null)
        {
            DebugStatusText = StatusMessage = $"{RunStatusText} Build the program before debugging it.";
            return;
        }
        var started = await _debugManager.StartAsync(program, breakpoints, Workspace?.RootPath, _debugAdapterRegistry.FindForFile(SelectedTab.FilePath));
        DebugStatusText = _debugManager.StatusText;
        DebugState = _debugManager.State;
        // If the session did not start, the stack and scopes stay empty.
        if (started)
        {
            await LoadDebugStackAsync();
            await SelectDebugFrameAsync(DebugCallStack.FirstOrDefault());
        }
        StatusMessage = DebugStatusText;
    }

    [RelayCommand] private async Task StopDebuggingAsync()
    {
        DebugState = _debugManager.State;
        if (!IsDebugActive) return;
        await _debugManager.StopAsync();
        DebugStatusText = _debugManager.StatusText;
        DebugCallStack.Clear();
        DebugScopes.Clear();
        DebugVariables.Clear();
        DebugState = _debugManager.State;
        StatusMessage = DebugStatusText;
    }

    [RelayCommand] private async Task DebugContinueAsync()
    {
        DebugState = _debugManager.State;
        if (!IsDebugActive) return;
        DebugStatusText = await ControlDebugSessionAsync("continue");
        // After "continue" the old frames no longer describe the paused state, so they are cleared;
        // the program's next pause, if it pauses before it ends, shows its own.
        DebugCallStack.Clear();
        DebugScopes.Clear();
        DebugVariables.Clear();
        await LoadDebugStackAsync();
        await SelectDebugFrameAsync(DebugCallStack.FirstOrDefault());
        StatusMessage = DebugStatusText;
    }

    [RelayCommand] private async Task DebugStepOverAsync()
    {
        DebugState = _debugManager.State;
        if (!IsDebugActive) return;
        DebugStatusText = await ControlDebugSessionAsync("stepOver");
        DebugState = _debugManager.State;
        // Step commands reload the stack so the top frame, its scopes and its variables show the
        // new stop position.
        await LoadDebugStackAsync();
        await SelectDebugFrameAsync(DebugCallStack.FirstOrDefault());
        StatusMessage = DebugStatusText;
    }

    [RelayCommand] private async Task DebugStepIntoAsync()
    {
        DebugState = _debugManager.State;
        if (!IsDebugActive) return;
        DebugStatusText = await ControlDebugSessionAsync("stepInto");
        DebugState = _debugManager.State;
        await LoadDebugStackAsync();
        await SelectDebugFrameAsync(DebugCallStack.FirstOrDefault());
        StatusMessage = DebugStatusText;
    }

    [RelayCommand] private async Task DebugStepOutAsync()
    {
        DebugState = _debugManager.State;
        if (!IsDebugActive) return;
        DebugStatusText = await ControlDebugSessionAsync("stepOut");
        DebugState = _debugManager.State;
        await LoadDebugStackAsync();
        await SelectDebugFrameAsync(DebugCallStack.FirstOrDefault());
        StatusMessage = DebugStatusText;
    }

    [RelayCommand] private async Task DebugPauseAsync()
    {
        DebugState = _debugManager.State;
        if (!IsDebugActive) return;
        DebugStatusText = await ControlDebugSessionAsync("pause");
        DebugState = _debugManager.State;
        await LoadDebugStackAsync();
        StatusMessage = DebugStatusText;
    }

    [RelayCommand] private async Task ToggleBreakpointAsync()
    {
        if (SelectedTab is null) return;
        // The breakpoint goes on the caret line of the selected tab.
        var line = SelectedTab.CaretLine;
        var existing = DebugBreakpoints.FirstOrDefault(b =>
            string.Equals(b.FilePath, SelectedTab.FilePath, StringComparison.OrdinalIgnoreCase) && b.Line == line);
        if (existing is not null)
        {
            DebugBreakpoints.Remove(existing);
        }
        else
        {
            DebugBreakpoints.Add(new DebugBreakpoint { FilePath = SelectedTab.FilePath, Line = line, Condition = DebugBreakpointCondition });
        }
        // A running session gets the file's breakpoints again, so both branches of the toggle
        // reach the adapter.
        if (_debugManager.State is DebugSessionState.Running or DebugSessionState.Paused)
            await _debugManager.SetBreakpointsAsync(SelectedTab.FilePath, DebugBreakpoints.Where(b => b.FilePath == SelectedTab.FilePath));
        StatusMessage = $"Breakpoint toggled at {Path.GetFileName(SelectedTab.FilePath)}:{line}";
    }

    [RelayCommand] private void ClearBreakpoints()
    {
        // ToList takes a snapshot. A running session is told each file has none, without waiting,
        // and the local collection is cleared at once without waiting for those calls to finish.
        foreach (var bp in _debugManager.State is DebugSessionState.Running or DebugSessionState.Paused ? DebugBreakpoints.ToList() : [])
            _ = _debugManager.SetBreakpointsAsync(bp.FilePath, []);
        DebugBreakpoints.Clear();
        StatusMessage = "All breakpoints cleared.";
    }

    // ── Build Doctor + Toolchain Setup (v0.141) ────────────────────────────────

    [RelayCommand] private void LoadToolchainConfig()
    {
        var projectPath = Workspace?.RootPath;
        var configPath = projectPath is null ? null : ToolchainConfigLoader.ProjectConfigPath(projectPath);
        var profile = File.Exists(configPath) ? ToolchainConfig.Parse(File.ReadAllText(configPath)).Config : null;
        if (profile is null)
        {
            ToolchainConfigJson = ToolchainConfigLoader.ExampleJson;
            ToolchainConfigProblems.Clear();
            ToolchainConfigStatus = "No project.lorlato.toolchains.json found. Insert an example to get started.";
            StatusMessage = ToolchainConfigStatus;
            return;
        }
        ToolchainConfigJson = System.Text.Json.JsonSerializer.Serialize(profile, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
        ToolchainConfigProblems.Clear();
        ToolchainConfigStatus = "Toolchain config loaded.";
        StatusMessage = ToolchainConfigStatus;
    }

    [RelayCommand] private void SaveToolchainConfig()
    {
        var projectPath = Workspace?.RootPath;
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            ToolchainConfigStatus = "Open a project before saving toolchain configuration.";
            StatusMessage = ToolchainConfigStatus;
            return;
        }

        try
        {
            var (profile, warnings) = ToolchainConfig.Parse(ToolchainConfigJson ?? ToolchainConfigLoader.ExampleJson);
            if (profile is null) throw new FormatException(string.Join(" ", warnings));
            File.WriteAllText(ToolchainConfigLoader.ProjectConfigPath(projectPath), profile.ToJson());
            ToolchainConfigJson = System.Text.Json.JsonSerializer.Serialize(profile, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
            ToolchainConfigProblems.Clear();
            ToolchainConfigStatus = $"Toolchain config saved to {projectPath}/{ToolchainConfigLoader.ProjectFileName}";
        }
        catch (Exception ex)
        {
            ToolchainConfigProblems.Clear();
            ToolchainConfigProblems.Add(ex.Message);
            ToolchainConfigStatus = $"Save failed: {ex.Message}";
        }
        StatusMessage = ToolchainConfigStatus;
    }

    [RelayCommand] private void InsertToolchainConfigExample()
    {
        ToolchainConfigJson = ToolchainConfigLoader.ExampleJson;
        ToolchainConfigProblems.Clear();
        ToolchainConfigStatus = "Example toolchain configuration inserted.";
        StatusMessage = ToolchainConfigStatus;
    }

    [RelayCommand] private async Task ExportToolchainConfigAsync()
    {
        // The editor's text is written to the file the save picker names; a cancelled picker writes nothing.
        var file = await DialogService.Instance.PickSaveFileAsync("Export toolchain configuration", ToolchainConfigLoader.ProjectFileName);
        if (file is null) return;
        await using (var stream = await file.OpenWriteAsync())
        await using (var writer = new StreamWriter(stream))
            await writer.WriteAsync(ToolchainConfigJson);
        ToolchainConfigStatus = $"Toolchain config exported to {file.Name}.";
        StatusMessage = ToolchainConfigStatus;
    }

    [RelayCommand] private async Task ImportToolchainConfigAsync()
    {
        // The picked file's text goes into the editor; Save writes it to the project.
        var file = await DialogService.Instance.PickOpenFileAsync("Import toolchain configuration");
        if (file is null) return;
        await using (var stream = await file.OpenReadAsync())
        using (var reader = new StreamReader(stream))
            ToolchainConfigJson = await reader.ReadToEndAsync();
        ToolchainConfigProblems.Clear();
        ToolchainConfigStatus = $"Toolchain config imported from {file.Name}. Save writes it to the project.";
        StatusMessage = ToolchainConfigStatus;
    }

    // ── Run Output (v0.142) ────────────────────────────────────────────────────

    [RelayCommand] private void DetectRunProfile()
    {
        LoadRunProfiles();
        StatusMessage = RunStatusText;
    }

    [RelayCommand] private async Task RunProgramAsync()
    {
        // Detects the program first when nothing has been detected yet.
        if (DetectedRunProfile is null)
            LoadRunProfiles();

        var profile = DetectedRunProfile;
        if (profile is null)
        {
            StatusMessage = "No runnable program profile detected yet.";
            return;
        }

        // An empty or null arguments box falls back to the profile's own arguments; any non-empty
        // text overrides them.
        var target = profile.Program;
        var args = RunArguments is { Length: > 0 } ? RunArgumentParser.Parse(RunArguments) : profile.Arguments;

        // Every line of the result replaces the previous run's lines, so the panel shows only the
        // latest run.
        var result = await RunProcessAsync(target, args, profile.WorkingDirectory);

        // Update VM collections
        RunOutput.Clear();
        foreach (var entry in result.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
            RunOutput.Add(entry);

        // The first URL the program printed takes precedence over the exit code in the title.
        var discoveredUrl = System.Text.RegularExpressions.Regex.Match(result.Output, @"https?://\S+");
        RunStatusText = discoveredUrl.Success
            ? $"Discovered URL: {discoveredUrl.Value}"
            : $"Exited with code {result.ExitCode}.";
        StatusMessage = result.Succeeded
            ? $"Run completed in {result.Duration.TotalMilliseconds:0} ms."
            : $"Run failed (exit {result.ExitCode}).";
    }

    // ── Build Studio (v0.143) ──────────────────────────────────────────────────

    [RelayCommand] private void DetectBuildProfile()
    {
        LoadBuildProfiles();
        StatusMessage = BuildStatusText;
    }

    [RelayCommand] private async Task BuildWorkspaceAsync()
    {
        var projectPath = Workspace?.RootPath;
        if (DetectedBuildProfile is null)
            LoadBuildProfiles();

        var profile = DetectedBuildProfile;
        if (profile is null)
        {
            StatusMessage = "No runnable build profile detected yet.";
            return;
        }

        // A null path means the profile has no executable to launch, so nothing is started.
        var executablePath = ExecutableLocator.Find(profile.Command);
        if (executablePath is null)
        {
            StatusMessage = "Build profile is not runnable or its executable could not be found.";
            return;
        }

        // The profile's arguments name the project's files relative to its root, where it runs.
        var workingDirectory = Path.GetFullPath(projectPath!);
        var result = await RunProcessAsync(executablePath, profile.Arguments, workingDirectory);
        LastBuildResult = result;

        BuildOutput.Clear();
        // Blank output is skipped. Trailing newlines are trimmed so the entry does not end with
        // empty lines.
        if (!string.IsNullOrWhiteSpace(result.Output))
            BuildOutput.Add(result.Output.TrimEnd());

        var buildSummary = $"Build/run completed with exit {result.ExitCode}.";
        BuildStatusText = $"{profile.Name}: {buildSummary}";
        StatusMessage = result.Succeeded ? BuildStatusText : $"Build failed: {buildSummary}";
    }

    // ── Test Explorer ──────────────────────────────────────────────────────

    [RelayCommand] private void DetectTestFramework()
    {
        // The workspace root is tried first; when it is blank, the selected file's folder is used
        // instead.
        var projectPath = Workspace?.RootPath;
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            var file = SelectedTab;
            if (file is not null) projectPath = Path.GetDirectoryName(file.FilePath);
        }

        // Without any path, the framework already detected is kept instead of detecting again.
        DetectedTestFramework = !string.IsNullOrWhiteSpace(projectPath)
            ? _testRunner.DetectFramework(projectPath)
            : DetectedTestFramework;
    }

    [RelayCommand] private async Task RunTestsAsync()
    {
        var projectPath = Workspace?.RootPath;
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            var file = SelectedTab;
            if (file is not null) projectPath = Path.GetDirectoryName(file.FilePath);
        }
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            StatusMessage = "Open a workspace before running tests.";
            return;
        }

        StatusMessage = $"Running {DetectedTestFramework?.Name ?? "auto-detected"} tests…";
        var framework = DetectedTestFramework ?? _testRunner.DetectFramework(projectPath);
        if (framework is null)
        {
            StatusMessage = "No test framework detected.";
            return;
        }

        IsRunningTests = true;
        var report = await _testRunner.RunAsync(projectPath, framework);

        TestSummary = report;
        TestResults = new ObservableCollection<TestCaseResult>(report.Results);
        IsRunningTests = false;
        StatusMessage = report.Failed == 0 && report.ExitCode == 0
            ? $"All {report.Passed} tests passed."
            : $"{report.Failed} of {report.Results.Count} tests failed.";
    }

    [RelayCommand] private async Task GoToTestResultAsync(TestCaseResult? item)
    {
        if (item is null || string.IsNullOrWhiteSpace(item.FilePath)) return;
        var filePath = item.FilePath!;

        var file = OpenTabs.FirstOrDefault(f =>
            string.Equals(f.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        file ??= OpenTab(filePath);
        SelectedTab = file;
        ActiveMainView = MainViewMode.EditorAndChat;

        // Results without a line number (0) are reported at line 1.
        var line = item.Line > 0 ? item.Line : 1;
        file.CaretLine = line;
        StatusMessage = $"Opened {Path.GetFileName(filePath)}:{line} for '{item.Name}'.";
    }

    [RelayCommand] private void ClearTestResults()
    {
        TestSummary = new TestRunSummary();
        TestResults.Clear();
        IsRunningTests = false;
        StatusMessage = "Test results cleared.";
    }

    [RelayCommand] private async Task DetectContainersAsync()
    {
        // The ?? operator only replaces null. An empty workspace root is kept and passed on as it
        // is.
        var workspacePath = Workspace?.RootPath
            ?? Directory.GetCurrentDirectory();
        try
        {
            ContainerRuntimes = new ObservableCollection<ContainerRuntime>(await _devContainers.DetectRuntimesAsync());
            var engine = ContainerRuntimes.FirstOrDefault(runtime => runtime.IsReady);
            DevContainer = _devContainers.FindDefinition(workspacePath);
            var detectionError = engine is null ? "No container engine is running." : null;

            IReadOnlyList<LiveContainer> containers = engine is null ? [] : await _devContainers.ListContainersAsync(engine);
            LiveContainers.Clear();
            foreach (var container in containers)
            {
                LiveContainers.Add(container);
                // Containers already tracked keep their current state across a refresh; only new
                // ids start as "idle". Ids for containers that have gone stay in the dictionary.
                if (!LiveContainerStates.ContainsKey(container.Id))
                    LiveContainerStates[container.Id] = "idle";
            }

            StatusMessage = detectionError
                ?? $"Container engine: {engine!.Name}, live containers: {LiveContainers.Count}.";
        }
        catch (Exception ex)
        {
            ContainerRuntimes = [];
            StatusMessage = $"Container detection failed: {ex.Message}";
        }
    }

    [RelayCommand] private async Task StartDevContainerAsync()
    {
        // The workspace's dev container starts, found first if detection has not run; its build
        // and start output goes to the dev container log.
        var engine = await ContainerRuntimeAsync();
        var workspacePath = Workspace?.RootPath ?? Directory.GetCurrentDirectory();
        DevContainer ??= _devContainers.FindDefinition(workspacePath);
        var started = engine is not null && DevContainer is not null && await _devContainers.StartAsync(
            DevContainer, workspacePath, engine, new Progress<string>(line => DevContainerLogText += line + Environment.NewLine));
        // The cards are read again, as the cards' own Start and Stop do.
        await RefreshContainersCommand.ExecuteAsync(null);
        StatusMessage = started
            ? "Dev container started."
            : "Dev container start failed.";
        ContainerActionStatus = "lorlato.devcontainer";
    }

    [RelayCommand] private async Task StopDevContainerAsync()
    {
        var engine = await ContainerRuntimeAsync();
        var stopped = engine is not null && DevContainer is not null && await _devContainers.StopAsync(DevContainer, engine);
        await RefreshContainersCommand.ExecuteAsync(null);
        StatusMessage = stopped
            ? "Dev container stopped."
            : "Dev container stop failed.";
    }

    [RelayCommand] private async Task RunInContainerAsync()
    {
        if (SelectedTab is null)
        {
            StatusMessage = "Open a file before running in container.";
            return;
        }
        var engine = await ContainerRuntimeAsync();
        if (engine is null || DevContainer is not { IsRunning: true })
        {
            StatusMessage = "Start the dev container before running in it.";
            return;
        }
        // The selected file runs in the dev container's workspace folder, where the workspace is
        // mounted.
        var target = Path.GetRelativePath(Workspace?.RootPath ?? Directory.GetCurrentDirectory(), SelectedTab.FilePath);
        ContainerExecOutput = await _devContainers.ExecAsync(DevContainer, engine, "./" + target);
        StatusMessage = ContainerExecOutput;
        if (!string.IsNullOrWhiteSpace(DevContainer.ContainerId))
            ContainerActionStatus = DevContainer.ContainerId;
    }

    [RelayCommand] private async Task RefreshContainersAsync()
    {
        var engine = await ContainerRuntimeAsync();
        IReadOnlyList<LiveContainer> containers = engine is null ? [] : await _devContainers.ListContainersAsync(engine);
        LiveContainers.Clear();
        foreach (var container in containers)
        {
            LiveContainers.Add(container);
            if (!LiveContainerStates.ContainsKey(container.Id))
                LiveContainerStates[container.Id] = "idle";
        }
        ContainerActionStatus = engine is null ? "No container engine is running." : $"Found {LiveContainers.Count} containers.";
        StatusMessage = ContainerActionStatus;
    }

    [RelayCommand] private async Task StartLiveContainerAsync(LiveContainer? container)
    {
        if (container is null) return;
        // The state is set before the await so the view shows a transitional state while the call
        // runs. Success shows "running" (or "stopped" for stop).
        LiveContainerStates[container.Id] = "starting";
        var engine = await ContainerRuntimeAsync();
        var success = engine is not null && await _devContainers.StartContainerAsync(engine, container.Id);
        // The cards are read again so they show the engine's new state and status.
        await RefreshContainersCommand.ExecuteAsync(null);
        LiveContainerStates[container.Id] = success ? "running" : "failed";
        ContainerActionStatus = $"Start {container.Id}: {LiveContainerStates[container.Id]}";
        StatusMessage = ContainerActionStatus;
    }

    [RelayCommand] private async Task StopLiveContainerAsync(LiveContainer? container)
    {
        if (container is null) return;
        LiveContainerStates[container.Id] = "stopping";
        var engine = await ContainerRuntimeAsync();
        var success = engine is not null && await _devContainers.StopContainerAsync(engine, container.Id);
        await RefreshContainersCommand.ExecuteAsync(null);
        LiveContainerStates[container.Id] = success ? "stopped" : "failed";
        ContainerActionStatus = $"Stop {container.Id}: {LiveContainerStates[container.Id]}";
        StatusMessage = ContainerActionStatus;
    }

    [RelayCommand] private async Task RemoveLiveContainerAsync(LiveContainer? container)
    {
        if (container is null) return;
        LiveContainerStates[container.Id] = "removing";
        var engine = await ContainerRuntimeAsync();
        if (engine is not null && await _devContainers.RemoveContainerAsync(engine, container.Id))
        {
            // The entry and its state are removed only on success; on failure they stay, marked
            // "failed".
            LiveContainers.Remove(container);
            LiveContainerStates.Remove(container.Id);
            ContainerActionStatus = $"Removed {container.Id}.";
        }
        else
        {
            LiveContainerStates[container.Id] = "failed";
            ContainerActionStatus = $"Remove {container.Id} failed.";
        }
        StatusMessage = ContainerActionStatus;
    }

    [RelayCommand] private async Task CreateContainerAsync()
    {
        var image = NewContainerImage.Trim();
        if (string.IsNullOrWhiteSpace(image))
        {
            ContainerActionStatus = "Container image is required.";
            StatusMessage = ContainerActionStatus;
            return;
        }

        var workspaceMount = (DevContainer?.WorkspaceFolder ?? string.Empty).Trim();
        // A blank mount falls back to "/workspace", which is also passed to the container as
        // WORKSPACE_MOUNT.
        if (string.IsNullOrWhiteSpace(workspaceMount))
            workspaceMount = "/workspace";

        // The working directory is the workspace root, else the current directory.
        var workingDirectory = Workspace?.RootPath
            ?? Directory.GetCurrentDirectory();

        var environment = new Dictionary<string, string>
        {
            ["HOST_WORKSPACE"] = Path.GetFullPath(workingDirectory),
            ["WORKSPACE_MOUNT"] = workspaceMount
        };

        // The container is created, then started.
        var engine = await ContainerRuntimeAsync();
        string? containerId = null, message = engine is null ? "No container engine is running." : null;
        var success = false;
        try
        {
            containerId = engine is null ? null : await _devContainers.CreateContainerAsync(engine, image, NewContainerName.Trim(), [], environment, NewContainerCommand);
            success = containerId is not null && await _devContainers.StartContainerAsync(engine!, containerId);
        }
        catch (InvalidOperationException ex)
        {
            message = ex.Message;
        }
        ContainerActionStatus = message ?? (success
            ? $"Container {containerId} created."
            : "Container creation failed.");
        StatusMessage = ContainerActionStatus;

        // The list is refreshed even after a reported failure if an id came back, because a
        // container may exist anyway.
        if (success || !string.IsNullOrWhiteSpace(containerId))
            await RefreshContainersCommand.ExecuteAsync(null);
    }

    /// <summary>
    /// Returns null on any non-success status. The JSON uses camelCase property names.
    /// </summary>
    private static async Task<T?> TryGetJsonAsync<T>(System.Net.Http.HttpClient http, string url) where T : class
    {
        var response = await http.GetAsync(url);
        if (!response.IsSuccessStatusCode) return null;
        var json = await response.Content.ReadAsStringAsync();
        return System.Text.Json.JsonSerializer.Deserialize<T>(json,
            new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });
    }

    [RelayCommand] private async Task ShowContainerLogsAsync(LiveContainer? container)
    {
        if (container is null) return;
        LiveContainerStates[container.Id] = "loading-logs";
        var engine = await ContainerRuntimeAsync();
        var logs = engine is null ? null : await _devContainers.GetContainerLogsAsync(engine, container.Id, 200);
        // Without an engine the state records the failure.
        LiveContainerStates[container.Id] = logs is not null ? "idle" : "logs-failed";
        ContainerDetailText = logs ?? "No container engine is running.";
        ContainerActionStatus = $"Logs for {container.Id}";
        StatusMessage = ContainerActionStatus;

        if (engine is not null && DevContainer is { IsRunning: true })
        {
            // When the dev container's log is empty, the dev container log mirrors the detail
            // text gathered above.
            var fetchedLogs = await _devContainers.GetContainerLogsAsync(engine, DevContainer.ContainerId, 200);
            DevContainerLogText = string.IsNullOrWhiteSpace(fetchedLogs) ? ContainerDetailText : fetchedLogs;
        }
    }

    [RelayCommand] private async Task OpenContainerShellAsync(LiveContainer? container)
    {
        if (container is null) return;
        LiveContainerStates[container.Id] = "shelled";
        ContainerActionStatus = $"Shell: {container.Id}";
        StatusMessage = ContainerActionStatus;

        // The exec runs only when a command has been entered; on success the state records it.
        var engine = await ContainerRuntimeAsync();
        if (engine is not null && !string.IsNullOrWhiteSpace(ContainerShellCommand))
        {
            ContainerDetailText = await _devContainers.ExecInContainerAsync(engine, container.Id, ContainerShellCommand);
            LiveContainerStates[container.Id] = "shell";
        }
    }

    private static string? QuoteShellCommand(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var trimmed = value.Trim();
        // Inputs shorter than 6 characters with no space, dash, underscore or tab pass through
        // bare. Everything else is wrapped in single quotes, and each inner quote closes the
        // quoting, adds an escaped quote and reopens it. For example, "ls" stays ls, "git status"
        // becomes 'git status', and "echo it's" becomes 'echo it'\''s'. Blank input yields null.
        if (trimmed.IndexOfAny(new[] { ' ', '-', '_', '\t' }) == -1 && trimmed.Length < 6)
        {
            return trimmed;
        }
        return $"'{trimmed.Replace("'", "'\\''")}'";
    }

    [RelayCommand] private async Task RunContainerShellCommandAsync()
    {
        if (string.IsNullOrWhiteSpace(ContainerShellCommand))
        {
            StatusMessage = "Enter a shell command before running it in a container.";
            return;
        }

        var engine = await ContainerRuntimeAsync();
        if (engine is null || DevContainer is not { IsRunning: true })
        {
            ContainerDetailText = "No dev container is running. Start the dev container first.";
            StatusMessage = ContainerDetailText;
            return;
        }

        // The command runs in the dev container's workspace folder, not in a selected container.
        var output = await _devContainers.ExecAsync(DevContainer, engine, ContainerShellCommand);

        ContainerDetailText = output.Length > 0 ? output : "(no output)";
        StatusMessage = $"Shell exec: {output}";
    }

    [RelayCommand] private void CloseContainerDetail()
    {
        ContainerDetailText = string.Empty;
        if (SelectedContainer is not null)
            LiveContainerStates[SelectedContainer.Id] = "idle";
        StatusMessage = "Container detail closed.";
    }

    [RelayCommand] private void LoadWidgetPackages()
    {
        var allWidgets = _widgetSdk.Packages;
        WidgetPackages.Clear();
        foreach (var d in allWidgets)
        {
            var bundleDir = d.BundleDirectory;
            WidgetPackages.Add(new WidgetPackage
            {
                Id = d.Id,
                Type = d.Type,
                WidgetKind = d.WidgetKind,
                DisplayName = d.DisplayName,
                Description = d.Description,
                Version = d.Version,
                Properties = d.Properties,
                IsInstalled = true,
                BundlePath = d.BundlePath,
                BundleDirectory = bundleDir
            });
        }
        if (Directory.Exists(WidgetRegistryDirectory))
        {
            var registryWidgets = Directory.EnumerateFiles(WidgetRegistryDirectory, "*.axwidget").Select(LoadOfferedWidgetPackage).OfType<WidgetPackage>();
            AvailableWidgetRegistryPackages.Clear();
            foreach (var d in registryWidgets)
            {
                var bundleDir = d.BundleDirectory;
                AvailableWidgetRegistryPackages.Add(new WidgetPackage
                {
                    Id = d.Id,
                    Type = d.Type,
                    WidgetKind = d.WidgetKind,
                    DisplayName = d.DisplayName,
                    Description = d.Description,
                    Version = d.Version,
                    Properties = d.Properties,
                    IsInstalled = false,
                    HasErrors = !_widgetSdk.Validate(d).IsValid,
                    BundlePath = d.BundlePath,
                    BundleDirectory = bundleDir
                });
            }
        }
    }

    /// <summary>An offered package, or null when the file is no package: that is logged, as Load .axwidget… logs it.</summary>
    private WidgetPackage? LoadOfferedWidgetPackage(string path)
    {
        try
        {
            return _widgetSdk.LoadPackage(path);
        }
        catch (Exception ex) when (ex is InvalidDataException or System.Text.Json.JsonException)
        {
            SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [SDK ERROR] Could not load the widget package {Path.GetFileName(path)}: {ex.Message}\n";
            return null;
        }
    }

    [RelayCommand] private void InstallWidgetPackage(WidgetPackage? item)
    {
        if (item is null) return;
        item.IsInstalling = true;
        var bundleDir = item.BundlePath;
        if (!File.Exists(bundleDir))
        {
            item.IsInstalled = false;
            item.IsInstalling = false;
            StatusMessage = $"{item.DisplayName} bundle not found.";
            return;
        }
        // The widget SDK unpacks the package into its widgets folder and registers its widget.
        var package = _widgetSdk.LoadPackage(bundleDir);
        var result = _widgetSdk.Install(package);
        var copiedDir = package.BundleDirectory;
        // The item is marked installed only when the package validated and installed.
        item.IsInstalled = result.IsValid;
        item.IsInstalling = false;
        if (result.IsValid) LoadWidgetPackages();
        RefreshWidgetPalette();
        StatusMessage = result.IsValid
            ? $"{item.DisplayName} installed at {copiedDir}."
            : $"{item.DisplayName} was not installed: {string.Join("; ", result.Errors)}";
    }

    [RelayCommand] private void UninstallWidgetPackage(WidgetPackage? item)
    {
        if (item is null) return;
        item.IsInstalled = false;
        // The widget SDK removes the widget from the catalog and deletes its unpacked files.
        _widgetSdk.Uninstall(item);
        WidgetPackages.Remove(item);
        RefreshWidgetPalette();
        StatusMessage = $"{item.DisplayName} uninstalled.";
    }

    [RelayCommand] private void ToggleWidgetSdkPanel()
    {
        IsWidgetSdkPanelOpen = !IsWidgetSdkPanelOpen;
        // The list is reloaded each time the panel opens, so it reflects the current state.
        if (IsWidgetSdkPanelOpen)
            LoadWidgetPackages();
    }

    [RelayCommand] private async Task RequestRenameAsync()
    {
        var filePath = SelectedProjectItems.FirstOrDefault()?.FullPath ?? SelectedTab?.FilePath;
        if (filePath is null) return;
        var name = await DialogService.Instance.RequestInputAsync("Rename", "New name:", Path.GetFileName(filePath));
        // A null name means the dialog was cancelled. An unchanged name is ignored as well.
        if (name is not null && !string.IsNullOrWhiteSpace(name) && name != Path.GetFileName(filePath))
            await RenameFileAsync(filePath, name);
    }
}
