using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Uses a local or remote LLM to rewrite a rough developer draft prompt into a clear, structured prompt.
/// </summary>
public interface IPromptOptimizerService
{
    /// <summary>
    /// The rewrite comes back as a diff chunk so the user can accept or reject it like any other
    /// suggested edit.
    /// </summary>
    Task<UnifiedDiffChunk> OptimizePromptAsync(string draftPrompt, CancellationToken cancellationToken = default);
}
