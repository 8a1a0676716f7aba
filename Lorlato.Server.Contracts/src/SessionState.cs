namespace Lorlato.Server.Contracts;

/// <summary>
/// The states a session can be in; an unset value defaults to Idle, the first member.
/// </summary>
public enum SessionState
{
    Idle,
    Running,

    /// <summary>The user owes the agent a follow-up (FSD/works/03).</summary>
    WaitingForUser,

    /// <summary>A requested tool execution needs explicit user approval (FSD/works/02).</summary>
    WaitingForApproval,

    /// <summary>
    /// A session that stopped on an error.
    /// </summary>
    Failed,
}

/// <summary>
/// Where a session runs (FSD/works/01): locally or on a server.
/// </summary>
public enum SessionPlacement
{
    /// <summary>
    /// Local is the first member, so an unset placement defaults to it.
    /// </summary>
    Local,
    Server,
}
