/*
 * Lifecycle states of a debug session, from not started to failed.
 */
namespace Lorlato.Core.Models;

public enum DebugSessionState
{
    NotStarted,
    Starting,
    Running,
    Paused,
    Stopped,
    Failed
}
