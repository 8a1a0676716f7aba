using CommunityToolkit.Mvvm.ComponentModel;
using System.Linq;

namespace Lorlato.Core.Models;

public partial class FallbackTierItem : ObservableObject
{
    [ObservableProperty]
    public partial int TierNumber { get; set; } = 1;

    [ObservableProperty]
    public partial string ProviderName { get; set; } = "OpenRouter";

    [ObservableProperty]
    public partial string Model { get; set; } = "anthropic/claude-3.7-sonnet";

    [ObservableProperty]
    public partial string BaseUrl { get; set; } = "https://openrouter.ai/api/v1";

    [ObservableProperty]
    public partial string ApiKey { get; set; } = "";

    [ObservableProperty]
    public partial int TimeoutSeconds { get; set; } = 30;

    [ObservableProperty]
    public partial bool IsEnabled { get; set; } = true;

    [ObservableProperty]
    public partial string Status { get; set; } = "Standby";

    [ObservableProperty]
    public partial int MaxAttempts { get; set; } = 1;

    partial void OnBaseUrlChanged(string value)
    {
        OnPropertyChanged(nameof(IsPrivate));
        OnPropertyChanged(nameof(PrivacyBadge));
    }

    // Reasoning / thinking override (per-tier).
    // Null = inherit the app-wide ReasoningSetting. When set, this tier uses its own effort.
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReasoningBadge))]
    [NotifyPropertyChangedFor(nameof(ReasoningEffortIndex))]
    public partial ReasoningSetting? Reasoning { get; set; }

    // Human-readable badge for the tier's reasoning mode ("Inherit" when unset).
    public string ReasoningBadge => Reasoning?.Label ?? "Inherit";

    // Slider-friendly reasoning value: 0 = Inherit, 1..5 = effort levels.
    // Backed by Reasoning.Effort so the UI picker can bind without a converter.
    public int ReasoningEffortIndex
    {
        get => Reasoning is { } r ? (int)r.Effort + 1 : 0;
        set
        {
            if (value <= 0)
            {
                Reasoning = null;
                return;
            }

            var effortIndex = System.Math.Clamp(value - 1, 0, 4);
            Reasoning ??= new ReasoningSetting();
            Reasoning.Effort = (ReasoningEffort)effortIndex;
            OnPropertyChanged(nameof(ReasoningBadge));
        }
    }

    // Resolves the reasoning setting that will actually be sent for this tier.
    // A tier override wins; otherwise the tier inherits the provided app-wide setting.
    public ReasoningSetting EffectiveReasoning(ReasoningSetting appWide) =>
        ReasoningOverride.Resolve(Reasoning, appWide);

    // True when the tier targets a local/on-machine endpoint rather than the cloud.
    public bool IsPrivate => IsPrivateAddress(BaseUrl);

    // Display label (e.g. "Tier 1: LM Studio (...)").
    public string DisplayTitle => $"Tier {TierNumber}: {ProviderName} ({Model})";

    // Short badge text for the privacy indicator.
    public string PrivacyBadge => IsPrivate ? "Local / private" : "Cloud";

    // Determines whether a base URL points at a local / on-premises endpoint.
    //   - local:// scheme            -> always private
    //   - loopback / localhost / ::1  -> private
    //   - RFC 1918 private ranges     -> private (10/8, 172.16-31/12, 192.168/16)
    //   - everything else             -> treated as public / cloud
    public static bool IsPrivateAddress(string? baseUrl)
    {
        if (string.IsNullOrWhiteSpace(baseUrl))
            return false;

        var value = baseUrl.Trim().ToLowerInvariant();

        // local:// is a dedicated scheme that always means on-device inference.
        if (value.StartsWith("local://", System.StringComparison.Ordinal))
            return true;

        // Strip the scheme to get authority/host portion.
        var schemeIndex = value.IndexOf("://", System.StringComparison.Ordinal);
        var rest = schemeIndex >= 0 ? value[(schemeIndex + 3)..] : value;

        // IPv6 bracketed host, e.g. [::1]:8080 or [::1]:11434
        if (rest.StartsWith('['))
        {
            var close = rest.IndexOf(']');
            if (close < 0) return false;
            var ipv6 = rest[..(close + 1)];
            return ipv6 == "[::1]" || ipv6 == "[::]" ||
                   ipv6.StartsWith("[fe80:", System.StringComparison.Ordinal) ||
                   ipv6.StartsWith("[fc", System.StringComparison.Ordinal) ||
                   ipv6.StartsWith("[fd", System.StringComparison.Ordinal);
        }

        // Strip path and port: keep only the host part.
        var portStart = rest.IndexOf('/');
        var authority = portStart >= 0 ? rest[..portStart] : rest;
        var q = authority.IndexOfAny(new[] { ':', '?' });
        var host = q >= 0 ? authority[..q] : authority;

        if (host.Length == 0)
            return false;

        if (host == "localhost" || host == "127.0.0.1" || host == "::1" || host == "[::1]")
            return true;

        if (host.EndsWith(".localhost", System.StringComparison.Ordinal))
            return true;

        if (host == "0.0.0.0")
            return true;

        // Evaluate RFC 1918 private IPv4 ranges.
        var octets = host.Split('.');
        if (octets.Length == 4 && octets.All(p => int.TryParse(p, out _)))
        {
            var first = int.Parse(octets[0]);
            var second = int.Parse(octets[1]);

            if (first == 10) return true;                       // 10.0.0.0/8
            if (first == 192 && second == 168) return true;     // 192.168.0.0/16
            if (first == 172 && second >= 16 && second <= 31)  // 172.16.0.0/12
                return true;
            if (first == 127) return true;                      // 127.0.0.0/8 (loopback)
        }

        return false;
    }
}
