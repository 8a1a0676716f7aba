using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// The debug adapters the IDE knows, matched to files by extension.
/// </summary>
public interface IDebugAdapterRegistry
{
    IReadOnlyList<DebugAdapterDefinition> All { get; }

    /// <summary>Returns null when no known adapter debugs the file.</summary>
    DebugAdapterDefinition? FindForFile(string filePath);

    /// <summary>True when the adapter's executable (and the module it runs, if any) is on this machine.</summary>
    Task<bool> IsInstalledAsync(DebugAdapterDefinition definition, CancellationToken cancellationToken = default);
}
