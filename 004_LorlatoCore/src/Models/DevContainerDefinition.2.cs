namespace Lorlato.Core.Models;

/// <summary>
/// Model of a devcontainer.json; Image is used when no DockerFile is given.
/// </summary>
public class DevContainerDefinition
{
    public string Name { get; set; } = "Development Container";
    public string Image { get; set; } = string.Empty;
    /// <summary>
    /// DockerContext is the build context folder used with DockerFile.
    /// </summary>
    public string? DockerFile { get; set; }
    public string? DockerContext { get; set; }
    public List<ContainerPortMapping> ForwardPorts { get; set; } = [];
    public Dictionary<string, string> ContainerEnv { get; set; } = [];
    public string? WorkspaceFolder { get; set; }
    /// <summary>
    /// Extra arguments passed through to the container run command.
    /// </summary>
    public List<string> RunArgs { get; set; } = [];
    public string? RemoteUser { get; set; }
}
