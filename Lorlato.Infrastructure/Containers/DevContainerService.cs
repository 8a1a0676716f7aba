using System.Text.Json;
using System.Text.RegularExpressions;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Containers;

/// <summary>
/// Finds and parses devcontainer.json (JSONC), detects docker and podman, and drives the
/// container life cycle through their command line: build or run, start, stop, remove, logs
/// and exec.
/// </summary>
public sealed partial class DevContainerService : IDevContainerService
{
    private static readonly (string Name, string Command)[] KnownRuntimes = [("Docker", "docker"), ("Podman", "podman")];

    private static readonly JsonDocumentOptions Jsonc = new()
    {
        CommentHandling = JsonCommentHandling.Skip,
        AllowTrailingCommas = true,
    };

    public async Task<IReadOnlyList<ContainerRuntime>> DetectRuntimesAsync(CancellationToken cancellationToken = default)
    {
        var runtimes = new List<ContainerRuntime>();
        foreach (var (name, command) in KnownRuntimes)
        {
            var version = await ContainerCli.RunAsync(command, ["--version"], cancellationToken);
            if (!version.Success) continue;
            var info = await ContainerCli.RunAsync(command, ["info"], cancellationToken);
            runtimes.Add(new ContainerRuntime
            {
                Name = name,
                Command = command,
                IsInstalled = true,
                IsReady = info.Success,
                Version = VersionPattern().Match(version.StdOut).Value,
            });
        }

        return runtimes;
    }

    public DevContainerDefinition FindDefinition(string workspaceRoot)
    {
        string[] candidates =
        [
            Path.Combine(workspaceRoot, ".devcontainer", "devcontainer.json"),
            Path.Combine(workspaceRoot, ".devcontainer.json"),
        ];
        var path = candidates.FirstOrDefault(File.Exists);
        if (path is null && Directory.Exists(Path.Combine(workspaceRoot, ".devcontainer")))
        {
            // Several configurations sit in .devcontainer/<name>/devcontainer.json; the first by name wins.
            path = Directory.GetFiles(Path.Combine(workspaceRoot, ".devcontainer"), "devcontainer.json", SearchOption.AllDirectories)
                .Order(StringComparer.Ordinal)
                .FirstOrDefault();
        }

        return path is null ? null : ParseDefinition(path);
    }

    public DevContainerDefinition ParseDefinition(string configPath)
    {
        using var document = JsonDocument.Parse(File.ReadAllText(configPath), Jsonc);
        var root = document.RootElement;
        var folder = Path.GetDirectoryName(Path.GetFullPath(configPath))!;
        var build = root.TryGetProperty("build", out var b) && b.ValueKind == JsonValueKind.Object ? b : default;

        var definition = new DevContainerDefinition { ConfigPath = configPath };
        definition.Name = Text(root, "name") ?? definition.Name;
        definition.Image = Text(root, "image") ?? string.Empty;
        definition.WorkspaceFolder = Text(root, "workspaceFolder") ?? definition.WorkspaceFolder;
        definition.RemoteUser = Text(root, "remoteUser");
        definition.StartupCommand = Command(root, "postStartCommand") ?? Command(root, "postCreateCommand") ?? string.Empty;
        // Paths in devcontainer.json are relative to the file's own folder.
        var dockerfile = Text(build, "dockerfile") ?? Text(root, "dockerFile");
        var context = Text(build, "context") ?? Text(root, "context");
        definition.DockerFile = dockerfile is null ? null : Path.GetFullPath(Path.Combine(folder, dockerfile));
        definition.Dockerfile = definition.DockerFile ?? string.Empty;
        definition.DockerContext = dockerfile is null ? null : Path.GetFullPath(Path.Combine(folder, context ?? "."));
        definition.ContainerName = "lorlato-" + SlugPattern().Replace(definition.Name.ToLowerInvariant(), "-").Trim('-');

        if (root.TryGetProperty("features", out var features) && features.ValueKind == JsonValueKind.Object)
        {
            definition.Features = features.EnumerateObject().Select(f => f.Name).ToList();
        }

        if (root.TryGetProperty("forwardPorts", out var ports) && ports.ValueKind == JsonValueKind.Array)
        {
            foreach (var port in ports.EnumerateArray())
            {
                // A port is a number, or "service:port" naming another container's port.
                var text = port.ValueKind == JsonValueKind.Number ? port.GetRawText() : port.GetString()?.Split(':').Last();
                if (int.TryParse(text, out var number)) definition.ForwardPorts.Add(new ContainerPortMapping { ContainerPort = number, HostPort = number });
            }
        }

        if (root.TryGetProperty("containerEnv", out var env) && env.ValueKind == JsonValueKind.Object)
        {
            foreach (var pair in env.EnumerateObject()) definition.ContainerEnv[pair.Name] = pair.Value.ToString();
        }

        if (root.TryGetProperty("runArgs", out var runArgs) && runArgs.ValueKind == JsonValueKind.Array)
        {
            definition.RunArgs = runArgs.EnumerateArray().Select(a => a.ToString()).ToList();
        }

        definition.Ports = definition.ForwardPorts;
        definition.Environment = definition.ContainerEnv;
        return definition;
    }

    public async Task<bool> StartAsync(DevContainerDefinition definition, string workspaceRoot, ContainerRuntime runtime, IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        definition.State = ContainerState.Creating;
        var cli = runtime.Command;
        var existing = await ContainerCli.RunAsync(cli, ["inspect", definition.ContainerName], cancellationToken);
        ContainerCliResult result;
        if (existing.Success)
        {
            result = await ContainerCli.RunAsync(cli, ["start", definition.ContainerName], cancellationToken, progress);
        }
        else
        {
            var image = definition.Image;
            if (!string.IsNullOrWhiteSpace(definition.DockerFile))
            {
                image = definition.ContainerName + ":dev";
                var build = await ContainerCli.RunAsync(cli, ["build", "-t", image, "-f", definition.DockerFile, definition.DockerContext ?? workspaceRoot], cancellationToken, progress);
                if (!build.Success) return Failed(definition, build, progress);
            }

            List<string> arguments = ["run", "-d", "--name", definition.ContainerName,
                "-v", $"{Path.GetFullPath(workspaceRoot)}:{definition.WorkspaceFolder}", "-w", definition.WorkspaceFolder];
            arguments.AddRange(PortAndEnvArguments(definition.ForwardPorts, definition.ContainerEnv));
            arguments.AddRange(definition.RunArgs);
            // The container is kept alive so later exec calls have something to run in.
            arguments.AddRange([image, "sleep", "infinity"]);
            result = await ContainerCli.RunAsync(cli, arguments, cancellationToken, progress);
        }

        if (!result.Success) return Failed(definition, result, progress);
        var id = await ContainerCli.RunAsync(cli, ["inspect", "--format", "{{.Id}}", definition.ContainerName], cancellationToken);
        definition.ContainerId = id.Success ? id.StdOut.Trim() : definition.ContainerName;
        definition.State = ContainerState.Running;

        if (!string.IsNullOrWhiteSpace(definition.StartupCommand))
        {
            var output = await ExecAsync(definition, runtime, definition.StartupCommand, cancellationToken);
            progress?.Report(output);
        }

        return true;
    }

    public async Task<bool> StopAsync(DevContainerDefinition definition, ContainerRuntime runtime, CancellationToken cancellationToken = default)
    {
        var stopped = await StopContainerAsync(runtime, Target(definition), cancellationToken);
        if (stopped) definition.State = ContainerState.Stopped;
        return stopped;
    }

    public async Task<string> ExecAsync(DevContainerDefinition definition, ContainerRuntime runtime, string command, CancellationToken cancellationToken = default)
    {
        // Commands run as the definition's remoteUser, where it names one.
        List<string> arguments = string.IsNullOrWhiteSpace(definition.RemoteUser) ? ["exec"] : ["exec", "-u", definition.RemoteUser];
        arguments.AddRange(["-w", definition.WorkspaceFolder, Target(definition), "sh", "-c", command]);
        var result = await ContainerCli.RunAsync(runtime.Command, arguments, cancellationToken);
        return result.Combined;
    }

    public async Task<IReadOnlyList<LiveContainer>> ListContainersAsync(ContainerRuntime runtime, CancellationToken cancellationToken = default)
    {
        var result = await ContainerCli.RunAsync(runtime.Command, ["ps", "--all", "--no-trunc", "--format", "{{json .}}"], cancellationToken);
        if (!result.Success) return [];
        var containers = new List<LiveContainer>();
        foreach (var line in result.StdOut.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            using var row = JsonDocument.Parse(line);
            var r = row.RootElement;
            containers.Add(new LiveContainer
            {
                Id = Text(r, "ID") ?? string.Empty,
                Name = Text(r, "Names") ?? string.Empty,
                Image = Text(r, "Image") ?? string.Empty,
                Status = Text(r, "Status") ?? string.Empty,
                Ports = Text(r, "Ports") ?? string.Empty,
                IsRunning = string.Equals(Text(r, "State"), "running", StringComparison.OrdinalIgnoreCase),
            });
        }

        return containers;
    }

    public async Task<bool> StartContainerAsync(ContainerRuntime runtime, string containerId, CancellationToken cancellationToken = default) =>
        (await ContainerCli.RunAsync(runtime.Command, ["start", containerId], cancellationToken)).Success;

    public async Task<bool> StopContainerAsync(ContainerRuntime runtime, string containerId, CancellationToken cancellationToken = default) =>
        (await ContainerCli.RunAsync(runtime.Command, ["stop", containerId], cancellationToken)).Success;

    public async Task<bool> RemoveContainerAsync(ContainerRuntime runtime, string containerId, bool force = false, CancellationToken cancellationToken = default) =>
        (await ContainerCli.RunAsync(runtime.Command, force ? ["rm", "-f", containerId] : ["rm", containerId], cancellationToken)).Success;

    public async Task<string> CreateContainerAsync(ContainerRuntime runtime, string image, string name, IEnumerable<ContainerPortMapping> ports, IEnumerable<KeyValuePair<string, string>> environment, string? command = null, IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        List<string> arguments = ["create", "--name", name, .. PortAndEnvArguments(ports, environment), image];
        if (!string.IsNullOrWhiteSpace(command)) arguments.AddRange(["sh", "-c", command]);
        var result = await ContainerCli.RunAsync(runtime.Command, arguments, cancellationToken, progress);
        return result.Success ? result.StdOut.Trim() : throw new InvalidOperationException(result.StdErr.Trim());
    }

    public async Task<string> GetContainerLogsAsync(ContainerRuntime runtime, string containerId, int tailLines = 200, CancellationToken cancellationToken = default) =>
        (await ContainerCli.RunAsync(runtime.Command, ["logs", "--tail", tailLines.ToString(), containerId], cancellationToken)).Combined;

    public async Task<string> ExecInContainerAsync(ContainerRuntime runtime, string containerId, string command, CancellationToken cancellationToken = default) =>
        (await ContainerCli.RunAsync(runtime.Command, ["exec", containerId, "sh", "-c", command], cancellationToken)).Combined;

    /// <summary><c>-p host:container</c> (or just the container port for an engine-chosen one) and <c>-e key=value</c>.</summary>
    private static IEnumerable<string> PortAndEnvArguments(IEnumerable<ContainerPortMapping> ports, IEnumerable<KeyValuePair<string, string>> environment) =>
        ports.SelectMany(p => new[] { "-p", p.HostPort > 0 ? $"{p.HostPort}:{p.ContainerPort}" : p.ContainerPort.ToString() })
            .Concat(environment.SelectMany(e => new[] { "-e", $"{e.Key}={e.Value}" }));

    private static string Target(DevContainerDefinition definition) =>
        string.IsNullOrWhiteSpace(definition.ContainerId) ? definition.ContainerName : definition.ContainerId;

    private static bool Failed(DevContainerDefinition definition, ContainerCliResult result, IProgress<string>? progress)
    {
        definition.State = ContainerState.Failed;
        progress?.Report(result.StdErr.Trim());
        return false;
    }

    private static string? Text(JsonElement element, string name) =>
        element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;

    /// <summary>A lifecycle command is a shell line, or an array of words quoted into one.</summary>
    private static string? Command(JsonElement root, string name) =>
        !root.TryGetProperty(name, out var value) ? null
        : value.ValueKind == JsonValueKind.Array ? string.Join(' ', value.EnumerateArray().Select(v => "'" + v.ToString().Replace("'", "'\\''") + "'"))
        : value.ValueKind == JsonValueKind.String ? value.GetString() : null;

    [GeneratedRegex(@"\d+\.\d+(\.\d+)?")]
    private static partial Regex VersionPattern();

    [GeneratedRegex("[^a-z0-9_.-]+")]
    private static partial Regex SlugPattern();
}
