using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Codebase semantic indexing + embedding search (README §6.1). Chunks every
/// source file in a workspace by symbol (function/class), embeds each chunk
/// with a vector model, and answers natural-language queries by cosine similarity.
/// </summary>
public interface ISemanticSearchService
{
    /// <summary>
    /// Walks <paramref name="workspaceRoot"/>, chunks and embeds every
    /// supported file, and reports progress as files/chunks get embedded.
    /// Returns the number of chunks indexed.
    /// </summary>
    Task<int> IndexWorkspaceAsync(string workspaceRoot, IProgress<IndexingProgressReport>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Embeds <paramref name="query"/> and returns the top-K most similar
    /// indexed chunks (cosine similarity), with <see cref="CodeChunkMatch.Score"/>
    /// in -1..1 (practically 0..1 for embedding spaces).
    /// </summary>
    Task<IReadOnlyList<CodeChunkMatch>> SearchAsync(string query, int topK = 10, double minScore = 0, CancellationToken cancellationToken = default);

    /// <summary>
    /// Counts reflect the last completed or in-progress index run.
    /// </summary>
    int TotalIndexedChunks { get; }
    int TotalIndexedFiles { get; }
    /// <summary>
    /// True while IndexWorkspaceAsync runs; searches during a run see only what is embedded so far.
    /// </summary>
    bool IsIndexing { get; }

    /// <summary>Raised as indexing runs, with the running file/chunk counts.</summary>
    event EventHandler<IndexingProgressReport>? IndexingProgressChanged;
}
