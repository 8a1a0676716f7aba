using Lorlato.Core.Models;
using Lorlato.Infrastructure.Plugins;
using Lorlato.McpServer;
using Xunit;

namespace Lorlato.Tests.Infrastructure.McpAndPlugins;

public class McpAndPluginTests
{
    internal static string Script(string code)
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "script.py");
        File.WriteAllText(path, code);
        return path;
    }

    [Fact]
    public async Task A_registered_tool_executes_and_failures_come_back_as_error_results()
    {
        var bridge = new LorlatoMcpBridge();
        bridge.RegisterTool(new McpToolDefinition { Name = "echo" }, args => Task.FromResult(new McpToolResult { Content = args }));
        bridge.RegisterTool(new McpToolDefinition { Name = "fail" }, _ => throw new InvalidOperationException("broken"));
        bridge.RegisterResource(new McpResourceDefinition { Uri = "lorlato://readme" }, _ => Task.FromResult("hello"));

        var echoed = await bridge.ExecuteToolAsync(new McpToolCall { ToolName = "echo", ArgumentsJson = "{\"a\":1}" });
        var unknown = await bridge.ExecuteToolAsync(new McpToolCall { ToolName = "nope" });
        var failed = await bridge.ExecuteToolAsync(new McpToolCall { ToolName = "fail" });

        Assert.Equal(["echo", "fail"], bridge.GetRegisteredTools().Select(t => t.Name));
        Assert.Equal((false, "{\"a\":1}"), (echoed.IsError, echoed.Content));
        Assert.Equal((true, "Unknown tool 'nope'."), (unknown.IsError, unknown.Content));
        Assert.Equal((true, "broken"), (failed.IsError, failed.Content));
        Assert.Equal("hello", await bridge.ReadResourceAsync("lorlato://readme"));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => bridge.ReadResourceAsync("lorlato://other"));
    }

    internal const string McpServer = """
        import sys, json
        for line in sys.stdin:
            m = json.loads(line)
            if "id" not in m: continue
            p = m.get("params") or {}
            if m["method"] == "initialize":
                r = {"protocolVersion": p["protocolVersion"], "capabilities": {"tools": {}}, "serverInfo": {"name": "t", "version": "1"}}
            elif m["method"] == "tools/list":
                r = {"tools": [{"name": "shout", "description": "upper-cases", "inputSchema": {"type": "object"}}]}
            elif m["method"] == "tools/call":
                r = {"content": [{"type": "text", "text": p["arguments"]["text"].upper()}], "isError": False}
            else:
                print(json.dumps({"jsonrpc": "2.0", "id": m["id"], "error": {"code": -32601, "message": "no"}}), flush=True); continue
            print(json.dumps({"jsonrpc": "2.0", "id": m["id"], "result": r}), flush=True)
        """;

    [Fact]
    public async Task An_outside_stdio_server_is_connected_and_its_tools_relayed()
    {
        await using var bridge = new LorlatoMcpBridge();
        bridge.RegisterServer(new McpServerDefinition { Name = "t", Command = "python3", Arguments = [Script(McpServer)] });

        var tools = await bridge.ConnectServerAsync("t");
        var result = await bridge.ExecuteToolAsync(new McpToolCall { ToolName = "t.shout", ArgumentsJson = "{\"text\":\"hi\"}" });
        await bridge.DisconnectServerAsync("t");

        Assert.Equal("t.shout", tools.Single().Name);
        Assert.Equal((false, "HI"), (result.IsError, result.Content));
        Assert.Empty(bridge.GetRegisteredTools());
        await Assert.ThrowsAsync<KeyNotFoundException>(() => bridge.ConnectServerAsync("missing"));
    }

    private const string Plugin = """
        import sys, json
        for line in sys.stdin:
            m = json.loads(line)
            if m["method"] == "crash": sys.exit(3)
            r = {"result": sum(m["params"])} if m["method"] == "add" else {"error": {"code": -32601, "message": "no method " + m["method"]}}
            r.update(jsonrpc="2.0", id=m["id"])
            print(json.dumps(r), flush=True)
        """;

    [Fact]
    public async Task A_plugin_method_is_called_and_the_plugin_stopped()
    {
        await using var host = new PluginHostService();
        var manifest = new PluginManifest { Id = "calc", EntryPointExecutable = "python3", Arguments = Script(Plugin) };

        Assert.True(await host.StartPluginAsync(manifest));
        var sum = await host.CallPluginMethodAsync("calc", "add", "[2, 3]");
        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => host.CallPluginMethodAsync("calc", "divide", "[]"));
        Assert.Equal("calc", host.GetActivePlugins().Single().Id);
        await host.StopPluginAsync("calc");

        Assert.Equal("5", sum);
        Assert.Contains("no method divide", refused.Message);
        Assert.Empty(host.GetActivePlugins());
        await Assert.ThrowsAsync<InvalidOperationException>(() => host.CallPluginMethodAsync("calc", "add", "[1]"));
        Assert.False(await host.StartPluginAsync(new PluginManifest { Id = "x", EntryPointExecutable = "/nonexistent/plugin" }));
    }

    [Fact]
    public async Task A_plugin_that_exits_mid_call_fails_the_call_and_leaves_the_active_list()
    {
        await using var host = new PluginHostService();
        await host.StartPluginAsync(new PluginManifest { Id = "calc", EntryPointExecutable = "python3", Arguments = Script(Plugin) });

        var crash = await Assert.ThrowsAsync<InvalidOperationException>(() => host.CallPluginMethodAsync("calc", "crash", "null"));

        Assert.Contains("exited", crash.Message);
        Assert.Empty(host.GetActivePlugins());
    }
}
