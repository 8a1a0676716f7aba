using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Browses and downloads extensions from an independent registry — Open VSX or Zed's.
/// </summary>
public interface IExternalMarketplaceService
{
    /// <summary>
    /// Registry label shown to the user, for example to tell Open VSX results from Zed's.
    /// </summary>
    string SourceName { get; }
    string ApiBaseUrl { get; }

    /// <summary>
    /// supportedOnly filters out extensions the analyzer would report as unusable; size caps the
    /// result count.
    /// </summary>
    Task<IReadOnlyList<ExternalMarketplaceItem>> SearchAsync(string query, int size = 30, bool supportedOnly = true, CancellationToken cancellationToken = default);
    /// <summary>
    /// Looks an extension up by its registry namespace and name, the pair a search result carries.
    /// </summary>
    Task<ExternalMarketplaceItem> GetExtensionAsync(string namespaceName, string extensionName, CancellationToken cancellationToken = default);
    /// <summary>Downloads the extension's VSIX and returns its local path.</summary>
    Task<string> DownloadVsixAsync(ExternalMarketplaceItem item, string destinationFolder, CancellationToken cancellationToken = default);
}
