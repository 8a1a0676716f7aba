using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Exposes IDE tools and resources to agents over MCP.
/// </summary>
public interface IMcpServerBridge
{
    IReadOnlyList<McpToolDefinition> GetRegisteredTools();
    IReadOnlyList<McpResourceDefinition> GetRegisteredResources();

    /// <summary>
    /// The call is dispatched to the handler given to RegisterTool for that tool's name.
    /// </summary>
    Task<McpToolResult> ExecuteToolAsync(McpToolCall call, CancellationToken cancellationToken = default);

    Task<string> ReadResourceAsync(string uri, CancellationToken cancellationToken = default);

    // Registers a tool together with the handler that executes it.
    void RegisterTool(McpToolDefinition definition, Func<string, Task<McpToolResult>> handler);

    /// <summary>
    /// Registers a resource together with the reader that returns its text.
    /// </summary>
    void RegisterResource(McpResourceDefinition definition, Func<CancellationToken, Task<string>> reader);

    /// <summary>
    /// Outside MCP servers known to the bridge (from installed extensions or the MCP panel).
    /// </summary>
    IReadOnlyList<McpServerDefinition> GetRegisteredServers();

    /// <summary>
    /// A server registered again under the same name replaces the earlier definition.
    /// </summary>
    void RegisterServer(McpServerDefinition server);

    /// <summary>
    /// Connects to a registered server (its stdio command, or its URL) and registers its tools and
    /// resources, each tool named "server.tool"; returns those tools.
    /// </summary>
    Task<IReadOnlyList<McpToolDefinition>> ConnectServerAsync(string serverName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Closes the connection and removes the server's tools and resources.
    /// </summary>
    Task DisconnectServerAsync(string serverName);
}
