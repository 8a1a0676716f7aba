/*
 * Keeps tools, resources, MCP server definitions and live clients in four concurrent dictionaries
 * with ordinal keys. In-process tools and resources are stored with their own handlers.
 * ConnectServerAsync opens a client for a registered server: over stdio when it has no Url, over
 * HTTP otherwise. It then registers each remote tool as "server.tool" with a handler that forwards
 * the call, and, when the server declares the capability, its resources tagged with the server
 * name. DisconnectServerAsync removes tools by that prefix and resources by that tag, then
 * disposes the client. ExecuteToolAsync serves both kinds the same way.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using ModelContextProtocol.Client;
using ModelContextProtocol.Protocol;

namespace Lorlato.McpServer;

/// <summary>
/// The IDE's MCP tool and resource registry. Tools and resources registered in process are
/// executed by their own handlers; those of a connected outside MCP server are relayed to it
/// through the ModelContextProtocol client.
/// </summary>
public sealed class LorlatoMcpBridge : IMcpServerBridge, IAsyncDisposable
{
    /// <summary>
    /// Keyed by tool name; registering the same name again replaces the earlier definition and
    /// handler.
    /// </summary>
    private readonly ConcurrentDictionary<string, (McpToolDefinition Definition, Func<string, Task<McpToolResult>> Handler)> _tools = new(StringComparer.Ordinal);
    /// <summary>
    /// Server is null for in-process resources and the server name for relayed ones;
    /// DisconnectServerAsync uses it to find what to drop.
    /// </summary>
    private readonly ConcurrentDictionary<string, (McpResourceDefinition Definition, Func<CancellationToken, Task<string>> Reader, string? Server)> _resources = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, McpServerDefinition> _servers = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds only servers currently connected, keyed by the name they were registered under.
    /// </summary>
    private readonly ConcurrentDictionary<string, McpClient> _clients = new(StringComparer.Ordinal);

    /// <summary>
    /// Sorted by ordinal name, so the order does not depend on registration order.
    /// </summary>
    public IReadOnlyList<McpToolDefinition> GetRegisteredTools() => _tools.Values.Select(t => t.Definition).OrderBy(t => t.Name, StringComparer.Ordinal).ToList();

    public IReadOnlyList<McpResourceDefinition> GetRegisteredResources() => _resources.Values.Select(r => r.Definition).OrderBy(r => r.Uri, StringComparer.Ordinal).ToList();

    /// <summary>An unknown tool, or a handler that throws, gives an error result rather than an exception.</summary>
    public async Task<McpToolResult> ExecuteToolAsync(McpToolCall call, CancellationToken cancellationToken = default)
    {
        if (!_tools.TryGetValue(call.ToolName, out var tool))
            return new McpToolResult { IsError = true, Content = $"Unknown tool '{call.ToolName}'." };
        try
        {
            // Blank arguments become "{}", so a remote handler always receives a JSON object.
            // WaitAsync stops the wait on cancellation but does not stop the handler itself.
            return await tool.Handler(string.IsNullOrWhiteSpace(call.ArgumentsJson) ? "{}" : call.ArgumentsJson).WaitAsync(cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Cancellation still propagates; any other exception becomes an error result carrying
            // its message.
            return new McpToolResult { IsError = true, Content = e.Message };
        }
    }

    /// <exception cref="KeyNotFoundException">No resource has that URI.</exception>
    public Task<string> ReadResourceAsync(string uri, CancellationToken cancellationToken = default) =>
        _resources.TryGetValue(uri, out var resource)
            ? resource.Reader(cancellationToken)
            : throw new KeyNotFoundException($"Unknown resource '{uri}'.");

    public void RegisterTool(McpToolDefinition definition, Func<string, Task<McpToolResult>> handler) =>
        _tools[definition.Name] = (definition, handler);

    /// <summary>
    /// A null server tag marks the resource as in-process, so no disconnect removes it.
    /// </summary>
    public void RegisterResource(McpResourceDefinition definition, Func<CancellationToken, Task<string>> reader) =>
        _resources[definition.Uri] = (definition, reader, null);

    public IReadOnlyList<McpServerDefinition> GetRegisteredServers() => _servers.Values.OrderBy(s => s.Name, StringComparer.Ordinal).ToList();

    /// <summary>
    /// Only records the definition, replacing one of the same name; nothing connects until
    /// ConnectServerAsync.
    /// </summary>
    public void RegisterServer(McpServerDefinition server) => _servers[server.Name] = server;

    /// <exception cref="KeyNotFoundException">No server is registered under that name.</exception>
    public async Task<IReadOnlyList<McpToolDefinition>> ConnectServerAsync(string serverName, CancellationToken cancellationToken = default)
    {
        if (!_servers.TryGetValue(serverName, out var server))
            throw new KeyNotFoundException($"No MCP server named '{serverName}'.");
        // Reconnecting first drops the previous client, tools and resources, so none are left
        // behind from the old session.
        await DisconnectServerAsync(serverName);
        // Environment values are cast to nullable strings to fit the options' dictionary type.
        IClientTransport transport = string.IsNullOrWhiteSpace(server.Url)
            ? new StdioClientTransport(new StdioClientTransportOptions
            {
                Name = server.Name,
                Command = server.Command,
                Arguments = server.Arguments,
                EnvironmentVariables = server.Environment.ToDictionary(p => p.Key, p => (string?)p.Value),
            })
            : new HttpClientTransport(new HttpClientTransportOptions { Name = server.Name, Endpoint = new Uri(server.Url) });
        // If creation throws, nothing is stored for this server, but the earlier disconnect has
        // already happened.
        var client = await McpClient.CreateAsync(transport, cancellationToken: cancellationToken);
        _clients[serverName] = client;

        var added = new List<McpToolDefinition>();
        foreach (var tool in await client.ListToolsAsync(cancellationToken: cancellationToken))
        {
            // Server "files" with tool "read" gives "files.read", which keeps same-named tools of
            // different servers apart.
            var definition = new McpToolDefinition
            {
                Name = $"{serverName}.{tool.Name}",
                Description = tool.Description,
                InputSchemaJson = tool.JsonSchema.GetRawText(),
            };
            // Copied per iteration, so each handler calls the remote's own unprefixed tool name.
            var remoteName = tool.Name;
            RegisterTool(definition, arguments => CallRemoteAsync(client, remoteName, arguments));
            added.Add(definition);
        }
        // Resources are keyed by URI, so a relayed one replaces an in-process one with the same
        // URI. Reading joins only the text contents.
        if (client.ServerCapabilities.Resources is not null)
            foreach (var resource in await client.ListResourcesAsync(cancellationToken: cancellationToken))
                _resources[resource.Uri] = (
                    new McpResourceDefinition { Uri = resource.Uri, Name = resource.Name, Description = resource.Description ?? string.Empty, MimeType = resource.MimeType ?? "text/plain" },
                    async ct => string.Concat((await client.ReadResourceAsync(resource.Uri, cancellationToken: ct)).Contents.OfType<TextResourceContents>().Select(c => c.Text)),
                    serverName);
        // Returns just the tools added; resources are not included.
        return added;
    }

    public async Task DisconnectServerAsync(string serverName)
    {
        // Tools are removed by prefix even when no client is connected; "files" removes
        // "files.read".
        foreach (var name in _tools.Keys.Where(k => k.StartsWith(serverName + ".", StringComparison.Ordinal)))
            _tools.TryRemove(name, out _);
        // When the server is not connected, the method ends here and its resources stay.
        if (!_clients.TryRemove(serverName, out var client)) return;
        foreach (var (uri, _) in _resources.Where(r => r.Value.Server == serverName))
            _resources.TryRemove(uri, out _);
        await client.DisposeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Keys are copied first because each disconnect removes entries from _clients.
        foreach (var name in _clients.Keys.ToList())
            await DisconnectServerAsync(name);
    }

    private static async Task<McpToolResult> CallRemoteAsync(McpClient client, string toolName, string argumentsJson)
    {
        // The arguments must be a JSON object; each value is passed on as a boxed JsonElement.
        var arguments = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(argumentsJson)!
            .ToDictionary(p => p.Key, p => (object?)p.Value);
        var result = await client.CallToolAsync(toolName, arguments);
        // IsError is true only when the server explicitly set it. Text blocks are joined by
        // newlines, and blocks of other kinds are left out.
        return new McpToolResult
        {
            IsError = result.IsError == true,
            Content = string.Join("\n", result.Content.OfType<TextContentBlock>().Select(c => c.Text)),
        };
    }
}
