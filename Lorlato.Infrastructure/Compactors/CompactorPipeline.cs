using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Compactors;

/// <summary>
/// Runs the requested compactor; when it is not in the list, its tool is missing or it fails, the
/// other compactors are tried in list order.
/// </summary>
public sealed class CompactorPipeline : ICompactorPipeline
{
    private readonly IReadOnlyList<IContextCompactor> _compactors;

    public CompactorPipeline(IEnumerable<IContextCompactor> compactors)
    {
        _compactors = compactors.ToList();
    }

    public async Task<CompactedContextResult> ExecuteCompactionAsync(CompactorType type, CompactorInput input, CancellationToken cancellationToken = default)
    {
        var errors = new List<string>();
        foreach (var compactor in _compactors.OrderBy(c => c.Type == type ? 0 : 1).Where(c => c.IsAvailable))
        {
            try
            {
                return await compactor.CompactAsync(input, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                errors.Add($"{compactor.Type}: {ex.Message}");
            }
        }

        return new CompactedContextResult
        {
            CompactorUsed = type,
            Success = false,
            ErrorMessage = errors.Count > 0 ? string.Join("; ", errors) : "No context compactor is available.",
        };
    }
}
