/*
 * Browses an Open VSX registry over HTTP through the injected HttpClient. Every request URL is
 * built by Url from ApiBaseUrl. SearchAsync maps each search result through Item, then fetches and
 * analyses each result's package.json in turn to fill Compatibility, optionally keeping only
 * supported ones. GetExtensionAsync fetches one entry the same way. DownloadVsixAsync streams a
 * package file into a folder and returns its path for the installer to unpack.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Marketplace;

/// <summary>
/// Browses the Open VSX registry through its REST API: <c>/-/search</c>, <c>/{namespace}/{name}</c>
/// and the files of each version. <see cref="ApiBaseUrl"/> defaults to the
/// <c>LORLATO_OPENVSX_API</c> setting when it is set.
/// </summary>
public sealed class OpenVsxMarketplaceService(HttpClient http, IExternalExtensionAnalyzer analyzer) : IExternalMarketplaceService
{
    public const string ApiUrlSetting = "LORLATO_OPENVSX_API";

    public string SourceName => "Open VSX";

    /// <summary>
    /// An unset or empty variable falls back to the public registry. The property stays settable,
    /// and Url reads it on every call.
    /// </summary>
    public string ApiBaseUrl { get; set; } = Environment.GetEnvironmentVariable(ApiUrlSetting) is { Length: > 0 } url ? url : "https://open-vsx.org/api";

    public async Task<IReadOnlyList<ExternalMarketplaceItem>> SearchAsync(string query, int size = 30, bool supportedOnly = true, CancellationToken cancellationToken = default)
    {
        // The query is escaped; size is sent as given.
        var result = await GetJsonAsync($"-/search?query={Uri.EscapeDataString(query)}&size={size}", cancellationToken);
        var items = (result["extensions"] as JsonArray ?? []).OfType<JsonObject>().Select(Item).ToList();
        // Requests run one after another, so 30 results cost 30 manifest requests after the
        // search.
        foreach (var item in items)
            item.Compatibility = await AnalyseAsync(item, cancellationToken);
        // With supportedOnly, items whose IsSupported is false are dropped after analysis.
        return supportedOnly ? items.Where(i => i.IsSupported).ToList() : items;
    }

    /// <summary>
    /// Both names are escaped, so a character such as "/" cannot split them into extra path
    /// segments.
    /// </summary>
    public async Task<ExternalMarketplaceItem> GetExtensionAsync(string namespaceName, string extensionName, CancellationToken cancellationToken = default) =>
        Item(await GetJsonAsync($"{Uri.EscapeDataString(namespaceName)}/{Uri.EscapeDataString(extensionName)}", cancellationToken));

    public async Task<string> DownloadVsixAsync(ExternalMarketplaceItem item, string destinationFolder, CancellationToken cancellationToken = default)
    {
        // Namespace "pub", name "ext" and version "1.2.0" give "pub.ext-1.2.0.vsix".
        var fileName = $"{item.NamespaceName}.{item.Name}-{item.Version}.vsix";
        // The registry's own files.download link is preferred over the path built from namespace,
        // name and version.
        var url = item.DownloadUrl ?? Url($"{item.NamespaceName}/{item.Name}/{item.Version}/file/{fileName}");
        Directory.CreateDirectory(destinationFolder);
        var path = Path.Combine(destinationFolder, fileName);
        // ResponseHeadersRead returns once headers arrive, so the body streams into the file
        // instead of being buffered whole.
        using var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        // A non-success status throws before any file is created.
        response.EnsureSuccessStatusCode();
        // The file is closed before its path is returned, so the caller can open it at once.
        await using (var file = File.Create(path))
            await response.Content.CopyToAsync(file, cancellationToken);
        return path;
    }

    /// <summary>What the analyzer finds in the version's package.json; null when it cannot be read.</summary>
    private async Task<ExternalCompatibilityReport?> AnalyseAsync(ExternalMarketplaceItem item, CancellationToken cancellationToken)
    {
        try
        {
            // Only HTTP and JSON failures become null; cancellation and other exceptions still
            // propagate.
            var manifest = await http.GetStringAsync(Url($"{item.NamespaceName}/{item.Name}/{item.Version}/file/package.json"), cancellationToken);
            return analyzer.Analyze(manifest);
        }
        catch (Exception e) when (e is HttpRequestException or System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The root must be a JSON object; AsObject throws otherwise.
    /// </summary>
    private async Task<JsonObject> GetJsonAsync(string path, CancellationToken cancellationToken) =>
        JsonNode.Parse(await http.GetStringAsync(Url(path), cancellationToken))!.AsObject();

    /// <summary>
    /// A trailing slash is trimmed first, so base "b/" with path "x/y" gives "b/x/y", not "b//x/y".
    /// </summary>
    private string Url(string path) => $"{ApiBaseUrl.TrimEnd('/')}/{path}";

    /// <summary>
    /// Missing fields become empty strings or zero, and numbers are formatted culture-invariantly:
    /// a rating of 4.5 becomes "4.50".
    /// </summary>
    private ExternalMarketplaceItem Item(JsonObject json) => new()
    {
        Source = SourceName,
        NamespaceName = (string?)json["namespace"] ?? string.Empty,
        Name = (string?)json["name"] ?? string.Empty,
        DisplayName = (string?)json["displayName"] ?? (string?)json["name"] ?? string.Empty,
        Description = (string?)json["description"] ?? string.Empty,
        Version = (string?)json["version"] ?? string.Empty,
        DownloadCount = ((long?)json["downloadCount"] ?? 0).ToString(CultureInfo.InvariantCulture),
        Rating = ((double?)json["averageRating"] ?? 0).ToString("0.00", CultureInfo.InvariantCulture),
        ReviewCount = ((long?)json["reviewCount"] ?? 0).ToString(CultureInfo.InvariantCulture),
        DownloadUrl = (string?)json["files"]?["download"],
        License = (string?)json["license"] ?? string.Empty,
    };
}
