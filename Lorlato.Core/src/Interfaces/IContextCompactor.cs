using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Turns the selected workspace files into a smaller context text for the model.
/// </summary>
public interface IContextCompactor
{
    CompactorType Type { get; }

    /// <summary>
    /// False when the outside tool the compactor needs is not installed.
    /// </summary>
    bool IsAvailable { get; }

    Task<CompactedContextResult> CompactAsync(CompactorInput input, CancellationToken cancellationToken = default);
}
