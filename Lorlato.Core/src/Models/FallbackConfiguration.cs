using System.Collections.Generic;

namespace Lorlato.Core.Models;

public class FallbackConfiguration
{
    public string ProfileName { get; set; } = "Default Resilience Profile";

    public List<FallbackTierDto> Tiers { get; set; } = new();

    public int MaxRetries { get; set; } = 3;

    public int TimeoutSeconds { get; set; } = 30;

    public bool SafeRollbackOnError { get; set; } = true;

    public bool OfflineLocalModeOnly { get; set; } = false;

    public bool Enabled { get; set; }

    public FallbackTerminalStrategy TerminalStrategy { get; set; }
}

/// <summary>What happens once every tier of the chain has failed: stop, or let the user choose.</summary>
public enum FallbackTerminalStrategy
{
    Stop,
    UserChoice
}

public class FallbackTierDto
{
    public int TierNumber { get; set; } = 1;

    public string ProviderName { get; set; } = "OpenRouter";

    public string Model { get; set; } = "anthropic/claude-3.7-sonnet";

    public string BaseUrl { get; set; } = "https://openrouter.ai/api/v1";

    public string ApiKey { get; set; } = "";

    public int TimeoutSeconds { get; set; } = 30;

    public bool IsEnabled { get; set; } = true;

    public int MaxAttempts { get; set; } = 1;

    // Optional reasoning/thinking override for this specific tier.
    // Null means that the tier inherits the app-wide ReasoningSetting.
    public ReasoningSetting? Reasoning { get; set; }
}
