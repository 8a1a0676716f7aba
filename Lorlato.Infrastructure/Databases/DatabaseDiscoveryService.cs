using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Databases;

/// <summary>What one discovery pass found, and the notes on scans that could not run.</summary>
public sealed class DatabaseDiscoveryResult
{
    public List<DatabaseConnectionProfile> Profiles { get; } = [];
    public List<string> Notes { get; } = [];
}

/// <summary>
/// Finds databases to connect to: engines listening on their usual ports on this machine (and
/// on <see cref="DatabaseDiscoveryOptions.ExtraHosts"/>), engines in containers through the
/// <see cref="IContainerInspector"/>, and, when asked, database services in the current
/// Kubernetes context through kubectl. Every profile says where it came from.
/// </summary>
public sealed class DatabaseDiscoveryService
{
    private static readonly DatabaseEngine[] ScannedEngines =
    [
        DatabaseEngine.PostgreSql, DatabaseEngine.MySql, DatabaseEngine.SqlServer, DatabaseEngine.Oracle,
        DatabaseEngine.CockroachDb, DatabaseEngine.MongoDb, DatabaseEngine.CouchDb, DatabaseEngine.Redis,
        DatabaseEngine.Memcached, DatabaseEngine.Cassandra, DatabaseEngine.Elasticsearch,
    ];

    private readonly IContainerInspector? _containerInspector;

    public DatabaseDiscoveryService(IContainerInspector? containerInspector)
    {
        _containerInspector = containerInspector;
    }

    public async Task<DatabaseDiscoveryResult> DiscoverAsync(DatabaseDiscoveryOptions? options = null, CancellationToken cancellationToken = default)
    {
        options ??= new DatabaseDiscoveryOptions();
        var result = new DatabaseDiscoveryResult();
        using var budget = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        budget.CancelAfter(options.Timeout);

        if (options.ScanContainers)
        {
            if (_containerInspector is null)
            {
                result.Notes.Add("Container scan unavailable: no container inspector is configured.");
            }
            else
            {
                foreach (var endpoint in await _containerInspector.InspectAsync(budget.Token))
                {
                    result.Profiles.Add(Profile(endpoint.Engine, endpoint.Host, endpoint.HostPort, DatabaseDiscoverySource.Container,
                        endpoint.ContainerName, endpoint.SuggestedUser, endpoint.SuggestedDatabase));
                }
            }
        }

        if (options.ScanLocalPorts)
        {
            var hosts = new[] { "127.0.0.1" }.Concat(options.ExtraHosts.Where(h => !string.IsNullOrWhiteSpace(h))).Distinct();
            var probes = hosts.SelectMany(host => ScannedEngines.Select(engine => ProbeAsync(host, engine, budget.Token))).ToList();
            foreach (var profile in (await Task.WhenAll(probes)).OfType<DatabaseConnectionProfile>())
            {
                // A container's published port answers the scan too; the container's profile is richer.
                var local = profile.Host == "127.0.0.1";
                if (!result.Profiles.Any(p => p.Port == profile.Port && (p.Host == profile.Host || (local && p.Host == "localhost"))))
                {
                    result.Profiles.Add(profile);
                }
            }
        }

        if (options.ScanKubernetes)
        {
            await ScanKubernetesAsync(result, budget.Token);
        }

        return result;
    }

    /// <summary>Connects to an engine's usual port; MySQL's port is told apart from MariaDB's by the server greeting.</summary>
    private static async Task<DatabaseConnectionProfile?> ProbeAsync(string host, DatabaseEngine engine, CancellationToken cancellationToken)
    {
        var port = DatabaseConnectionProfile.DefaultPort(engine);
        using var client = new TcpClient();
        using var attempt = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        attempt.CancelAfter(TimeSpan.FromSeconds(1.5));
        try
        {
            await client.ConnectAsync(host, port, attempt.Token);
            if (engine == DatabaseEngine.MySql)
            {
                // The server speaks first: a handshake packet carrying its version string.
                var greeting = new byte[128];
                var read = await client.GetStream().ReadAsync(greeting, attempt.Token);
                if (Encoding.ASCII.GetString(greeting, 0, read).Contains("MariaDB", StringComparison.OrdinalIgnoreCase))
                {
                    engine = DatabaseEngine.MariaDb;
                }
            }
        }
        catch (Exception ex) when (ex is SocketException or OperationCanceledException or IOException)
        {
            return null;
        }

        return Profile(engine, host, port, DatabaseDiscoverySource.LocalScan, $"{host}:{port}", null, null);
    }

    /// <summary>Lists the current context's services whose ports are a database engine's usual port.</summary>
    private static async Task ScanKubernetesAsync(DatabaseDiscoveryResult result, CancellationToken cancellationToken)
    {
        var start = new ProcessStartInfo("kubectl", "get services --all-namespaces -o json")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        string json;
        try
        {
            using var process = Process.Start(start)!;
            var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
            var error = process.StandardError.ReadToEndAsync(cancellationToken);
            await process.WaitForExitAsync(cancellationToken);
            if (process.ExitCode != 0)
            {
                result.Notes.Add("Kubernetes scan failed: " + (await error).Trim());
                return;
            }

            json = await output;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            result.Notes.Add("Kubernetes scan unavailable: kubectl is not installed.");
            return;
        }
        catch (OperationCanceledException)
        {
            result.Notes.Add("Kubernetes scan timed out.");
            return;
        }

        using var document = JsonDocument.Parse(json);
        foreach (var service in document.RootElement.GetProperty("items").EnumerateArray())
        {
            var metadata = service.GetProperty("metadata");
            var name = metadata.GetProperty("name").GetString();
            var ns = metadata.GetProperty("namespace").GetString();
            if (!service.GetProperty("spec").TryGetProperty("ports", out var ports)) continue;
            foreach (var port in ports.EnumerateArray())
            {
                var number = port.GetProperty("port").GetInt32();
                var engine = ScannedEngines.Cast<DatabaseEngine?>().FirstOrDefault(e => DatabaseConnectionProfile.DefaultPort(e!.Value) == number);
                if (engine is not null)
                {
                    result.Profiles.Add(Profile(engine.Value, $"{name}.{ns}.svc", number, DatabaseDiscoverySource.Kubernetes, $"{ns}/{name}", null, null));
                }
            }
        }
    }

    private static DatabaseConnectionProfile Profile(DatabaseEngine engine, string host, int port, DatabaseDiscoverySource source, string from, string? user, string? database) => new()
    {
        Name = $"{engine} on {host}:{port}",
        Engine = engine,
        Host = host,
        Port = port,
        Username = user ?? string.Empty,
        Database = database,
        Discovery = source,
        DiscoveredFrom = from,
    };
}
