using System.Text.Json;

namespace Lorlato.Client;

/// <summary>
/// The JSON options for the session protocol.
///
/// Shared by the connection and by anything that needs to read frames back out,
/// so every client agrees on the wire format rather than each rolling its own.
/// </summary>
public static class FrameJson
{
    /// <summary>Serialization options for <see cref="Lorlato.Server.Contracts.SessionFrame"/>.</summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true
    };
}
