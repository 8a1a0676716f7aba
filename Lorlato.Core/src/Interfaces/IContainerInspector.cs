namespace Lorlato.Core.Interfaces;

/// <summary>
/// Looks at the containers running on this machine and reports the database engines in them,
/// interpreted by <see cref="ContainerImageGuesser"/>.
/// </summary>
public interface IContainerInspector
{
    /// <summary>Database endpoints in the running containers; empty when no container runtime answers.</summary>
    Task<IReadOnlyList<ContainerDatabaseEndpoint>> InspectAsync(CancellationToken cancellationToken = default);
}
