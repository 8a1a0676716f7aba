/*
 * Contract for listing language server definitions, picking one for a file path, and checking
 * installation.
 */
using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

public interface ILspServerRegistry
{
    IReadOnlyList<LspServerDefinition> All { get; }
    LspServerDefinition? FindForFile(string filePath);
    Task<bool> IsInstalledAsync(LspServerDefinition definition, CancellationToken cancellationToken = default);
}
