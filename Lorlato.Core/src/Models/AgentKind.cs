namespace Lorlato.Core.Models;

/// <summary>
/// How an agent is run: inside the IDE, as a child process, through an API, or remotely.
/// </summary>
public enum AgentKind
{
    /// <summary>
    /// Native agents run inside the IDE process itself.
    /// </summary>
    Native,
    Subprocess,
    Api,
    Remote
}
