using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Real devcontainer detection, parsing and orchestration over Docker / Podman.
/// </summary>
public interface IDevContainerService
{
    /// <summary>
    /// Lists the container CLIs found on this machine; every other call takes one of these as its
    /// runtime.
    /// </summary>
    Task<IReadOnlyList<ContainerRuntime>> DetectRuntimesAsync(CancellationToken cancellationToken = default);

    /// <summary>Returns the devcontainer.json found in the workspace root, if any.</summary>
    DevContainerDefinition FindDefinition(string workspaceRoot);

    /// <summary>Parses a devcontainer.json file. JSONC comments are supported.</summary>
    DevContainerDefinition ParseDefinition(string configPath);

    /// <summary>Builds and starts the container, streaming build output through <paramref name="progress"/>.</summary>
    Task<bool> StartAsync(DevContainerDefinition definition, string workspaceRoot, ContainerRuntime runtime, IProgress<string>? progress = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Stops the container started for this definition; returns false rather than throwing when the
    /// runtime reports failure.
    /// </summary>
    Task<bool> StopAsync(DevContainerDefinition definition, ContainerRuntime runtime, CancellationToken cancellationToken = default);

    /// <summary>Runs a command inside the running container, returning combined output.</summary>
    Task<string> ExecAsync(DevContainerDefinition definition, ContainerRuntime runtime, string command, CancellationToken cancellationToken = default);

    // ---------------- container manager (list / control all containers) ----------------

    /// <summary>Lists every container on the runtime — running and stopped — via <c>&lt;cli&gt; ps --all</c>.</summary>
    Task<IReadOnlyList<LiveContainer>> ListContainersAsync(ContainerRuntime runtime, CancellationToken cancellationToken = default);

    /// <summary>
    /// Acts on any container by its runtime id, not only ones created from a devcontainer
    /// definition.
    /// </summary>
    Task<bool> StartContainerAsync(ContainerRuntime runtime, string containerId, CancellationToken cancellationToken = default);

    Task<bool> StopContainerAsync(ContainerRuntime runtime, string containerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// When force is false, a running container is expected to be refused by the runtime rather
    /// than killed.
    /// </summary>
    Task<bool> RemoveContainerAsync(ContainerRuntime runtime, string containerId, bool force = false, CancellationToken cancellationToken = default);

    /// <summary>Creates (but does not start) a container, driven by plain image/name/port inputs rather than a devcontainer.json.</summary>
    Task<string> CreateContainerAsync(ContainerRuntime runtime, string image, string name, IEnumerable<ContainerPortMapping> ports, IEnumerable<KeyValuePair<string, string>> environment, string? command = null, IProgress<string>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// tailLines bounds how much log history comes back; the default keeps only the last 200 lines.
    /// </summary>
    Task<string> GetContainerLogsAsync(ContainerRuntime runtime, string containerId, int tailLines = 200, CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs a command in an arbitrary container by id, unlike ExecAsync, which resolves the
    /// container from a definition.
    /// </summary>
    Task<string> ExecInContainerAsync(ContainerRuntime runtime, string containerId, string command, CancellationToken cancellationToken = default);
}
