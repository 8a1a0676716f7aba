/*
 * Adds build and run settings to the devcontainer definition: Dockerfile, build context, ports,
 * environment, extra run arguments and user.
 */
namespace Lorlato.Core.Models;

public partial class DevContainerDefinition
{
    public string? DockerFile { get; set; }
    public string? DockerContext { get; set; }
    public List<ContainerPortMapping> ForwardPorts { get; set; } = [];
    public Dictionary<string, string> ContainerEnv { get; set; } = [];
    public List<string> RunArgs { get; set; } = [];
    public string? RemoteUser { get; set; }
}
