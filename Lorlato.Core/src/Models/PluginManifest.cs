namespace Lorlato.Core.Models;

/// <summary>
/// The declaration at the head of a plugin package: its identity, the executable to launch and the commands it contributes.
/// </summary>
public class PluginManifest
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Version { get; set; } = "1.0.0";
    public string EntryPointExecutable { get; set; } = string.Empty;
    public string Arguments { get; set; } = string.Empty;
    public string WorkingDirectory { get; set; } = string.Empty;
    public List<string> ContributedCommands { get; set; } = new();
}
