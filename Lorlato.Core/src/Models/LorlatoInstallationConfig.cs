namespace Lorlato.Core.Models;

/// <summary>
/// The root <c>lorlato.json</c>: this machine's installation, not any project.
/// It points at the lorlato-server, the plugin folders and the bug-report sink,
/// and nothing here describes a workspace. Persisted through
/// <see cref="Lorlato.Core.Utils.InstallationConfigStore"/>.
/// </summary>
public sealed class LorlatoInstallationConfig
{
    /// <summary>
    /// Format version of <c>lorlato.json</c>. Independent of the other file formats on purpose:
    /// the installation file does not describe a project, so it must not change version whenever a
    /// project's workspace.json does. Read <see cref="InstallationConfigStore"/> before bumping.
    /// </summary>
    public int FormatVersion { get; set; } = 1;

    /// <summary>An operator-chosen label for this machine ("dev-01", "laptop").</summary>
    public string InstallationName { get; set; } = Environment.MachineName;

    /// <summary>Base address of the configured lorlato-server; null keeps the built-in default.</summary>
    public string? LorlatoServerUrl { get; set; }

    /// <summary>
    /// Extra directories where user-created plugins live, beyond the default under the executable.
    /// Lets a team checkout keep its plugins out of the install directory.
    /// </summary>
    public List<string> PluginDirectories { get; set; } = new();

    /// <summary>Where requests to report a bug are POSTed; null keeps the documented default.</summary>
    public string? BugReportEndpoint { get; set; }

    /// <summary>Whether the IDE asks the server for updates after login.</summary>
    public bool CheckForUpdates { get; set; } = true;

    /// <summary>
    /// Where downloaded updates are staged before being handed to the OS installer. Null uses the
    /// default under the user's profile.
    /// </summary>
    public string? CacheDirectory { get; set; }

    /// <summary>
    /// Whether the database scan looks for containers running on the configured engines. Runs a
    /// bounded <c>docker ps</c> in the background; it never pulls images or starts anything.
    /// </summary>
    public bool DiscoverDatabasesInContainers { get; set; } = true;

    /// <summary>
    /// Whether the database scan lists kubeconfig contexts. Needs a reachable control plane, so a
    /// stopped local cluster only costs the bounded timeout in the background, never the UI.
    /// </summary>
    public bool DiscoverDatabasesInKubernetes { get; set; }

    /// <summary>
    /// Null window geometry means nothing has been saved yet, so the window falls back to its
    /// default size and position.
    /// </summary>
    public double? WindowWidth { get; set; }

    public double? WindowHeight { get; set; }

    public double? WindowX { get; set; }

    public double? WindowY { get; set; }

    public bool WindowMaximized { get; set; }

    /// <summary>
    /// Anything read from disk that this version does not model, written back verbatim. A file saved
    /// by a newer Lorlato must not lose a setting just because this build does not know it yet.
    /// </summary>
    public Dictionary<string, string> Extras { get; set; } = new();
}
