namespace Lorlato.Client.Pairing;

/// <summary>
/// A computer this device has paired with: the deterministic base URL plus the
/// per-device bearer token the operator copied across. <see cref="MaskedToken"/>
/// is what the UI shows so the raw secret is never rendered.
/// </summary>
public sealed class PairedDevice
{
    public string ServerUrl { get; set; } = string.Empty;

    public string Token { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public DateTime PairedAtUtc { get; set; } = DateTime.UtcNow;

    /// <summary>First four characters then mask. Never the full token.</summary>
    public string MaskedToken
    {
        get
        {
            if (string.IsNullOrEmpty(Token))
            {
                return string.Empty;
            }

            // A token of four characters or fewer is fully masked, so no part of a short token is
            // shown.
            return Token.Length <= 4 ? "••••" : Token[..4] + "••••••••";
        }
    }

    public static PairedDevice FromOffer(PairingOffer offer) =>
        new()
        {
            ServerUrl = offer.ServerUrl,
            Token = offer.Token,
            Name = string.IsNullOrWhiteSpace(offer.Name) ? offer.ServerUrl : offer.Name,
            PairedAtUtc = DateTime.UtcNow
        };
}
