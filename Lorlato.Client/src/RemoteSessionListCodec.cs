using System.Text.Json;
using System.Text.Json.Serialization;

namespace Lorlato.Client;

/// <summary>
/// One session as the Server lists it — the Desktop's half of the sessions route.
///
/// Deserialized case-insensitively, so it accepts the camelCase the Server
/// writes and the PascalCase a record serialises as.
/// </summary>
public sealed class RemoteSessionInfo
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Preview { get; set; } = string.Empty;

    /// <summary>"server" or "workspace" — where this session's loop lives.</summary>
    public string Placement { get; set; } = string.Empty;

    /// <summary>Idle / Working / WaitingForApproval / WaitingForUser.</summary>
    public string State { get; set; } = string.Empty;

    /// <summary>Server placement only; empty for detached sessions.</summary>
    public string WorkspaceId { get; set; } = string.Empty;

    public long LastSequence { get; set; }
    public int BlockCount { get; set; }
    /// <summary>
    /// Marked as UTC by name only; ToHistoryItem keeps it as it is.
    /// </summary>
    public DateTime UpdatedAtUtc { get; set; }

    /// <summary>True when the loop is waiting for the person, not for the work.</summary>
    public bool NeedsUser =>
        string.Equals(State, "WaitingForUser", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(State, "WaitingForApproval", StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// Parses the Server's session list.
/// </summary>
public static class RemoteSessionListCodec
{
    /// <summary>
    /// Separate from FrameJson.Options: this list also accepts numbers sent as JSON strings, such
    /// as "lastSequence": "42".
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        // Read whatever casing the server writes.
        PropertyNameCaseInsensitive = true,

        // Accept numbers written either as bare integers or as JSON strings.
        NumberHandling = JsonNumberHandling.AllowReadingFromString
    };

    /// <summary>
    /// Decodes the session list, dropping any row without an id.
    ///
    /// Malformed JSON yields an empty list rather than an error: history is a
    /// read convenience.
    /// </summary>
    public static List<RemoteSessionInfo> Parse(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return new List<RemoteSessionInfo>();
        }

        try
        {
            // A JSON null body gives an empty list; rows without an id are dropped because the
            // history item id and RemoteIdFrom depend on it.
            return (JsonSerializer.Deserialize<List<RemoteSessionInfo>>(json, Options)
                    ?? new List<RemoteSessionInfo>())
                .Where(s => !string.IsNullOrWhiteSpace(s.Id))
                .ToList();
        }
        catch (JsonException)
        {
            return new List<RemoteSessionInfo>();
        }
    }
}
