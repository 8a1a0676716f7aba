namespace Lorlato.Core.Models;

/// <summary>
/// Lifecycle state of a devcontainer (README §4.2.8 secondary state).
/// </summary>
public enum ContainerState
{
    /// <summary>
    /// Unknown covers a runtime that did not report the container's state.
    /// </summary>
    Unknown,
    NotCreated,
    Creating,
    Stopped,
    Running,
    Failed
}
