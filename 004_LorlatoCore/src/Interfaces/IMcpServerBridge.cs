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
}
