using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Splits a generated unified diff text into interactive chunks and applies/rejects them on disk.
/// </summary>
public interface IDiffApplierService
{
    /// <summary>
    /// Returns false when the chunk could not be written; workspaceRoot anchors relative paths in
    /// the chunk.
    /// </summary>
    Task<bool> ApplyDiffChunkAsync(string workspaceRoot, UnifiedDiffChunk chunk, CancellationToken cancellationToken = default);
    Task<bool> RejectDiffChunkAsync(UnifiedDiffChunk chunk, CancellationToken cancellationToken = default);
    /// <summary>
    /// defaultWorkspaceRoot is used for chunks whose diff text names no root of its own.
    /// </summary>
    List<UnifiedDiffChunk> ParseDiffs(string text, string defaultWorkspaceRoot = "");
}
