namespace Lorlato.App.ViewModels;

/// <summary>An MCP server the market lists (McpMarketSeed), which the MCP view can install.</summary>
public sealed class McpMarketEntry
{
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string TransportType { get; set; } = "Stdio";
    public string CommandOrEndpoint { get; set; } = string.Empty;
    public int ToolCount { get; set; }
    public List<string> ExposedTools { get; set; } = [];
    public string GitHubUrl { get; set; } = string.Empty;
}
