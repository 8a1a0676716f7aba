namespace Lorlato.Core.Models;

/// <summary>
/// One extension from an independent marketplace — Open VSX or Zed's extension registry.
/// </summary>
public class ExternalMarketplaceItem
{
    /// <summary>
    /// Counts and rating are kept as text as displayed, with "0" and "0.00" when the registry gives
    /// none.
    /// </summary>
    public string Source { get; set; } = string.Empty;
    public string NamespaceName { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string DownloadCount { get; set; } = "0";
    public string Rating { get; set; } = "0.00";
    public string ReviewCount { get; set; } = "0";

    /// <summary>Direct VSIX download URL from the registry's API, when provided.</summary>
    public string? DownloadUrl { get; set; }
}
