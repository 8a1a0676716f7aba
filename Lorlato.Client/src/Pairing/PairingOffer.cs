namespace Lorlato.Client.Pairing;

/// <summary>
/// The payload the operator copies from the paired computer: the deterministic
/// base URL plus the per-device bearer token. <see cref="ToPairingString"/> and
/// <see cref="TryParse"/> form the text round-trip the app pastes/scans; keeping
/// that here (with no platform or network dependencies) makes pairing testable.
/// </summary>
public sealed class PairingOffer
{
    public const string Scheme = "lorlato";

    public string ServerUrl { get; set; } = string.Empty;

    public string Token { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string SessionId { get; set; } = string.Empty;

    /// <summary>
    /// Every value is escaped so that '&amp;', '=' and '?' inside it cannot split the query. URL
    /// and token are always written, even when empty. Name and session are written only when
    /// non-blank.
    /// </summary>
    public string ToPairingString()
    {
        var builder = new System.Text.StringBuilder();
        builder.Append(Scheme).Append("://pair");
        builder.Append("?url=").Append(Uri.EscapeDataString(ServerUrl ?? string.Empty));
        builder.Append("&token=").Append(Uri.EscapeDataString(Token ?? string.Empty));
        if (!string.IsNullOrWhiteSpace(Name))
        {
            builder.Append("&name=").Append(Uri.EscapeDataString(Name));
        }
        if (!string.IsNullOrWhiteSpace(SessionId))
        {
            builder.Append("&session=").Append(Uri.EscapeDataString(SessionId));
        }

        return builder.ToString();
    }

    /// <summary>
    /// Parse an <c>lorlato://pair</c> string. Returns null — never throws — for
    /// anything that isn't a well-formed offer with at least a URL and a token.
    /// </summary>
    public static PairingOffer? TryParse(string? pairingString)
    {
        if (string.IsNullOrWhiteSpace(pairingString))
        {
            return null;
        }

        var trimmed = pairingString.Trim();
        // The scheme check ignores case, so the slice below relies on the matched prefix being
        // Scheme.Length characters long.
        if (!trimmed.StartsWith("lorlato://", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var queryIndex = trimmed.IndexOf('?');
        if (queryIndex < 0)
        {
            return null;
        }

        // Reject a different action ("lorlato://invite?...") even if it carries
        // the same query keys.
        if (!trimmed[Scheme.Length..queryIndex].Equals("://pair", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var values = ParseQuery(trimmed[(queryIndex + 1)..]);
        if (!values.TryGetValue("url", out var url) || string.IsNullOrWhiteSpace(url))
        {
            return null;
        }

        if (!values.TryGetValue("token", out var token) || string.IsNullOrWhiteSpace(token))
        {
            return null;
        }

        return new PairingOffer
        {
            ServerUrl = url,
            Token = token,
            Name = values.TryGetValue("name", out var name) ? name : string.Empty,
            SessionId = values.TryGetValue("session", out var session) ? session : string.Empty
        };
    }

    private static Dictionary<string, string> ParseQuery(string query)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var parts = query.Split('&', StringSplitOptions.RemoveEmptyEntries);
        foreach (var part in parts)
        {
            var equals = part.IndexOf('=');
            // Parts with no '=' or an empty key are skipped. When a key repeats, the last value
            // wins.
            if (equals <= 0)
            {
                continue;
            }

            var key = Uri.UnescapeDataString(part[..equals]);
            var value = Uri.UnescapeDataString(part[(equals + 1)..]);
            values[key] = value;
        }

        return values;
    }
}
