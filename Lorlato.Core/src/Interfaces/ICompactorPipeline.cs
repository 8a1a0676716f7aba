using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Runs the compactor the user picked, falling back to the next available one in order.
/// </summary>
public interface ICompactorPipeline
{
    Task<CompactedContextResult> ExecuteCompactionAsync(CompactorType type, CompactorInput input, CancellationToken cancellationToken = default);
}
