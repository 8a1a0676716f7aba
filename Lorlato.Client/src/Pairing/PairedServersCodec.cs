using System.Text.Json;

namespace Lorlato.Client.Pairing;

/// <summary>
/// Pure JSON round-trip for the paired-server list, kept free of disk and
/// platform preferences so persistence-format mistakes are caught by plain
/// unit tests.
/// </summary>
public static class PairedServersCodec
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = false
    };

    /// <summary>
    /// A null list serializes as "[]" rather than "null".
    /// </summary>
    public static string Serialize(IEnumerable<PairedDevice> devices) =>
        JsonSerializer.Serialize((devices ?? []).ToList(), Options);

    /// <summary>
    /// Parse a stored list. Returns an empty list when the payload is missing
    /// or malformed. Entries without a URL or token are dropped, and each base
    /// URL is kept once, as its most recently paired entry.
    /// </summary>
    public static List<PairedDevice> Deserialize(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return [];
        }

        try
        {
            var parsed = JsonSerializer.Deserialize<List<PairedDevice>>(json, Options) ?? [];
            return parsed
                .Where(d => !string.IsNullOrWhiteSpace(d.ServerUrl)
                    && !string.IsNullOrWhiteSpace(d.Token))
                .GroupBy(d => d.ServerUrl.TrimEnd('/'), StringComparer.OrdinalIgnoreCase)
                .Select(group => group.OrderByDescending(d => d.PairedAtUtc).First())
                .OrderByDescending(d => d.PairedAtUtc)
                .ToList();
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Add or replace a device, matching on ServerUrl so re-pairing the same
    /// server rotates its token instead of duplicating the row.
    /// </summary>
    public static List<PairedDevice> AddOrReplace(
        IEnumerable<PairedDevice> existing,
        PairedDevice device)
    {
        ArgumentNullException.ThrowIfNull(device);

        var next = (existing ?? []).ToList();
        // Uses the same URL matching as Deserialize, so a replaced entry cannot come back as a
        // duplicate.
        next.RemoveAll(d => string.Equals(
            d.ServerUrl?.TrimEnd('/'), device.ServerUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        next.Insert(0, device);
        return next;
    }

    public static List<PairedDevice> Remove(
        IEnumerable<PairedDevice> existing,
        string serverUrl)
    {
        var next = (existing ?? []).ToList();
        next.RemoveAll(d => string.Equals(
            d.ServerUrl?.TrimEnd('/'), serverUrl?.TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
        return next;
    }
}
