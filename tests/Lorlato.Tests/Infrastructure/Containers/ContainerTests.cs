/*
 * Runs DevContainerService, DockerContainerInspector and DatabaseDiscoveryService against the
 * docker executable in stubs/docker, which the static constructor puts first on PATH so every
 * docker call in the process resolves there. Each instance points DOCKER_STANDIN_HOME at its own
 * temp folder, so containers made by one test are absent from the next, and Dispose deletes the
 * folder. One test creates a PostgreSQL container and a non-database one and checks that
 * inspection and discovery keep only the database. The other takes a devcontainer.json through
 * parse, start, list, exec, logs, stop and remove.
 */
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Containers;
using Lorlato.Infrastructure.Databases;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Containers;

/// <summary>Through the docker stand-in (stubs/docker), put first on PATH with its own record folder.</summary>
/// <remarks>In the App tests' collection: both point the stand-in's record folder elsewhere for a while.</remarks>
[Collection(nameof(Lorlato.Tests.App.ProgramStartTests))]
public class ContainerTests : IDisposable
{
    /// <summary>
    /// Static field initializers run before the static constructor body, so this path is ready when
    /// the constructor edits PATH.
    /// </summary>
    private static readonly string StandIn = Path.Combine(RepoRoot(), "stubs", "docker");
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh, empty record folder.
    /// </summary>
    private readonly string _records = Directory.CreateTempSubdirectory("docker-standin").FullName;
    private readonly DevContainerService _service = new();

    static ContainerTests()
    {
        // Runs once per process, so the folder is added to PATH a single time and shadows any
        // docker installed on the machine.
        Environment.SetEnvironmentVariable("PATH", StandIn + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    public ContainerTests()
    {
        // Each test class instance gets its own container records; the tests in this class run one at a time.
        Environment.SetEnvironmentVariable("DOCKER_STANDIN_HOME", _records);
    }

    /// <summary>
    /// Deleting the folder recursively also discards every container recorded in it during the
    /// test.
    /// </summary>
    public void Dispose() => Directory.Delete(_records, recursive: true);

    private static string RepoRoot()
    {
        // Climbs from the test output folder until it finds Lorlato.sln; if no ancestor has it,
        // Parent eventually yields null and the loop throws.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Lorlato.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }

    [Fact]
    public async Task Inspector_and_discovery_find_the_database_in_a_running_container()
    {
        // Other runtimes may be detected, but exactly one must have the command "docker".
        var docker = Assert.Single(await _service.DetectRuntimesAsync(), r => r.Command == "docker");
        Assert.True(docker.IsReady);
        // The POSTGRES_USER and POSTGRES_DB values are what the inspector later reports as
        // SuggestedUser and SuggestedDatabase, and host port 15432 maps to 5432.
        var db = await _service.CreateContainerAsync(docker, "docker.io/library/postgres:16.2", "shop-db",
            [new ContainerPortMapping { HostPort = 15432, ContainerPort = 5432 }],
            [new("POSTGRES_USER", "app"), new("POSTGRES_DB", "shop")]);
        // This container has no ports and is never started, so the Single below also proves it is
        // left out.
        await _service.CreateContainerAsync(docker, "alpine:3", "not-a-db", [], []);
        Assert.True(await _service.StartContainerAsync(docker, db));

        var endpoint = Assert.Single(await new DockerContainerInspector().InspectAsync());
        Assert.Equal(("shop-db", DatabaseEngine.PostgreSql, "localhost", 15432, 5432, "app", "shop"),
            (endpoint.ContainerName, endpoint.Engine, endpoint.Host, endpoint.HostPort, endpoint.ContainerPort, endpoint.SuggestedUser, endpoint.SuggestedDatabase));

        // ScanLocalPorts is off, so the one profile can only come from the container, named in
        // DiscoveredFrom.
        var found = await new DatabaseDiscoveryService(new DockerContainerInspector()).DiscoverAsync(new DatabaseDiscoveryOptions { ScanLocalPorts = false });
        var profile = Assert.Single(found.Profiles);
        Assert.Equal((DatabaseDiscoverySource.Container, "shop-db", 15432, "app"), (profile.Discovery, profile.DiscoveredFrom, profile.Port, profile.Username));
    }

    [Fact]
    public async Task A_dev_container_is_parsed_started_listed_execd_logged_stopped_and_removed()
    {
        var workspace = Directory.CreateTempSubdirectory("devcontainer").FullName;
        Directory.CreateDirectory(Path.Combine(workspace, ".devcontainer"));
        // The file uses line and block comments and trailing commas, so FindDefinition must accept
        // JSON with comments rather than strict JSON.
        File.WriteAllText(Path.Combine(workspace, ".devcontainer", "devcontainer.json"), """
            // Lorlato dev container
            {
              "name": "Web App", /* shown in the picker */
              "image": "mcr.microsoft.com/devcontainers/base:bookworm",
              "forwardPorts": [3000, "db:5432"],
              "containerEnv": { "GREETING": "hi" },
              "features": { "ghcr.io/devcontainers/features/node:1": {}, },
              "postStartCommand": ["sh", "-c", "echo started > started.txt"],
            }
            """);
        var docker = (await _service.DetectRuntimesAsync()).First(r => r.Command == "docker");

        var definition = _service.FindDefinition(workspace);
        // The container name is derived from "Web App" as "lorlato-web-app", and the workspace
        // folder is /workspace because the file sets none.
        Assert.Equal(("Web App", "lorlato-web-app", "/workspace"), (definition.Name, definition.ContainerName, definition.WorkspaceFolder));
        // The entry "db:5432" contributes only its container port, 5432.
        Assert.Equal([3000, 5432], definition.ForwardPorts.Select(p => p.ContainerPort));
        Assert.Equal("hi", definition.ContainerEnv["GREETING"]);
        Assert.Single(definition.Features);

        Assert.True(await _service.StartAsync(definition, workspace, docker));
        Assert.Equal(ContainerState.Running, definition.State);
        // started.txt appears in the host workspace, so postStartCommand ran inside the mounted
        // workspace.
        Assert.True(File.Exists(Path.Combine(workspace, "started.txt")));
        Assert.Contains(await _service.ListContainersAsync(docker), c => c.Name == "lorlato-web-app" && c.IsRunning && c.Ports.Contains("3000->3000"));
        // The output shows both the working directory and the GREETING value from containerEnv.
        Assert.Equal($"{workspace} hi", (await _service.ExecAsync(definition, docker, "echo \"$(pwd) $GREETING\"")).Trim());

        // The trailing argument is the container's command: it prints three lines and exits.
        var logger = await _service.CreateContainerAsync(docker, "alpine:3", "logger", [], [], "echo one; echo two; echo three");
        await _service.StartContainerAsync(docker, logger);
        var logs = string.Empty;
        // Polls up to 50 times, 100 ms apart, until "three" shows up; tailLines 2 keeps only the
        // last two lines.
        for (var i = 0; i < 50 && !logs.Contains("three"); i++, await Task.Delay(100)) logs = await _service.GetContainerLogsAsync(docker, logger, tailLines: 2);
        Assert.Equal("two\nthree", logs.Trim());
        // The logger has already exited, so exec answers with a "not running" message instead of
        // running.
        Assert.Contains("not running", await _service.ExecInContainerAsync(docker, logger, "true"));

        // Removing the dev container while it runs fails, so it must be stopped first.
        Assert.False(await _service.RemoveContainerAsync(docker, definition.ContainerId));
        Assert.True(await _service.StopAsync(definition, docker));
        Assert.Equal(ContainerState.Stopped, definition.State);
        Assert.True(await _service.RemoveContainerAsync(docker, definition.ContainerId));
        Assert.DoesNotContain(await _service.ListContainersAsync(docker), c => c.Name == "lorlato-web-app");
        Directory.Delete(workspace, recursive: true);
    }
}
