using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Picks a local or cloud model for a prompt by the router profile and streams its reply.
/// </summary>
public interface IAiRouter
{
    /// <summary>
    /// Orders the candidates by the profile; throws when the profile leaves none.
    /// </summary>
    Task<AiRouteDecision> RouteRequestAsync(AiPromptRequest request, AiRouterOptions options, CancellationToken cancellationToken = default);

    /// <summary>
    /// Streams reasoning and answer tokens from the decided candidate, moving to the next one while
    /// none has answered yet.
    /// </summary>
    IAsyncEnumerable<AiStreamToken> StreamResponseAsync(AiPromptRequest request, AiRouteDecision decision, CancellationToken cancellationToken = default);
}
