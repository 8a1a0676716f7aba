using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Build;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Containers;

namespace Lorlato.App.ViewModels;

/// <summary>
/// What the feature commands of WorkspaceViewModel.BuildRunDebug read and call beside the state files: the
/// status line, the language-server, debugger, build and container calls behind the commands,
/// the file rename, and the developer-tool cards with their install and download commands.
/// </summary>
public partial class WorkspaceViewModel
{
    /// <summary>The last thing a feature command reported, shown in the status bar.</summary>
    [ObservableProperty] public partial string StatusMessage { get; set; } = string.Empty;

    /// <summary>The scopes of the selected stack frame.</summary>
    [ObservableProperty] public partial ObservableCollection<DebugScope> DebugScopes { get; set; } = [];

    /// <summary>The break condition a new breakpoint takes; empty for none.</summary>
    [ObservableProperty] public partial string DebugBreakpointCondition { get; set; } = string.Empty;

    /// <summary>What each listed container is doing, by container id ("starting", "idle", …).</summary>
    public Dictionary<string, string> LiveContainerStates { get; } = [];

    /// <summary>The widget packages the registry offers, not installed yet.</summary>
    public ObservableCollection<WidgetPackage> AvailableWidgetRegistryPackages { get; } = [];

    /// <summary>The widget registry: the .axwidget packages in "pkgs" beside the installed "widgets" folder.</summary>
    private static string WidgetRegistryDirectory => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorlato", "pkgs");

    // ---- Language server -----------------------------------------------------------------------

    private string? CompletionFilePath => SelectedTab?.FilePath;

    /// <summary>The selected tab's text up to its caret.</summary>
    private string? CompletionContent => SelectedTab is { } tab
        ? (tab.Content ?? string.Empty)[.._textEditApplier.ToOffset(tab.Content ?? string.Empty, tab.CaretLine - 1, tab.CaretColumn - 1)]
        : null;

    /// <summary>The selected completion's place in CompletionItems; -1 when none is selected.</summary>
    private int CompletionIndex
    {
        get => SelectedCompletion is null ? -1 : CompletionItems.IndexOf(SelectedCompletion);
        set => SelectedCompletion = CompletionItems[value];
    }

    /// <summary>Where the identifier that ends the text starts, e.g. 9 for "return Ad".</summary>
    private static int WordBoundaryStart(string? text)
    {
        var start = text?.Length ?? 0;
        while (start > 0 && (char.IsLetterOrDigit(text![start - 1]) || text[start - 1] == '_'))
        {
            start--;
        }
        return start;
    }

    /// <summary>
    /// Asks the selected tab's language server for the completions at the end of
    /// <paramref name="textBeforePosition"/>, with the installed extensions' snippets for the file's
    /// language, narrowed to the word typed before the caret.
    /// </summary>
    private async Task LoadCompletionsAsync(string filePath, string textBeforePosition)
    {
        var server = await PrepareLspAsync();
        var snippets = ExtensionSnippets(filePath);
        if (server is null && snippets.Count == 0)
        {
            CompletionStatusText = "No language server for this file.";
            return;
        }
        var line = textBeforePosition.Count(c => c == '\n');
        var column = textBeforePosition.Length - textBeforePosition.LastIndexOf('\n') - 1;
        var typed = CompletionContent is { } content ? content[WordBoundaryStart(content)..] : string.Empty;
        var served = server is var (client, _) ? await client.GetCompletionsAsync(filePath, line, column) : [];
        CompletionItems = new ObservableCollection<LspCompletionItem>(
            _completionFilter.Filter(served.Concat(snippets), typed));
        SelectedCompletion = CompletionItems.FirstOrDefault();
        IsCompletionPopupOpen = CompletionItems.Count > 0;
        CompletionStatusText = CompletionItems.Count == 0 ? "No completions." : $"{CompletionItems.Count} completions";
    }

    /// <summary>The definition of the symbol at the selected tab's caret; empty when there is none.</summary>
    private List<LspLocation> DefinitionLocations { get; } = [];

    private async Task LoadDefinitionLocationsAsync()
    {
        DefinitionLocations.Clear();
        if (await PrepareLspAsync() is var (client, tab)
            && await client.GetDefinitionAsync(tab.FilePath, tab.CaretLine - 1, tab.CaretColumn - 1) is { FilePath.Length: > 0 } location)
        {
            DefinitionLocations.Add(location);
        }
    }

    /// <summary>Lists the references of the symbol at the selected tab's caret in the references panel.</summary>
    private async Task LoadReferenceLocationsAsync()
    {
        if (await PrepareLspAsync() is not var (client, tab))
        {
            ReferencesStatusText = "No language server for this file.";
            return;
        }
        References = new ObservableCollection<LspLocation>(
            await client.GetReferencesAsync(tab.FilePath, tab.CaretLine - 1, tab.CaretColumn - 1));
        ReferencesStatusText = References.Count == 0 ? "No references found." : $"{References.Count} references";
        IsReferencesPanelOpen = true;
    }

    // ---- Debugger ------------------------------------------------------------------------------

    /// <summary>
    /// Sends continue, stepOver, stepInto, stepOut or pause to the session; the session's state
    /// after it, or why the adapter refused.
    /// </summary>
    private async Task<string> ControlDebugSessionAsync(string command)
    {
        try
        {
            await (command switch
            {
                "continue" => _debugManager.ContinueAsync(),
                "stepOver" => _debugManager.StepOverAsync(),
                "stepInto" => _debugManager.StepIntoAsync(),
                "stepOut" => _debugManager.StepOutAsync(),
                _ => _debugManager.PauseAsync(),
            });
            return _debugManager.State.ToString();
        }
        catch (Exception e) when (e is InvalidOperationException or IOException)
        {
            return e.Message;
        }
    }

    /// <summary>Waits until the program stops (or ends), then shows the stopped thread's frames.</summary>
    private async Task LoadDebugStackAsync()
    {
        DebugState = await _debugManager.WaitForPauseOrEndAsync();
        DebugStatusText = _debugManager.StatusText;
        DebugCallStack = new ObservableCollection<DebugStackFrame>(
            DebugState == DebugSessionState.Paused ? await _debugManager.GetStackTraceAsync() : []);
    }

    /// <summary>The frame's scopes, registers and disassembly; the last two are empty where the adapter has none.</summary>
    private async Task LoadDebugScopesAsync(int frameId)
    {
        DebugScopes = new ObservableCollection<DebugScope>(await _debugManager.GetScopesAsync(frameId));
        DebugRegisters = new ObservableCollection<RegisterParser.Register>(RegisterParser.Prioritise(await _debugManager.GetRegistersAsync(frameId)));
        DebugDisassembly = new ObservableCollection<DisassemblyParser.Instruction>(await _debugManager.GetDisassemblyAsync(frameId));
    }

    /// <summary>Registers and disassembly describe a paused program only.</summary>
    partial void OnDebugStateChanged(DebugSessionState value)
    {
        if (value != DebugSessionState.Paused)
        {
            DebugRegisters = [];
            DebugDisassembly = [];
        }
    }

    /// <summary>Reference 0 names no variables, so it shows none.</summary>
    private async Task LoadDebugVariablesAsync(int variablesReference)
        => DebugVariables = new ObservableCollection<DebugVariable>(
            variablesReference == 0 ? [] : await _debugManager.GetVariablesAsync(variablesReference));

    /// <summary>
    /// Lists the known debug adapters, each as installed or with how to install it, and the
    /// language servers started so far.
    /// </summary>
    private async Task LoadDebugAdapterCapabilitiesAsync()
    {
        LspServerStatuses = new ObservableCollection<LspServerStatus>(_lspManager.GetStatuses());
        DebugAdapterStatuses.Clear();
        foreach (var adapter in _debugAdapterRegistry.All)
        {
            DebugAdapterStatuses.Add(new DebugAdapterStatus
            {
                Name = adapter.Name,
                Language = adapter.Language,
                StatusText = await _debugAdapterRegistry.IsInstalledAsync(adapter) ? "Installed" : adapter.InstallHint,
            });
        }
    }

    // ---- Build and run -------------------------------------------------------------------------

    /// <summary>The build the workspace's root files imply (BuildProfileDetector).</summary>
    private void LoadBuildProfiles()
    {
        var root = Workspace?.RootPath;
        DetectedBuildProfile = root is null ? null : BuildProfileDetector.Detect(Directory.EnumerateFiles(root).Select(Path.GetFileName)!);
        BuildStatusText = DetectedBuildProfile?.DisplayCommand ?? "No build system detected.";
    }

    /// <summary>
    /// The program to run (RunProfileDetector): among the executables the build left in its
    /// output folder and the folders below it (.NET's bin/Debug/net10.0), with the run arguments.
    /// </summary>
    private void LoadRunProfiles()
    {
        LoadBuildProfiles();
        var root = Workspace?.RootPath;
        var output = root is null || DetectedBuildProfile is null ? null : Path.GetFullPath(Path.Combine(root, DetectedBuildProfile.OutputHint));
        var executables = Directory.Exists(output)
            ? Directory.EnumerateFiles(output, "*", SearchOption.AllDirectories).Where(f => OperatingSystem.IsWindows() || File.GetUnixFileMode(f).HasFlag(UnixFileMode.UserExecute))
            : [];
        DetectedRunProfile = RunProfileDetector.Detect(DetectedBuildProfile, root, executables, RunArgumentParser.Parse(RunArguments));
        RunStatusText = DetectedRunProfile?.DisplayCommand ?? "No runnable program detected yet.";
    }

    /// <summary>Runs a build tool or a built program in its folder: how it ended and what it printed.</summary>
    private static async Task<BuildRunner.BuildResult> RunProcessAsync(string command, IEnumerable<string> arguments, string workingDirectory)
    {
        var clock = Stopwatch.StartNew();
        var result = await ContainerCli.RunAsync(command, arguments, CancellationToken.None, workingDirectory: workingDirectory);
        return new BuildRunner.BuildResult(result.Success, result.ExitCode, result.Combined, clock.Elapsed);
    }

    // ---- Containers ----------------------------------------------------------------------------

    /// <summary>The first container engine that answers, the engines detected on first use.</summary>
    private async Task<ContainerRuntime?> ContainerRuntimeAsync()
    {
        if (ContainerRuntimes.Count == 0)
        {
            ContainerRuntimes = new ObservableCollection<ContainerRuntime>(await _devContainers.DetectRuntimesAsync());
        }
        return ContainerRuntimes.FirstOrDefault(runtime => runtime.IsReady);
    }

    // ---- Files ---------------------------------------------------------------------------------

    /// <summary>Renames the file in its folder; its tab (edits saved first) reopens under the new name.</summary>
    private async Task RenameFileAsync(string filePath, string newName)
    {
        var target = Path.Combine(Path.GetDirectoryName(filePath)!, newName);
        var tab = OpenTabs.FirstOrDefault(t => t.FilePath == filePath);
        if (tab is not null)
        {
            await SaveTabAsync(tab);
            CloseTab(tab);
        }
        File.Move(filePath, target);
        if (tab is not null) OpenTab(target);
        if (Workspace is not null) ProjectRoot = await _workspaceService.ScanProjectTreeAsync(Workspace.RootPath);
        StatusMessage = $"Renamed {Path.GetFileName(filePath)} to {newName}.";
    }

    // ---- Developer tools -----------------------------------------------------------------------

    /// <summary>The dev-tool catalogue's cards; each tool is probed once when the list is first shown.</summary>
    public ObservableCollection<DevToolCatalogEntry> DevTools => _devTools ??= LoadDevTools();

    private ObservableCollection<DevToolCatalogEntry>? _devTools;

    private static ObservableCollection<DevToolCatalogEntry> LoadDevTools()
    {
        var tools = new ObservableCollection<DevToolCatalogEntry>(DevToolsSeed.SeedEntries());
        foreach (var tool in tools)
        {
            tool.Executable = WorkspaceHelpers.ResolveProbeExecutable(tool.Name, tool.InstallCommand);
        }
        _ = CheckAllAsync();
        return tools;

        async Task CheckAllAsync()
        {
            foreach (var tool in tools)
            {
                await WorkspaceHelpers.VerifyToolInstalledAsync(tool, ProbeToolAsync, TimeSpan.Zero, 1);
            }
        }
    }

    /// <summary>
    /// Runs the card's install command for this system, then probes the tool until it answers:
    /// three tries, two seconds apart, for the installer's PATH entries to appear.
    /// </summary>
    [RelayCommand]
    private async Task InstallDevToolAsync(DevToolCatalogEntry? tool)
    {
        if (tool is not { HasInstallForThisPlatform: true }) return;
        tool.IsInstalling = true;
        StatusMessage = $"Installing {tool.Name}: {tool.InstallCommand}";
        var exitCode = await RunShellCommandAsync(tool.InstallCommand);
        await WorkspaceHelpers.VerifyToolInstalledAsync(tool, ProbeToolAsync, TimeSpan.FromSeconds(2), 3);
        tool.IsInstalling = false;
        StatusMessage = tool.IsInstalled == true
            ? $"{tool.Name} installed: {tool.Version}"
            : $"{tool.Name} is not installed; its install command exited with {exitCode}.";
    }

    /// <summary>Opens the card's download page in the default browser.</summary>
    [RelayCommand]
    private void OpenDevToolDownloadPage(DevToolCatalogEntry? tool)
    {
        if (string.IsNullOrWhiteSpace(tool?.DownloadPage)) return;
        try
        {
            Process.Start(new ProcessStartInfo(tool.DownloadPage) { UseShellExecute = true });
            StatusMessage = $"Opened {tool.DownloadPage}";
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            StatusMessage = $"Could not open {tool.DownloadPage}: {e.Message}";
        }
    }

    /// <summary>Runs a tool with its version arguments: whether it ended with exit code 0, and the first line it printed.</summary>
    private static async Task<(bool Ok, string Version)> ProbeToolAsync(string executable, string arguments)
    {
        var start = new ProcessStartInfo(executable, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
        try
        {
            using var process = Process.Start(start)!;
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            return (process.ExitCode == 0, (await output + await error).Trim().Split('\n')[0].Trim());
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // Not on PATH: the tool is not there.
            return (false, string.Empty);
        }
    }
}
