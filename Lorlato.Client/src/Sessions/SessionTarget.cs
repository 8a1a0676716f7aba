using Lorlato.Client.Pairing;
using Lorlato.Server.Contracts;

namespace Lorlato.Client.Sessions;

/// <summary>
/// Pure description of a session being composed: which folder the agent should
/// work in and where it should run.
/// </summary>
public sealed class SessionTarget
{
    /// <summary>
    /// Init-only properties, so a target is replaced rather than changed in place.
    /// </summary>
    public string WorkingDirectory { get; init; } = string.Empty;

    public SessionPlacement Placement { get; init; } = SessionPlacement.Local;

    /// <summary>The server the session runs on; null while Placement is Local.</summary>
    public PairedDevice? Server { get; init; }

    /// <summary>
    /// When true, the session runs locally but is still reachable from the
    /// user's other paired devices. Only meaningful while Placement is Local.
    /// </summary>
    public bool ShareRemotely { get; init; }

    public bool HasWorkingDirectory => !string.IsNullOrWhiteSpace(WorkingDirectory);

    /// <summary>
    /// True when there is enough to start: a folder, and a server when the
    /// session is shared remotely.
    /// </summary>
    public bool IsReady =>
        HasWorkingDirectory && (!ShareRemotely || Server is not null);

    /// <summary>Short, user-facing reason the target is not ready, for the UI.</summary>
    public string MissingRequirement
    {
        get
        {
            if (!HasWorkingDirectory)
            {
                return "Choose a working folder to start.";
            }

            if (ShareRemotely && Server is null)
            {
                return "Pair a server before sharing this session.";
            }

            return string.Empty;
        }
    }

    /// <summary>
    /// One-line placement summary, e.g. "Shared from this device" or
    /// "Hosted on Mac".
    /// </summary>
    public string StatusLine
    {
        get
        {
            if (!IsReady)
            {
                return MissingRequirement;
            }

            // The placement summary is reached only when IsReady is true, so an unready target
            // shows its missing requirement instead.
            return (Placement, ShareRemotely) switch
            {
                (SessionPlacement.Local, false) => "Local session — this device only",
                (SessionPlacement.Local, true) => "Shared from this device — reachable remotely",
                (SessionPlacement.Server, _) => $"Hosted on {TargetLabel} — reachable remotely",
                _ => "Ready"
            };
        }
    }

    /// <summary>The short name shown for where the session runs, e.g. "Mac".</summary>
    public string TargetLabel => Placement == SessionPlacement.Local
        ? "This device"
        : Server?.Name ?? "Server";

    /// <summary>
    /// A friendly folder label for the header: the last two path segments,
    /// e.g. "projects/my-app". Falls back to the raw path when it is already short.
    /// </summary>
    public string FolderLabel
    {
        get
        {
            if (!HasWorkingDirectory)
            {
                return "no folder";
            }

            // Backslashes are turned into forward slashes first, so Windows paths are shortened
            // too. For example, "C:\\a\\b\\c\\" becomes "b/c".
            var path = WorkingDirectory.Replace('\\', '/').TrimEnd('/');
            var parts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > 2 ? string.Join('/', parts[^2..]) : path;
        }
    }

    public static SessionTarget Local() => new()
    {
        WorkingDirectory = string.Empty,
        Placement = SessionPlacement.Local,
        Server = null
    };

    /// <summary>
    /// useServer without a device falls back to Local, but the device is still kept on Server.
    /// </summary>
    public static SessionTarget From(
        string? workingDirectory,
        bool useServer,
        PairedDevice? server,
        bool shareRemotely) => new()
    {
        WorkingDirectory = workingDirectory ?? string.Empty,
        Placement = useServer && server is not null
            ? SessionPlacement.Server
            : SessionPlacement.Local,
        Server = server,
        ShareRemotely = shareRemotely
    };
}
