namespace Lorlato.Core.Models;

/// <summary>
/// A coding agent Lorlato IDE can integrate with. Covers both open-source agents and proprietary ones.
/// </summary>
public class ExternalAgentDefinition
{
    /// <summary>
    /// AgentCatalog.Find compares this value ignoring case, so two ids that differ only by case
    /// cannot be told apart.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Author { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public AgentKind Kind { get; set; } = AgentKind.Subprocess;

    /// <summary>License identifier, such as "MIT", "Apache-2.0" or "Proprietary".</summary>
    public string License { get; set; } = "Proprietary";
    public bool IsOpenSource { get; set; }

    public string Homepage { get; set; } = string.Empty;
    public AgentInstallMethod InstallMethod { get; set; } = AgentInstallMethod.Manual;
    public string InstallCommand { get; set; } = string.Empty;

    /// <summary>Command template to run an autonomous pass non-interactively. <c>{task}</c> and
    /// <c>{workspace}</c> are substituted at run time.</summary>
    public string RunCommand { get; set; } = string.Empty;

    /// <summary>Command to probe whether this agent is installed and responsive.</summary>
    public string ProbeCommand { get; set; } = string.Empty;
    public string PromptDirective { get; set; } = string.Empty;

    /// <summary>The model this agent most strongly encourages (a capability hint, not a
    /// guarantee).</summary>
    public string RecommendedModel { get; set; } = string.Empty;

    /// <summary>Whether this agent can use Lorlato IDE's own tools — open and edit files, apply
    /// diffs, drive the terminal and git, and reach external tools and MCP servers — as opposed to
    /// only talking to a remote provider.</summary>
    public bool HasIdeAccess { get; set; }

    public List<string> Tags { get; set; } = [];
    public string SetupNote { get; set; } = string.Empty;

    /// <summary>Display badge such as "Open Source (Apache-2.0)" or "Proprietary".</summary>
    public string LicenseBadge => IsOpenSource ? $"Open Source ({License})" : License;

    /// <summary>
    /// Manual, Npm, Uv, Winget and any other method outside Bundled and ApiKeyOnly count as needing
    /// an install. This matches the first two early returns in PlanInstall.
    /// </summary>
    public bool NeedsInstall => InstallMethod is not AgentInstallMethod.Bundled and not AgentInstallMethod.ApiKeyOnly;
}
