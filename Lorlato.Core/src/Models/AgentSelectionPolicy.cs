namespace Lorlato.Core.Models;

/// <summary>
/// The decision rules behind choosing an agent, kept free of any storage so they can be tested
/// directly and so there is exactly one copy of each rule.
/// </summary>
public static class AgentSelectionPolicy
{
    /// <summary>The agent the IDE means whenever the user has not chosen one.</summary>
    public static ExternalAgentDefinition Default() =>
        AgentCatalog.Find(AgentCatalog.DefaultAgentId)
        ?? throw new InvalidOperationException("The agent catalog is missing its default entry.");

    /// <summary>
    /// Resolves a stored agent id to a definition, falling back to the default for an id that is
    /// empty or no longer in the catalog.
    /// </summary>
    public static ExternalAgentDefinition Resolve(string? id) =>
        AgentCatalog.Find(id ?? "") ?? Default();

    /// <summary>
    /// A null id compares as unequal, so it is never the default here, even though Resolve(null)
    /// returns the default.
    /// </summary>
    public static bool IsDefault(string? id) =>
        string.Equals(id, AgentCatalog.DefaultAgentId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether an agent can be used now: native, bundled or key-only agents always can, others
    /// only once installed.
    /// </summary>
    public static bool IsUsable(ExternalAgentDefinition agent, bool isInstalled)
    {
        // Native kind wins even when the install method would need an install, so such an agent
        // counts as usable while isInstalled is false.
        ArgumentNullException.ThrowIfNull(agent);
        return agent.Kind == AgentKind.Native
               || agent.InstallMethod is AgentInstallMethod.Bundled or AgentInstallMethod.ApiKeyOnly
               || isInstalled;
    }

    /// <summary>
    /// The toolchain that has to be on this machine before an agent can be installed with the
    /// given method.
    /// </summary>
    public static string RequiredToolchain(AgentInstallMethod method) => method switch
    {
        AgentInstallMethod.Npm => "Node.js (npm)",
        AgentInstallMethod.Pip => "Python (pip)",
        AgentInstallMethod.Uv => "uv (Python runner)",
        AgentInstallMethod.Cargo => "Rust (cargo)",
        AgentInstallMethod.Winget => "winget (built into modern Windows)",
        AgentInstallMethod.Git => "git",
        AgentInstallMethod.Bundled => "nothing",
        AgentInstallMethod.ApiKeyOnly => "nothing (a key is enough)",
        _ => "nothing (run the command shown)"
    };
}
