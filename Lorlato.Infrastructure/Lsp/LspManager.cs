using System.Collections.Concurrent;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Lsp;

/// <summary>
/// Starts one language server client per server and workspace on first use, and hands the same
/// running client to every later file of that type.
/// </summary>
public class LspManager(ILspServerRegistry registry) : IAsyncDisposable
{
    private readonly ConcurrentDictionary<(string Server, string Root), Task<ILspClient?>> _clients = new();

    /// <summary>The clients started so far, running or not.</summary>
    public IEnumerable<ILspClient> Clients => _clients.Values
        .Where(t => t.IsCompletedSuccessfully && t.Result is not null)
        .Select(t => t.Result!);

    /// <summary>
    /// Returns the running client for the file's server, starting it if need be; null when no
    /// known server handles the file, it is not installed, or it fails to start.
    /// </summary>
    public async Task<ILspClient?> GetClientAsync(string filePath, string workspaceRoot, CancellationToken cancellationToken = default)
    {
        var definition = registry.FindForFile(filePath);
        if (definition is null || !await registry.IsInstalledAsync(definition, cancellationToken))
            return null;

        var key = (definition.Name, Path.GetFullPath(workspaceRoot));
        var client = await _clients.GetOrAdd(key, _ => StartAsync(definition, key.Item2, cancellationToken));
        if (client is { IsRunning: true })
            return client;

        // A server that died (or never started) is tried afresh next time.
        _clients.TryRemove(key, out _);
        return null;
    }

    /// <summary>One status row per started server, for the status panel.</summary>
    public IReadOnlyList<LspServerStatus> GetStatuses() => Clients.Select(c => new LspServerStatus
    {
        Name = c.Definition.Name,
        Language = c.Definition.Language,
        IsRunning = c.IsRunning,
        StatusText = c.IsRunning ? "Running" : "Stopped",
    }).ToList();

    public async Task StopAllAsync()
    {
        foreach (var client in Clients.ToList())
            await client.StopAsync();
        _clients.Clear();
    }

    public async ValueTask DisposeAsync() => await StopAllAsync();

    private static async Task<ILspClient?> StartAsync(LspServerDefinition definition, string root, CancellationToken cancellationToken)
    {
        var client = new LspClient(definition);
        try
        {
            if (await client.StartAsync(root, cancellationToken))
                return client;
        }
        catch (Exception e) when (e is IOException or InvalidOperationException or OperationCanceledException or System.ComponentModel.Win32Exception)
        {
            // Falls through to stop whatever was started.
        }

        await client.StopAsync();
        return null;
    }
}
