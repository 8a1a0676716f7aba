using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

/// <summary>
/// One extension from an independent marketplace — Open VSX or Zed's extension registry.
/// </summary>
public partial class ExternalMarketplaceItem : ObservableObject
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

    public string License { get; set; } = string.Empty;

    /// <summary>What the analyzer found in the version's package.json; null when it was not read.</summary>
    public ExternalCompatibilityReport? Compatibility { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusActionText), nameof(StatusBadgeText), nameof(StatusBadgeBackground), nameof(StatusBadgeForeground))]
    public partial bool IsInstalled { get; set; }

    /// <summary>The registry namespace and name, the id the installed extension is kept under.</summary>
    public string ExtensionId => $"{NamespaceName}.{Name}";

    public string Publisher => NamespaceName;
    public string DownloadCountText => $"{DownloadCount} downloads";

    /// <summary>An extension brings something usable: a language or MCP server, snippets or a theme.</summary>
    public bool IsSupported => Compatibility is { } report && (report.Items.Count > 0 || report.ThemeCount > 0);

    public string KindText => Compatibility is { Items.Count: > 0 } report
        ? string.Join(", ", report.Items.Select(i => i.Kind).Distinct())
        : IsSupported ? "Theme" : Source;

    /// <summary>What installing brings, or why it brings nothing.</summary>
    public string CompatibilityReason => Compatibility switch
    {
        null => string.Empty,
        { Items.Count: > 0 } report => "Brings " + string.Join(", ", report.Items.Select(i => i.DisplayName)),
        { ThemeCount: > 0 } report => $"Brings {report.ThemeCount} themes",
        var report => report.TroubleshootingNotes ?? "Nothing in it that Lorlato can use.",
    };

    public string StatusActionText => IsInstalled ? "Uninstall" : "Install";
    public string StatusBadgeText => IsInstalled ? "Installed" : "Available";
    public string StatusBadgeBackground => IsInstalled ? "#1A23D18B" : "#1A8B949E";
    public string StatusBadgeForeground => IsInstalled ? "#23D18B" : "#8B949E";
}
