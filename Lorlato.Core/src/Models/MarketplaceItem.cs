using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

/// <summary>
/// One entry of the built-in marketplace: a compactor, skill, MCP server, agent or plugin that
/// can be installed and, for skills, add its directive to the prompt.
/// </summary>
public partial class MarketplaceItem : ObservableObject
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Author { get; set; } = string.Empty;
    public string Version { get; set; } = "1.0.0";
    public MarketplaceCategory Category { get; set; }

    /// <summary>The compactor this entry provides; null for entries that are not compactors.</summary>
    public CompactorType? AssociatedCompactorType { get; set; }

    /// <summary>Text added to the prompt while the item is installed and enabled in the prompt.</summary>
    public string PromptDirective { get; set; } = string.Empty;

    public List<string> Tags { get; set; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusActionText), nameof(StatusBadgeText), nameof(StatusBadgeBackground), nameof(StatusBadgeForeground), nameof(IsInstalledPromptItem))]
    public partial bool IsInstalled { get; set; }

    [ObservableProperty]
    public partial bool IsEnabledInPrompt { get; set; }

    /// <summary>An installed skill or agent, whose directive the prompt takes while it is enabled.</summary>
    public bool IsInstalledPromptItem => IsInstalled && Category is MarketplaceCategory.AgentSkill or MarketplaceCategory.AutonomousAgent;

    /// <summary>The name's first letter, shown as the card's badge.</summary>
    public string Monogram => string.IsNullOrEmpty(Name) ? "?" : Name[..1].ToUpperInvariant();

    public string StatusActionText => IsInstalled ? "Uninstall" : "Install";
    public string StatusBadgeText => IsInstalled ? "Installed" : "Available";
    public string StatusBadgeBackground => IsInstalled ? "#1A23D18B" : "#1A8B949E";
    public string StatusBadgeForeground => IsInstalled ? "#23D18B" : "#8B949E";
}
