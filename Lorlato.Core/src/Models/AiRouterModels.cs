namespace Lorlato.Core.Models;

/// <summary>
/// One chat turn handed to the router: the user's prompt, the compacted workspace context, the
/// earlier messages of the conversation and the system prompt.
/// </summary>
public class AiPromptRequest
{
    public string UserPrompt { get; set; } = string.Empty;
    public string CompactedContext { get; set; } = string.Empty;
    /// <summary>
    /// Earlier messages only; the current prompt goes as <see cref="UserPrompt"/>.
    /// </summary>
    public List<ChatMessage> History { get; set; } = [];
    public string SystemPrompt { get; set; } = string.Empty;
    public ReasoningSetting? Reasoning { get; set; }
}

/// <summary>
/// How the router picks among the candidates: the profile, the tier chain and an optional pinned
/// model and endpoint.
/// </summary>
public class AiRouterOptions
{
    public AiRouterProfile Profile { get; set; } = AiRouterProfile.FastestFallback;
    /// <summary>
    /// The enabled tiers in the user's order. An empty list lets the router use its own saved chain.
    /// </summary>
    public List<RouteCandidate> Tiers { get; set; } = [];
    /// <summary>
    /// The model used for a tier that names none; empty when fallback is off.
    /// </summary>
    public string FallbackCloudModel { get; set; } = string.Empty;
    /// <summary>
    /// The tier's own reasoning setting; it wins over the request's app-wide one.
    /// </summary>
    public ReasoningSetting? Reasoning { get; set; }
    /// <summary>
    /// A pinned model goes first. With an endpoint it is tried there, otherwise on the endpoint the
    /// profile picks.
    /// </summary>
    public string? ForcedModel { get; set; }
    public string? ForcedEndpoint { get; set; }
    public string? ForcedApiKey { get; set; }
}

/// <summary>
/// One OpenAI-compatible endpoint and model the router may send a request to.
/// </summary>
public class RouteCandidate
{
    public string ProviderName { get; set; } = string.Empty;
    public string Model { get; set; } = string.Empty;
    /// <summary>
    /// The API root, ending in <c>/v1</c>; requests go to <c>{BaseUrl}/chat/completions</c>.
    /// </summary>
    public string BaseUrl { get; set; } = string.Empty;
    public string ApiKey { get; set; } = string.Empty;
    public bool IsLocal { get; set; }
    /// <summary>
    /// USD per million tokens; the cheapest profile ranks by the sum of both prices.
    /// </summary>
    public decimal PromptCostPerMillion { get; set; }
    public decimal CompletionCostPerMillion { get; set; }
    public bool IsEnabled { get; set; } = true;
    /// <summary>
    /// How long the tier may take to answer before the next tier is tried.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 30;
}

/// <summary>
/// The router's choice for one request. The stream moves to the next candidate when the chosen one
/// fails, and Selected* then name the one that answered.
/// </summary>
public class AiRouteDecision
{
    public string SelectedProvider { get; set; } = string.Empty;
    public string SelectedModel { get; set; } = string.Empty;
    public AiRouterProfile Profile { get; set; }
    /// <summary>
    /// The candidates in the order they are tried; the first is the selected one.
    /// </summary>
    public List<RouteCandidate> Candidates { get; set; } = [];
    public ReasoningSetting? Reasoning { get; set; }
}

/// <summary>
/// One streamed piece of a reply: reasoning text when <see cref="IsThinking"/> is set, answer text
/// otherwise.
/// </summary>
public record AiStreamToken(bool IsThinking, string Content);

/// <summary>
/// Known USD prices per million tokens, matched by a case-insensitive substring of the model name;
/// the first matching key wins, so specific keys come before general ones.
/// </summary>
public static class ModelPricing
{
    private static readonly (string Key, decimal Prompt, decimal Completion)[] Prices =
    [
        ("gpt-4o-mini", 0.15m, 0.60m), ("gpt-4o", 2.50m, 10.00m), ("o4-mini", 1.10m, 4.40m),
        ("claude", 3.00m, 15.00m), ("deepseek", 0.27m, 1.10m), ("gemini", 0.10m, 0.40m),
        ("llama", 0.10m, 0.30m), ("mistral", 0.20m, 0.60m), ("qwen", 0.15m, 0.60m), ("grok", 3.00m, 15.00m),
    ];

    /// <summary>Prompt price of the model, 0 when unknown.</summary>
    public static decimal PromptCostPerMillion(string? model) => Find(model).Prompt;

    /// <summary>Completion price of the model, 0 when unknown.</summary>
    public static decimal CompletionCostPerMillion(string? model) => Find(model).Completion;

    private static (string Key, decimal Prompt, decimal Completion) Find(string? model) =>
        Prices.FirstOrDefault(p => (model ?? string.Empty).Contains(p.Key, StringComparison.OrdinalIgnoreCase));
}
