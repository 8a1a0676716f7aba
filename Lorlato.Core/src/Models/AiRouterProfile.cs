namespace Lorlato.Core.Models;

/// <summary>
/// Strategy the model router uses when picking a model.
/// </summary>
public enum AiRouterProfile
{
    /// <summary>
    /// Prefers the cheapest model among the top-ranked ones.
    /// </summary>
    CheapestFromTheBest,
    /// <summary>
    /// Never routes to a remote model, only to models on the local GPU.
    /// </summary>
    LocalGpuOnly,
    /// <summary>
    /// Takes the tiers in the user's order and moves to the next one when a tier fails or times out.
    /// </summary>
    FastestFallback
}
