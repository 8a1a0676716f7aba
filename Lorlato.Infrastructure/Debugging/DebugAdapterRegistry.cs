/*
 * Holds a fixed table of debug adapters and picks one for a source file by its extension. A
 * definition's command is also what the install check looks up on PATH. FindForFile and
 * IsInstalledAsync are meant to be used together before starting a session: one chooses the
 * adapter, the other confirms its executable can be found.
 */
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Lsp;

namespace Lorlato.Infrastructure.Debugging;

/// <summary>
/// The debug adapters the IDE knows, each found by file extension; an adapter counts as installed
/// when its executable is on PATH.
/// </summary>
public class DebugAdapterRegistry : IDebugAdapterRegistry
{
    /// <summary>
    /// Adapters are searched in this order and the first one matching an extension wins, so any
    /// extension listed twice resolves to the earlier entry.
    /// </summary>
    private readonly List<DebugAdapterDefinition> _adapters =
    [
        Adapter("debugpy (Python)", "python", [".py"], "python3", ["-m", "debugpy.adapter"], "apt-get install python3-debugpy"),
        Adapter("lldb-dap (C/C++/Rust)", "cpp", [".c", ".cpp", ".cc", ".rs"], "lldb-dap-19", [], "apt-get install lldb-19"),
        Adapter("Delve (Go)", "go", [".go"], "dlv", ["dap"], "go install github.com/go-delve/delve/cmd/dlv@latest"),
        Adapter("netcoredbg (.NET)", "csharp", [".cs", ".csproj", ".dll"], "netcoredbg", ["--interpreter=vscode"],
            "netcoredbg is not packaged for this machine; put a netcoredbg build on PATH to debug .NET."),
    ];

    public IReadOnlyList<DebugAdapterDefinition> All => _adapters;

    public DebugAdapterDefinition? FindForFile(string filePath)
    {
        // GetExtension keeps the dot, matching how the lists are written; a path without an
        // extension gives an empty string, which matches no adapter, so the result is null.
        var extension = Path.GetExtension(filePath);
        // The comparison ignores case, so "main.PY" still selects the ".py" adapter.
        return _adapters.FirstOrDefault(a => a.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>
    /// This is a synchronous PATH lookup wrapped in a completed task; it is true when
    /// ExecutableLocator finds a path for the adapter's command.
    /// </summary>
    public Task<bool> IsInstalledAsync(DebugAdapterDefinition definition, CancellationToken cancellationToken = default)
        => Task.FromResult(ExecutableLocator.Find(definition.Command) is not null);

    private static DebugAdapterDefinition Adapter(string name, string language, List<string> extensions, string command, List<string> arguments, string installHint)
        => new() { Name = name, Language = language, Extensions = extensions, Command = command, Arguments = arguments, InstallHint = installHint };
}
