namespace Lorlato.Core.Models;

/// <summary>
/// What kind of extension an external manifest describes.
/// </summary>
public enum ExternalItemKind
{
    /// <summary>
    /// Each kind maps to the optional payload on ExternalExtensionItem that carries it.
    /// </summary>
    LanguageServer,
    McpServer,
    Theme,
    SnippetPack,
    AgentSkill,
    Unsupported
}

/// <summary>
/// A single contribution found in an external extension's manifest: a
/// <see cref="McpServerDefinition"/>, LSP server or snippet pack (README §6.6 marketplace).
/// </summary>
public class ExternalExtensionItem
{
    /// <summary>
    /// Stays Unsupported unless the analyzer recognized the contribution.
    /// </summary>
    public ExternalItemKind Kind { get; set; } = ExternalItemKind.Unsupported;

    /// <summary>Human-readable description of what was found, e.g. "MCP server: yaml" or "Language: kotlin".</summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// Only the property matching Kind is expected to be set; the others stay null.
    /// </summary>
    public McpServerDefinition? McpServer { get; set; }
    public LspServerDefinition? LanguageServer { get; set; }

    /// <summary>
    /// Path of the snippet file inside the package, with the language it applies to.
    /// </summary>
    public string? SnippetFile { get; set; }
    public string? SnippetLanguage { get; set; }
}

/// <summary>
/// A native or connectable binary an LSP server entry point invokes — not something
/// Lorlato downloads or installs itself.
/// </summary>
public class ExternalNativeRequirement
{
    /// <summary>
    /// Plain text shown to the user describing the binary that must be present.
    /// </summary>
    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// Result of inspecting a third-party extension's package manifest (VS Code
/// `package.json` / Zed `extension.toml`). Individual items carry their own
/// supported/unsupported breakdown, never a blanket pass/fail.
/// </summary>
public class ExternalCompatibilityReport
{
    /// <summary>
    /// Identity fields read from the manifest; each stays empty if the manifest omits it.
    /// </summary>
    public string ExtensionId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Contributions Lorlato can use; a report can hold usable items alongside unsupported ones.
    /// </summary>
    public List<ExternalExtensionItem> Items { get; set; } = [];

    /// <summary>Native-code requirements and connectable binaries — never auto-installed, always surfaced to the user.</summary>
    public List<ExternalNativeRequirement> NativeRequirements { get; set; } = [];

    /// <summary>Contribution kinds present in the manifest but not installable here (debuggers, tasks, custom editors, views, etc.).</summary>
    public List<string> UnsupportedFeatures { get; set; } = [];

    /// <summary>
    /// Themes and agent skills are only counted, not listed as items.
    /// </summary>
    public int ThemeCount { get; set; }
    public int AgentSkillCount { get; set; }

    /// <summary>Free-form troubleshooting notes for the user.</summary>
    public string? TroubleshootingNotes { get; set; }
}
