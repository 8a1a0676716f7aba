using System;
using System.Collections.Generic;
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
using Lorlato.App.Editor;
using Lorlato.App.Git;
using Lorlato.App.Terminal;
using Lorlato.Client;
using Lorlato.Core.Analysis;
using Lorlato.Core.Build;
using Lorlato.Core.Container;
using Lorlato.Core.Debug;
using Lorlato.Core.Lsp;
using Lorlato.Core.Models;
using Lorlato.Core.Services;
using Lorlato.Core.Testing;
using Lorlato.Infrastructure.Container;
using Lorlato.Infrastructure.Extensions;
using Lorlato.Infrastructure.Git;
using Lorlato.Infrastructure.OAI;
using Lorlato.Widget.Sdk.Tools;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
    // ── LSP problems (v0.121) ──────────────────────────────────────────────

    [RelayCommand] private async Task GoToProblemAsync(LspDiagnostic? diagnostic)
    {
        if (diagnostic is null || string.IsNullOrWhiteSpace(diagnostic.Uri)) return;
        var filePath = UriToFilePath(diagnostic.Uri);
        if (filePath is null) return;
        var file = EditorFiles.FirstOrDefault(candidate =>
            string.Equals(candidate.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        // Reuses an already-open file (paths compared case-insensitively) and opens the file only
        // when it is not already open.
        file ??= await OpenTextFileAsync(filePath);
        SelectedFile = file;
        StatusMessage = $"Opened {Path.GetFileName(filePath)}:{diagnostic.StartLine}:{diagnostic.StartColumn}.";
    }

    [RelayCommand] private void ClearProblems()
    {
        LspDiagnostics.Clear();
        LspDiagnosticSummary = "Problems cleared.";
    }

    // ── LSP autocomplete (v0.122) ──────────────────────────────────────────

    [RelayCommand] private async Task RequestCompletionsAsync()
    {
        if (EditorFiles.FirstOrDefault(candidate => string.Equals(candidate.FilePath, CompletionFilePath, StringComparison.OrdinalIgnoreCase)) is NativeTextEditorDocument document)
        {
            var len = WordBoundaryStart(CompletionContent);
            await LoadCompletionsAsync(CompletionFilePath!, CompletionContent![..len]);
            return;
        }

        await LoadCompletionsAsync(CompletionFilePath ?? "untitled.cs", CompletionContent ?? string.Empty);
    }

    [RelayCommand] private void AcceptCompletion(LspCompletionItem? item)
    {
        if (item is null || SelectedFile is null) return;
        var content = SelectedFile.Content;
        var len = WordBoundaryStart(content);
        SelectedFile.Content = content[..len] + item.InsertedText;
        ActiveCompletions.Clear();
        LspCompletionSummary = "Completion accepted.";
    }

    [RelayCommand] private void CompletionSelectNext()
    {
        if (SelectedCompletion is null || CompletionIndex < 0) return;
        // Wraps from the last item back to the first: index 4 of 5 becomes (4 + 1) % 5 = 0. A
        // negative index is rejected above, so the step always starts from a valid position.
        var next = (CompletionIndex + 1) % ActiveCompletions.Count;
        CompletionIndex = next;
        SelectedCompletion = ActiveCompletions[next];
    }

    [RelayCommand] private void CompletionSelectPrevious()
    {
        if (SelectedCompletion is null || CompletionIndex < 0) return;
        // Adding Count before the modulo keeps the result non-negative: index 0 of 5 becomes (0 -
        // 1 + 5) % 5 = 4, the last item. The % operator alone would give -1.
        var prev = (CompletionIndex - 1 + ActiveCompletions.Count) % ActiveCompletions.Count;
        CompletionIndex = prev;
        SelectedCompletion = ActiveCompletions[prev];
    }

    [RelayCommand] private void CloseCompletionPopup()
    {
        ActiveCompletions.Clear();
        LspCompletionSummary = "Completion dismissed.";
    }

    // ── LSP go-to-definition + find-references (v0.123) ────────────────────

    [RelayCommand] private async Task GoToDefinitionAsync()
    {
        if (SelectedFile is null) return;
        var projectPath = SolutionManager.Solution?.ProjectPath ?? WorkspacePath;
        await LoadDefinitionLocationsAsync(SelectedFile.FilePath, SelectedFile.Content, projectPath);
        if (DefinitionLocations.Count == 0)
        {
            StatusMessage = "No definition found.";
            return;
        }

        var loc = DefinitionLocations[0];
        var filePath = UriToFilePath(loc.Uri);
        if (filePath is null) return;
        var file = EditorFiles.FirstOrDefault(f =>
            string.Equals(f.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        // This only records whether the target is already open. Files already open skip the
        // workspace and SystemGuard check; only files that still need opening are checked.
        Func<UnsavedFile?, bool>? openAction = file is not null ? uf => uf == file : null;
        if (openAction is null)
        {
            // A separator is appended so a sibling folder that shares a prefix does not pass. With
            // "/a/proj/", the path "/a/project2/x.cs" is rejected. If no project path is set, the
            // prefix is empty and every path passes this test, so only SystemGuard decides.
            var projectPrefix = IDEExecutionContext.ProjectPath is null
                ? string.Empty
                : Path.GetFullPath(IDEExecutionContext.ProjectPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(filePath).StartsWith(projectPrefix, StringComparison.OrdinalIgnoreCase)
                || !SystemGuard.IsFileAllowed(filePath))
            {
                StatusMessage = $"Definition is outside the allowed workspace: {filePath}";
                return;
            }
            file = await OpenTextFileAsync(filePath);
        }
        SelectedFile = file;
        StatusMessage = $"Definition: {Path.GetFileName(filePath)}:{loc.StartLine}:{loc.StartColumn}";
    }

    [RelayCommand] private async Task FindReferencesAsync()
    {
        if (SelectedFile is null) return;
        await LoadReferenceLocationsAsync(SelectedFile.FilePath, SelectedFile.Content, IncludeDeclarationInReferences);
    }

    [RelayCommand] private async Task GoToReferenceAsync(LspLocation? loc)
    {
        if (loc is null) return;
        var filePath = UriToFilePath(loc.Uri);
        if (filePath is null) return;
        var file = EditorFiles.FirstOrDefault(f =>
            string.Equals(f.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        file ??= await OpenTextFileAsync(filePath);
        SelectedFile = file;
        StatusMessage = $"Reference: {Path.GetFileName(filePath)}:{loc.StartLine}:{loc.StartColumn}";
    }

    [RelayCommand] private void CloseReferencesPanel()
    {
        ShowReferencesPanel = false;
        ReferenceLocations.Clear();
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
        if (SelectedFile is null)
        {
            StatusMessage = "Open a source file before debugging.";
            return;
        }
        // The breakpoints are copied before the collection is cleared, so the new session still
        // receives them in its start request.
        var breakpoints = DebugBreakpoints.ToList();
        DebugSessions.Clear();
        DebugBreakpoints.Clear();
        DebugStackFrames.Clear();
        DebugScopes.Clear();
        DebugVariables.Clear();
        DebugConsoleText = string.Empty;
        DebugSummary = "Debugger initializing.";
        await LoadDebugAdapterCapabilitiesAsync();

        var sessionId = await GetClient().StartDebugSessionAsync(new StartDebugSessionRequest
        {
            WorkspacePath = WorkspacePath,
            ProjectPath = SolutionManager.Solution?.ProjectPath,
            Language = Language,
            AdapterCapabilities = DebugAdapterCapabilities.Split([Environment.NewLine, "\n"], StringSplitOptions.RemoveEmptyEntries).Select(item => item.Trim()).Where(item => item.Length > 0).ToList(),
            Program = SelectedFile.FilePath,
            Breakpoints = breakpoints
        }, CancellationToken.None);

        await LoadDebugSessionsAsync();
        // The session list is reloaded first and then matched by the returned id. If no match is
        // found, the stack and scopes stay empty.
        var session = DebugSessions.FirstOrDefault(item => item.SessionId == sessionId);
        if (session is not null)
        {
            await LoadDebugStackAsync(session.SessionId);
            var firstFrame = DebugStackFrames.FirstOrDefault();
            if (firstFrame is not null)
                await LoadDebugScopesAsync(firstFrame.Id);
        }
        StatusMessage = DebugSummary;
    }

    [RelayCommand] private async Task StopDebuggingAsync()
    {
        var session = SelectedDebugSession ?? DebugSessions.FirstOrDefault();
        if (session is null) return;
        var result = await GetClient().StopDebugSessionAsync(session.SessionId);
        DebugSummary = result.Error ?? result.Message;
        DebugStackFrames.Clear();
        DebugScopes.Clear();
        DebugVariables.Clear();
        await LoadDebugSessionsAsync();
        StatusMessage = DebugSummary;
    }

    [RelayCommand] private async Task DebugContinueAsync()
    {
        var session = SelectedDebugSession ?? DebugSessions.FirstOrDefault();
        if (session is null) return;
        var result = await GetClient().ControlDebugSessionAsync(session.SessionId, "continue");
        DebugSummary = result.Error ?? result.Message;
        // After "continue" the old frames no longer describe the paused state, so they are cleared
        // rather than reloaded.
        DebugStackFrames.Clear();
        DebugScopes.Clear();
        DebugVariables.Clear();
        await LoadDebugSessionsAsync();
        StatusMessage = DebugSummary;
    }

    [RelayCommand] private async Task DebugStepOverAsync()
    {
        var session = SelectedDebugSession ?? DebugSessions.FirstOrDefault();
        if (session is null) return;
        var result = await GetClient().ControlDebugSessionAsync(session.SessionId, "stepOver");
        DebugSummary = result.Error ?? result.Message;
        await LoadDebugSessionsAsync();
        // Step commands reload the stack so the top frame and its scopes show the new stop
        // position.
        await LoadDebugStackAsync(session.SessionId);
        var firstFrame = DebugStackFrames.FirstOrDefault();
        if (firstFrame is not null) await LoadDebugScopesAsync(firstFrame.Id);
        StatusMessage = DebugSummary;
    }

    [RelayCommand] private async Task DebugStepIntoAsync()
    {
        var session = SelectedDebugSession ?? DebugSessions.FirstOrDefault();
        if (session is null) return;
        var result = await GetClient().ControlDebugSessionAsync(session.SessionId, "stepInto");
        DebugSummary = result.Error ?? result.Message;
        await LoadDebugSessionsAsync();
        await LoadDebugStackAsync(session.SessionId);
        var firstFrame = DebugStackFrames.FirstOrDefault();
        if (firstFrame is not null) await LoadDebugScopesAsync(firstFrame.Id);
        StatusMessage = DebugSummary;
    }

    [RelayCommand] private async Task DebugStepOutAsync()
    {
        var session = SelectedDebugSession ?? DebugSessions.FirstOrDefault();
        if (session is null) return;
        var result = await GetClient().ControlDebugSessionAsync(session.SessionId, "stepOut");
        DebugSummary = result.Error ?? result.Message;
        await LoadDebugSessionsAsync();
        await LoadDebugStackAsync(session.SessionId);
        var firstFrame = DebugStackFrames.FirstOrDefault();
        if (firstFrame is not null) await LoadDebugScopesAsync(firstFrame.Id);
        StatusMessage = DebugSummary;
    }

    [RelayCommand] private async Task DebugPauseAsync()
    {
        var session = SelectedDebugSession ?? DebugSessions.FirstOrDefault();
        if (session is null) return;
        var result = await GetClient().ControlDebugSessionAsync(session.SessionId, "pause");
        DebugSummary = result.Error ?? result.Message;
        await LoadDebugSessionsAsync();
        await LoadDebugStackAsync(session.SessionId);
        StatusMessage = DebugSummary;
    }

    [RelayCommand] private async Task ToggleBreakpointAsync()
    {
        if (SelectedFile is null) return;
        // The line is always 1, so toggling on the same file alternates between creating and
        // deleting the same breakpoint.
        var line = 1;
        var existing = DebugBreakpoints.FirstOrDefault(b =>
            string.Equals(b.FilePath, SelectedFile.FilePath, StringComparison.OrdinalIgnoreCase) && b.Line == line);
        if (existing is not null)
        {
            await GetClient().DeleteDebugBreakpointAsync(existing.Id);
        }
        else
        {
            var request = new { filePath = SelectedFile.FilePath, line, condition = DebugBreakpointCondition, hitCondition = DebugBreakpointHitCondition };
            var json = System.Text.Json.JsonSerializer.Serialize(request);
            await GetClient().CreateDebugBreakpointAsync(json);
        }
        // The breakpoint list is reloaded from the server, so both branches of the toggle show the
        // server's state.
        await LoadDebugBreakpointsAsync(DebugSessions.FirstOrDefault()?.SessionId);
        StatusMessage = $"Breakpoint toggled at {Path.GetFileName(SelectedFile.FilePath)}:{line}";
    }

    [RelayCommand] private void ClearBreakpoints()
    {
        // ToList takes a snapshot. The delete calls are started without being awaited, and the
        // local collection is cleared at once without waiting for them to finish.
        foreach (var bp in DebugBreakpoints.ToList())
            _ = GetClient().DeleteDebugBreakpointAsync(bp.Id);
        DebugBreakpoints.Clear();
        StatusMessage = "All breakpoints cleared.";
    }

    // ── Build Doctor + Toolchain Setup (v0.141) ────────────────────────────────

    [RelayCommand] private void LoadToolchainConfig()
    {
        var projectPath = SolutionManager.Solution?.ProjectPath ?? WorkspacePath;
        var profile = ToolchainConfigService.Instance.LoadProfile(projectPath);
        if (profile is null)
        {
            ToolchainConfigJson = ToolchainConfigService.ExampleJson;
            ToolchainConfigErrors.Clear();
            ToolchainConfigWarnings.Clear();
            ToolchainConfigSummary = "No project.lorlato.toolchains.json found. Insert an example to get started.";
            StatusMessage = ToolchainConfigSummary;
            return;
        }
        ToolchainConfigJson = System.Text.Json.JsonSerializer.Serialize(profile, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
        ToolchainConfigErrors.Clear();
        ToolchainConfigWarnings.Clear();
        ToolchainConfigSummary = "Toolchain config loaded.";
        StatusMessage = ToolchainConfigSummary;
    }

    [RelayCommand] private void SaveToolchainConfig()
    {
        var projectPath = SolutionManager.Solution?.ProjectPath ?? WorkspacePath;
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            ToolchainConfigSummary = "Open a project before saving toolchain configuration.";
            StatusMessage = ToolchainConfigSummary;
            return;
        }

        try
        {
            var profile = ToolchainConfigService.Instance.ParseProfile(ToolchainConfigJson ?? ToolchainConfigService.ExampleJson);
            ToolchainConfigService.Instance.SaveProfile(projectPath, profile);
            ToolchainConfigJson = System.Text.Json.JsonSerializer.Serialize(profile, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
            ToolchainConfigErrors.Clear();
            ToolchainConfigWarnings.Clear();
            ToolchainConfigSummary = $"Toolchain config saved to {projectPath}/{ToolchainConfigService.ConfigFileName}";
        }
        catch (Exception ex)
        {
            ToolchainConfigErrors.Clear();
            ToolchainConfigErrors.Add(ex.Message);
            ToolchainConfigSummary = $"Save failed: {ex.Message}";
        }
        StatusMessage = ToolchainConfigSummary;
    }

    [RelayCommand] private void InsertToolchainConfigExample()
    {
        ToolchainConfigJson = ToolchainConfigService.ExampleJson;
        ToolchainConfigErrors.Clear();
        ToolchainConfigWarnings.Clear();
        ToolchainConfigSummary = "Example toolchain configuration inserted.";
        StatusMessage = ToolchainConfigSummary;
    }

    [RelayCommand] private Task ExportToolchainConfigAsync()
    {
        ToolchainExportSummary = "Export requires a Tauri window. Use the v0.147 desktop app to export.";
        StatusMessage = ToolchainExportSummary;
        return Task.CompletedTask;
    }

    [RelayCommand] private Task ImportToolchainConfigAsync()
    {
        ToolchainExportSummary = "Import requires a Tauri window. Use the v0.147 desktop app to import.";
        StatusMessage = ToolchainExportSummary;
        return Task.CompletedTask;
    }

    // ── Run Output (v0.142) ────────────────────────────────────────────────────

    [RelayCommand] private void DetectRunProfile()
    {
        var projectPath = SolutionManager.Solution?.ProjectPath ?? WorkspacePath;
        if (SolutionManager.Solution is null)
            SolutionManager.OpenOrCreateWorkspace(projectPath);
        LoadRunProfiles();
        StatusMessage = RunOutputTitle;
    }

    [RelayCommand] private async Task RunProgramAsync()
    {
        var projectPath = SolutionManager.Solution?.ProjectPath ?? WorkspacePath;
        if (SolutionManager.Solution is null)
        {
            SolutionManager.OpenOrCreateWorkspace(projectPath);
            LoadRunProfiles();
            // Waits 100 ms after opening the workspace before checking whether any run profiles
            // were found. A later detection is not waited for.
            await Task.Delay(100);
            if (AvailableRunProfiles.Count == 0)
            {
                StatusMessage = "No runnable program profile detected yet.";
                return;
            }
        }

        var profile = SelectedRunProfile ?? AvailableRunProfiles.FirstOrDefault();
        if (profile is null)
        {
            StatusMessage = "No runnable program profile detected yet.";
            return;
        }

        // An empty or null text box falls back to the profile's own target or arguments; any
        // non-empty text overrides them.
        var target = RunTargetText is { Length: > 0 } ? RunTargetText : profile.Target;
        var args = RunArgsText is { Length: > 0 } ? RunArgsText : profile.DefaultArgs;

        // Every entry from the result replaces the previous run's entries, so the panel shows only
        // the latest run.
        var result = await RunService.Instance.RunAsync(profile, target, args, Language);
        LastRunResult = result;

        // Update VM collections
        RunEntries.Clear();
        foreach (var entry in result.Entries)
            RunEntries.Add(entry);

        RunOutputSummary = result.Summary;
        // The first discovered URL takes precedence over the summary in the title.
        RunOutputTitle = result.DiscoveredUrls.Count > 0
            ? $"Discovered URL: {result.DiscoveredUrls[0]}"
            : result.Summary;
        StatusMessage = result.Success
            ? $"Run completed in {result.Duration.TotalMilliseconds:0} ms."
            : $"Run failed (exit {result.ExitCode}).";
    }

    // ── Build Studio (v0.143) ──────────────────────────────────────────────────

    [RelayCommand] private void DetectBuildProfile()
    {
        var projectPath = SolutionManager.Solution?.ProjectPath ?? WorkspacePath;
        if (SolutionManager.Solution is null)
            SolutionManager.OpenOrCreateWorkspace(projectPath);
        LoadBuildProfiles();
        StatusMessage = BuildOutputTitle;
    }

    [RelayCommand] private async Task BuildWorkspaceAsync()
    {
        var projectPath = SolutionManager.Solution?.ProjectPath ?? WorkspacePath;
        if (SolutionManager.Solution is null)
        {
            SolutionManager.OpenOrCreateWorkspace(projectPath);
            LoadBuildProfiles();
            await Task.Delay(100);
            if (AvailableBuildProfiles.Count == 0)
            {
                StatusMessage = "No runnable build profile detected yet.";
                return;
            }
        }

        var profile = SelectedBuildProfile ?? AvailableBuildProfiles.FirstOrDefault();
        if (profile is null)
        {
            StatusMessage = "No runnable build profile detected yet.";
            return;
        }

        // A null path means the profile has no executable to launch, so nothing is started.
        var executablePath = RunService.Instance.ResolveExecutablePath(profile);
        if (executablePath is null)
        {
            StatusMessage = "Build profile is not runnable or its executable could not be found.";
            return;
        }

        // A relative working directory is resolved against the process's current directory by
        // GetFullPath.
        var workingDirectory = Path.GetFullPath(profile.WorkingDirectory ?? projectPath);
        var result = await SystemProcessTool.RunAsync(
            new SystemProcessRequest
            {
                ExecutablePath = executablePath,
                Arguments = profile.DefaultArgs,
                WorkingDirectory = workingDirectory,
            },
            CancellationToken.None);

        BuildEntries.Clear();
        // Blank output streams are skipped. Trailing newlines are trimmed so entries do not end
        // with empty lines.
        if (!string.IsNullOrWhiteSpace(result.StdOut))
            BuildEntries.Add(new RunOutputEntry { Kind = "stdout", Text = result.StdOut.TrimEnd() });
        if (!string.IsNullOrWhiteSpace(result.StdErr))
            BuildEntries.Add(new RunOutputEntry { Kind = "stderr", Text = result.StdErr.TrimEnd() });

        BuildOutputSummary = result.Error ?? $"Build/run completed with exit {result.ExitCode}.";
        BuildOutputTitle = $"{profile.DisplayName}: {BuildOutputSummary}";
        StatusMessage = result.Success ? BuildOutputTitle : $"Build failed: {BuildOutputSummary}";
    }

    // ── Test Explorer ──────────────────────────────────────────────────────

    [RelayCommand] private void DetectTestFramework()
    {
        // WorkspacePath is tried first; when it is blank, the selected file's folder is used
        // instead.
        var projectPath = WorkspacePath;
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            var file = SelectedFile;
            if (file is not null) projectPath = Path.GetDirectoryName(file.FilePath);
        }

        // Without any path, the framework already held by the execution context is shown instead
        // of detecting again.
        DetectedTestFramework = !string.IsNullOrWhiteSpace(projectPath)
            ? TestService.Instance.Detect(projectPath, Language)
            : IDEExecutionContext.DetectedFramework;
        IsTestDetecting = false;
    }

    [RelayCommand] private async Task RunTestsAsync()
    {
        var projectPath = WorkspacePath;
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            var file = SelectedFile;
            if (file is not null) projectPath = Path.GetDirectoryName(file.FilePath);
        }
        if (string.IsNullOrWhiteSpace(projectPath))
        {
            StatusMessage = "Open a workspace before running tests.";
            return;
        }

        IsTestRunning = true;
        StatusMessage = $"Running {DetectedTestFramework?.Framework ?? "auto-detected"} tests…";

        var report = await TestService.Instance.RunTestsAsync(
            projectPath,
            TestFilter,
            null, // profile
            Language);

        LastTestReport = report;
        IsTestRunning = false;
        StatusMessage = report.Success
            ? $"All {report.PassedTests} tests passed."
            : $"{report.FailedTests} of {report.TotalTests} tests failed.";
    }

    [RelayCommand] private async Task GoToTestResultAsync(TestCaseResult? item)
    {
        if (item is null || string.IsNullOrWhiteSpace(item.FilePath)) return;
        var filePath = item.FilePath!;

        var file = EditorFiles.FirstOrDefault(f =>
            string.Equals(f.FilePath, filePath, StringComparison.OrdinalIgnoreCase));
        file ??= await OpenTextFileAsync(filePath);
        SelectedFile = file;

        // Results without a line number are reported at line 1.
        var line = item.Line ?? 1;
        StatusMessage = $"Opened {Path.GetFileName(filePath)}:{line} for '{item.Name}'.";
    }

    [RelayCommand] private void ClearTestResults()
    {
        LastTestReport = null;
        IsTestRunning = false;
        StatusMessage = "Test results cleared.";
    }

    [RelayCommand] private async Task DetectContainersAsync()
    {
        // The ?? operator only replaces null. An empty WorkspacePath is kept and passed on as it
        // is.
        var workspacePath = WorkspacePath
            ?? SolutionManager.Solution?.ProjectPath
            ?? Directory.GetCurrentDirectory();
        try
        {
            var detection = await ContainerEngineDetector.DetectAsync(workspacePath);
            DetectedContainerEngine = detection.Engine;
            DetectedDevContainer = detection.DevContainer;
            ContainerDetectionError = detection.Error;
            LoadContainerLogOptions();

            var containers = await LiveContainerService.ListAsync();
            LiveContainers.Clear();
            foreach (var container in containers)
            {
                LiveContainers.Add(container);
                // Containers already tracked keep their current state across a refresh; only new
                // ids start as "idle". Ids for containers that have gone stay in the dictionary.
                if (!LiveContainerStates.ContainsKey(container.Id))
                    LiveContainerStates[container.Id] = "idle";
            }

            StatusMessage = detection.Error
                ?? $"Container engine: {detection.Engine}, live containers: {LiveContainers.Count}.";
        }
        catch (Exception ex)
        {
            DetectedContainerEngine = "unavailable";
            ContainerDetectionError = ex.Message;
            StatusMessage = $"Container detection failed: {ex.Message}";
        }
    }

    [RelayCommand] private async Task StartDevContainerAsync()
    {
        var client = GetClient();
        var response = await client.OciStartDevContainerAsync();
        StatusMessage = response.Message ?? (response.Success
            ? "Dev container started."
            : "Dev container start failed.");
        DetectedContainerEngine = response.Engine ?? DetectedContainerEngine;
        DetectedDevContainer = response.DevContainer ?? DetectedDevContainer;
        LiveContainerStatusTitle = "lorlato.devcontainer";
    }

    [RelayCommand] private async Task StopDevContainerAsync()
    {
        var client = GetClient();
        var response = await client.OciStopDevContainerAsync();
        StatusMessage = response.Message ?? (response.Success
            ? "Dev container stopped."
            : "Dev container stop failed.");
        DetectedContainerEngine = response.Engine ?? DetectedContainerEngine;
    }

    [RelayCommand] private async Task RunInContainerAsync()
    {
        if (SelectedFile is null)
        {
            StatusMessage = "Open a file before running in container.";
            return;
        }
        var client = GetClient();
        var request = new ContainerRunRequest
        {
            WorkspacePath = WorkspacePath,
            ProfileId = IDEExecutionContext.SelectedRunProfile ?? "lorlato-run",
            ContainerImage = IDEExecutionContext.ContainerImage,
            Target = SelectedFile.FilePath
        };
        var response = await client.OciRunAsync(request);
        StatusMessage = response.Message;
        DetectedContainerEngine = response.Engine ?? DetectedContainerEngine;
        DetectedDevContainer = response.DevContainer ?? DetectedDevContainer;
        if (!string.IsNullOrWhiteSpace(response.ContainerId))
            LiveContainerStatusTitle = response.ContainerId;
    }

    [RelayCommand] private async Task RefreshContainersAsync()
    {
        var client = GetClient();
        var response = await client.OciListContainersAsync();
        LiveContainers.Clear();
        foreach (var container in response.Containers)
        {
            LiveContainers.Add(container);
            if (!LiveContainerStates.ContainsKey(container.Id))
                LiveContainerStates[container.Id] = "idle";
        }
        LiveContainerStatusTitle = response.Message ?? $"Found {LiveContainers.Count} containers.";
        StatusMessage = LiveContainerStatusTitle;
    }

    [RelayCommand] private async Task StartLiveContainerAsync(LiveContainer? container)
    {
        if (container is null) return;
        // The state is set before the await so the view shows a transitional state while the call
        // runs. Success without a reported state falls back to "running" (or "stopped" for stop).
        LiveContainerStates[container.Id] = "starting";
        var response = await LiveContainerService.StartAsync(container.Id);
        LiveContainerStates[container.Id] = response.Success ? (response.State ?? "running") : "failed";
        LiveContainerStatusTitle = response.Message ?? $"Start {container.Id}: {LiveContainerStates[container.Id]}";
        StatusMessage = LiveContainerStatusTitle;
    }

    [RelayCommand] private async Task StopLiveContainerAsync(LiveContainer? container)
    {
        if (container is null) return;
        LiveContainerStates[container.Id] = "stopping";
        var response = await LiveContainerService.StopAsync(container.Id);
        LiveContainerStates[container.Id] = response.Success ? (response.State ?? "stopped") : "failed";
        LiveContainerStatusTitle = response.Message ?? $"Stop {container.Id}: {LiveContainerStates[container.Id]}";
        StatusMessage = LiveContainerStatusTitle;
    }

    [RelayCommand] private async Task RemoveLiveContainerAsync(LiveContainer? container)
    {
        if (container is null) return;
        LiveContainerStates[container.Id] = "removing";
        var response = await LiveContainerService.RemoveAsync(container.Id);
        if (response.Success)
        {
            // The entry and its state are removed only on success; on failure they stay, marked
            // "failed".
            LiveContainers.Remove(container);
            LiveContainerStates.Remove(container.Id);
            LiveContainerStatusTitle = $"Removed {container.Id}.";
        }
        else
        {
            LiveContainerStates[container.Id] = "failed";
            LiveContainerStatusTitle = response.Message ?? $"Remove {container.Id} failed.";
        }
        StatusMessage = LiveContainerStatusTitle;
    }

    [RelayCommand] private async Task CreateContainerAsync()
    {
        var image = RunContainerImage.Trim();
        if (string.IsNullOrWhiteSpace(image))
        {
            LiveContainerStatusTitle = "Container image is required.";
            StatusMessage = LiveContainerStatusTitle;
            return;
        }

        var projectPath = SolutionManager.Solution?.ProjectPath ?? WorkspacePath ?? Directory.GetCurrentDirectory();
        var workspaceMount = RunContainerWorkspaceMount.Trim();
        // A blank mount falls back to "/workspace", which is also passed to the container as
        // WORKSPACE_MOUNT.
        if (string.IsNullOrWhiteSpace(workspaceMount))
            workspaceMount = "/workspace";

        // The working directory prefers WorkspacePath, then the project path, then RunDirectory,
        // then the current directory. This order differs from projectPath above, so the two can
        // point to different folders.
        var workingDirectory = WorkspacePath
            ?? SolutionManager.Solution?.ProjectPath
            ?? RunDirectory
            ?? Directory.GetCurrentDirectory();

        var request = new ContainerRunRequest
        {
            WorkspacePath = projectPath,
            ProjectPath = projectPath,
            ContainerImage = image,
            Target = workspaceMount,
            Verification = new VerificationProfile
            {
                SandboxMode = "isolated",
                EnvironmentVariables = new Dictionary<string, string>
                {
                    ["HOST_WORKSPACE"] = Path.GetFullPath(workingDirectory),
                    ["WORKSPACE_MOUNT"] = workspaceMount
                }
            }
        };

        var response = await LiveContainerService.CreateAndStartAsync(request);
        DetectedContainerEngine = response.Engine ?? DetectedContainerEngine;
        DetectedDevContainer = response.DevContainer ?? DetectedDevContainer;
        LiveContainerStatusTitle = response.Message ?? (response.Success
            ? $"Container {response.ContainerId} created."
            : "Container creation failed.");
        StatusMessage = LiveContainerStatusTitle;

        // The list is refreshed even after a reported failure if an id came back, because a
        // container may exist anyway.
        if (response.Success || !string.IsNullOrWhiteSpace(response.ContainerId))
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
        var response = await LiveContainerService.GetLogsAsync(new ContainerLogsRequest
        {
            ContainerId = container.Id,
            Tail = 200,
            Timestamps = true
        });
        // A response with no error joins the log lines as "[stream] content", one per line.
        LiveContainerStates[container.Id] = response.Success ? (response.State ?? "idle") : "logs-failed";
        LiveContainerDetail = response.Error ?? string.Join(Environment.NewLine,
            response.Logs.Select(item => $"[{item.Stream}] {item.Content}"));
        LiveContainerStatusTitle = $"Logs for {container.Id}";
        StatusMessage = LiveContainerStatusTitle;

        if (IDEExecutionContext.IsDevcontainersConfigured)
        {
            // When the server has no entries or the request fails, the live log view mirrors the
            // detail text gathered above.
            var fetchedLogs = await TryGetJsonAsync<VmLogsRequest>(http,
                $"http://127.0.0.1:{IDEExecutionContext.DevcontainersPort}/v1/instances/{container.Id}/logs?tail=200");
            if (fetchedLogs?.Entries is { Count: > 0 } vmLogsFromServer)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var entry in vmLogsFromServer)
                    sb.AppendLine($"[{entry.Timestamp:HH:mm:ss}][{entry.Stream}] {entry.Content}");
                VmLiveLogsDetail = sb.ToString();
            }
            else
            {
                VmLiveLogsDetail = LiveContainerDetail;
            }
        }
    }

    [RelayCommand] private async Task OpenContainerShellAsync(LiveContainer? container)
    {
        if (container is null) return;
        LiveContainerStates[container.Id] = "shelled";
        var response = await LiveContainerService.ExecShellAsync(new ContainerShellRequest
        {
            ContainerId = container.Id,
            WorkingDirectory = WorkspacePath,
            TimeoutMs = 120_000
        });
        // On success, the state records the exit code, for example "shell:0".
        LiveContainerStates[container.Id] = response.Success ? ($"shell:{response.ExitCode}") : "shell-failed";
        LiveContainerDetail = response.Error ?? response.CombinedOutput;
        LiveContainerStatusTitle = $"Shell: {container.Id}";
        StatusMessage = LiveContainerStatusTitle;

        // The extra exec and log fetch run only when devcontainers is configured and a command has
        // been entered.
        if (IDEExecutionContext.IsDevcontainersConfigured && !string.IsNullOrWhiteSpace(LiveContainerShellCommand))
        {
            var execParams = new Dictionary<string, object?>
            {
                ["command"] = QuoteShellCommand(LiveContainerShellCommand),
                ["workingDir"] = WorkspacePath ?? IDEExecutionContext.WorkspacePath
            };
            var execResp = await http.PostAsJsonAsync(
                $"http://127.0.0.1:{IDEExecutionContext.DevcontainersPort}/v1/instances/{container.Id}/exec", execParams);
            if (execResp.IsSuccessStatusCode)
            {
                var execJson = await execResp.Content.ReadAsStringAsync();
                var execResult = System.Text.Json.JsonSerializer.Deserialize<VmExecResponse>(execJson,
                    new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });
                if (execResult?.Output is not null)
                {
                    VmLiveLogsDetail = execResult.Output;
                    LiveContainerStates[container.Id] = execResult.Success ? ($"shell:{execResult.ExitCode}") : "shell-failed";
                }
            }

            var logsResp = await http.GetAsync(
                $"http://127.0.0.1:{IDEExecutionContext.DevcontainersPort}/v1/instances/{container.Id}/logs?tail=200");
            if (logsResp.IsSuccessStatusCode)
            {
                var logsJson = await logsResp.Content.ReadAsStringAsync();
                var vmLogs = System.Text.Json.JsonSerializer.Deserialize<VmLogsRequest>(logsJson,
                    new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });
                if (vmLogs?.Entries is { Count: > 0 } entries)
                {
                    var sb = new System.Text.StringBuilder();
                    foreach (var entry in entries)
                        sb.AppendLine($"[{entry.Timestamp:HH:mm:ss}][{entry.Stream}] {entry.Content}");
                    VmLiveLogsDetail = sb.ToString();
                }
            }
        }
    }

    private static string? QuoteShellCommand(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var trimmed = value.Trim();
        // Inputs shorter than 6 characters with no space, dash, underscore or tab pass through
        // bare. Everything else is wrapped in single quotes, and each inner quote is doubled. For
        // example, "ls" stays ls, "git status" becomes 'git status', and "it's" becomes 'it''s'.
        // Blank input yields null.
        if (trimmed.IndexOfAny(new[] { ' ', '-', '_', '\t' }) == -1 && trimmed.Length < 6)
        {
            return trimmed;
        }
        return $"'{trimmed.Replace("'", "''")}'";
    }

    [RelayCommand] private async Task RunContainerShellCommandAsync()
    {
        if (string.IsNullOrWhiteSpace(LiveContainerShellCommand))
        {
            StatusMessage = "Enter a shell command before running it in a container.";
            return;
        }

        if (!IDEExecutionContext.IsDevcontainersConfigured)
        {
            LiveContainerDetail = "No VM instance selected. Use dc start first.";
            StatusMessage = LiveContainerDetail;
            return;
        }

        var execParams = new Dictionary<string, object?>
        {
            ["command"] = QuoteShellCommand(LiveContainerShellCommand),
            ["workingDir"] = WorkspacePath ?? IDEExecutionContext.WorkspacePath
        };
        // The command is sent to GuestBoxId, not to a selected container.
        var response = await http.PostAsJsonAsync(
            $"http://127.0.0.1:{IDEExecutionContext.DevcontainersPort}/v1/instances/{IDEExecutionContext.GuestBoxId}/exec", execParams);

        if (!response.IsSuccessStatusCode)
        {
            var errorText = await response.Content.ReadAsStringAsync();
            LiveContainerDetail = $"Container exec failed: {errorText}";
            StatusMessage = LiveContainerDetail;
            return;
        }

        var responseJson = await response.Content.ReadAsStringAsync();
        var execResult = System.Text.Json.JsonSerializer.Deserialize<VmExecResponse>(responseJson,
            new System.Text.Json.JsonSerializerOptions { PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase });

        LiveContainerDetail = execResult?.Output is not null ? execResult.Output : "(no output)";
        // When nothing was parsed, the exit code shown is -1.
        StatusMessage = $"Shell exec exit {execResult?.ExitCode ?? -1}: {execResult?.Output}";
    }

    [RelayCommand] private void CloseContainerDetail()
    {
        LiveContainerDetail = null;
        if (SelectedLiveContainer is not null)
            LiveContainerStates[SelectedLiveContainer.Id] = "idle";
        StatusMessage = "Container detail closed.";
    }

    [RelayCommand] private void LoadWidgetPackages()
    {
        var client = WidgetSdkClient;
        var allWidgets = client.ListAll();
        InstalledWidgetPackages.Clear();
        foreach (var d in allWidgets)
        {
            var bundleDir = client.GetWidgetBundleDirectory(d.Id);
            InstalledWidgetPackages.Add(new WidgetPackage
            {
                Id = d.Id,
                WidgetKind = d.Kind,
                DisplayName = d.DisplayName,
                Description = d.Description,
                Version = d.Version,
                IsInstalled = true,
                BundlePath = client.GetWidgetBundlePath(d.Id),
                BundleDirectory = bundleDir
            });
        }
        if (WidgetRegistryClient.IsAvailable)
        {
            var registryWidgets = WidgetRegistryClient.ListPackages();
            AvailableWidgetRegistryPackages.Clear();
            foreach (var d in registryWidgets)
            {
                var bundleDir = WidgetRegistryClient.GetWidgetBundleDirectory(d.Id);
                AvailableWidgetRegistryPackages.Add(new WidgetPackage
                {
                    Id = d.Id,
                    WidgetKind = d.Kind,
                    DisplayName = d.DisplayName,
                    Description = d.Description,
                    Version = d.Version,
                    IsInstalled = true,
                    BundlePath = WidgetRegistryClient.GetWidgetBundlePath(d.Id),
                    BundleDirectory = bundleDir
                });
            }
        }
    }

    [RelayCommand] private void InstallWidgetPackage(WidgetPackage? item)
    {
        if (item is null) return;
        item.IsInstalling = true;
        var bundleDir = WidgetRegistryClient.GetWidgetBundleDirectory(item.Id);
        if (string.IsNullOrWhiteSpace(bundleDir))
        {
            item.IsInstalled = false;
            item.IsInstalling = false;
            StatusMessage = $"{item.DisplayName} bundle not found.";
            return;
        }
        // Goes up two folders from the bundle directory and then into "widgets": "/r/pkgs/foo"
        // gives "/r/widgets".
        var target = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(bundleDir)!)!, "widgets");
        var copiedDir = WidgetRegistryClient.CopyWidgetBundlesTo(target);
        // The item is marked installed regardless of what CopyWidgetBundlesTo returned.
        item.IsInstalled = true;
        item.IsInstalling = false;
        StatusMessage = $"{item.DisplayName} installed at {copiedDir}.";
    }

    [RelayCommand] private void UninstallWidgetPackage(WidgetPackage? item)
    {
        if (item is null) return;
        item.IsInstalled = false;
        // Only the list entry and its flag change; no files are touched here.
        InstalledWidgetPackages.Remove(item);
        StatusMessage = $"{item.DisplayName} uninstalled.";
    }

    [RelayCommand] private void ToggleWidgetSdkPanel()
    {
        WidgetSdkVisible = !WidgetSdkVisible;
        // The list is reloaded each time the panel opens, so it reflects the current state.
        if (WidgetSdkVisible)
            LoadWidgetPackages();
    }

    [RelayCommand] private async Task RequestRenameAsync()
    {
        var filePath = SelectedTreeEntry?.FilePath ?? SelectedFile?.FilePath;
        if (filePath is null) return;
        var name = await DialogService.Instance.RequestInputAsync("Rename", "New name:", Path.GetFileName(filePath));
        // A null name means the dialog was cancelled. An unchanged name is ignored as well.
        if (name is not null && !string.IsNullOrWhiteSpace(name) && name != Path.GetFileName(filePath))
            await RenameFileAsync(filePath, name);
    }
}
