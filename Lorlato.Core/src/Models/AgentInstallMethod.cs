namespace Lorlato.Core.Models;

/// <summary>
/// How an agent gets onto the machine.
/// </summary>
public enum AgentInstallMethod
{
    /// <summary>
    /// Bundled agents ship with the IDE and need no install step.
    /// </summary>
    Bundled,
    Winget,
    Npm,
    Pip,
    Uv,
    Cargo,
    Git,
    Manual,
    /// <summary>
    /// The agent is reached through an API key alone, with nothing to install locally.
    /// </summary>
    ApiKeyOnly
}
