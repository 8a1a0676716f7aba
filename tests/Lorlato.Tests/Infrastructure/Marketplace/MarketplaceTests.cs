/*
 * Tests the Open VSX marketplace client, the extension analyzer and the installer using .vsix
 * archives built while the test runs. WriteVsix zips a package.json serialized from an anonymous
 * object together with a snippet file and a server script. One test serves two such archives from
 * a local registry on a free port, then searches, installs and checks the MCP servers, language
 * servers and snippets that become available. The other tests give manifests straight to the
 * analyzer and check that an archive without a manifest is refused.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Marketplace;
using Lorlato.McpServer;
using OpenVsxStandIn;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Marketplace;

public class MarketplaceTests
{
    /// <summary>
    /// Contributes a language, a server-path setting, a snippet pack, an MCP server, a theme and a
    /// debugger, so one manifest reaches every path the analyzer has: items, counted features and
    /// unsupported features.
    /// </summary>
    internal static readonly object YamlTools = new
    {
        name = "yaml-tools", publisher = "acme", version = "1.2.0", displayName = "YAML Tools", description = "YAML language support",
        main = "./out/extension.js",
        contributes = new
        {
            languages = new[] { new { id = "yaml", aliases = new[] { "YAML" }, extensions = new[] { ".yml", ".yaml" } } },
            configuration = new { properties = new Dictionary<string, object> { ["yaml.server.path"] = new { type = "string", @default = "server/yaml-ls" } } },
            snippets = new[] { new { language = "yaml", path = "./snippets/yaml.json" } },
            mcpServers = new Dictionary<string, object> { ["yaml"] = new { command = "yaml-mcp", args = new[] { "--stdio" }, env = new { LEVEL = "1" } } },
            themes = new[] { new { label = "Dark", path = "./themes/dark.json" } },
            debuggers = new[] { new { type = "yaml" } },
        },
    };

    /// <summary>
    /// Only a command and a language without an id are contributed, so this manifest yields no
    /// usable items and a default search leaves it out.
    /// </summary>
    private static readonly object JsOnly = new
    {
        name = "yaml-lint", publisher = "other", version = "0.1.0", description = "Lints YAML", main = "./out/main.js",
        contributes = new { commands = new[] { new { command = "lint.run" } }, languages = new[] { new { aliases = new[] { "none" } } } },
    };

    internal static void WriteVsix(string path, object manifest)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        // Every archive gets the same snippet file and server script whatever its manifest says;
        // the snippet body mixes plain, nested and choice placeholders.
        foreach (var (name, text) in new[] { ("extension/package.json", JsonSerializer.Serialize(manifest)), ("extension/snippets/yaml.json", """{ "Pair": { "prefix": "kv", "body": ["${1:key}: ${2:[${3:value}]} # $1 ${4|fast,slow|}"], "description": "A key and its value" } }"""), ("extension/server/yaml-ls", "#!/bin/sh") })
        {
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }
    }

    internal static int FreePort()
    {
        // Port 0 lets the OS pick a free port, which is read and then released for the registry to
        // bind.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public async Task An_extension_found_on_the_registry_is_downloaded_installed_and_analysed()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        WriteVsix(Path.Combine(folder, "acme.yaml-tools-1.2.0.vsix"), YamlTools);
        WriteVsix(Path.Combine(folder, "other.yaml-lint-0.1.0.vsix"), JsOnly);
        using var registry = new OpenVsxServer(folder, FreePort());
        registry.Start();
        var analyzer = new ExternalExtensionAnalyzer();
        // ApiBaseUrl points the client at the local registry.
        var market = new OpenVsxMarketplaceService(new HttpClient(), analyzer) { ApiBaseUrl = registry.ApiBaseUrl };
        var bridge = new LorlatoMcpBridge();
        var installer = new ExternalExtensionInstaller(market, analyzer, bridge) { InstallDirectory = Path.Combine(folder, "installed") };

        var all = await market.SearchAsync("yaml", supportedOnly: false);
        // The default search keeps only supported extensions, so it returns just yaml-tools, while
        // supportedOnly: false also returns yaml-lint.
        var supported = await market.SearchAsync("yaml");
        var report = await installer.InstallAsync(supported.Single());
        var details = await market.GetExtensionAsync("acme", "yaml-tools");

        Assert.Equal(["yaml-lint", "yaml-tools"], all.Select(i => i.Name).Order());
        Assert.Equal(("acme", "YAML Tools", "1.2.0", "Open VSX"), (supported[0].NamespaceName, supported[0].DisplayName, supported[0].Version, supported[0].Source));
        // Download count and rating come back as formatted strings, "1" and "0.00".
        Assert.Equal(("1", "0.00"), (details.DownloadCount, details.Rating));
        Assert.Equal("acme.yaml-tools", report.ExtensionId);
        var server = Assert.Single(bridge.GetRegisteredServers());
        // The MCP server keeps the command, arguments and environment from contributes.mcpServers.
        Assert.Equal(("yaml-mcp", "--stdio", "1"), (server.Command, server.Arguments.Single(), server.Environment["LEVEL"]));
        var lsp = Assert.Single(installer.LanguageServers);
        // The server command becomes an absolute path under InstallDirectory, in a folder named
        // publisher.name, with the archive's extension folder kept.
        Assert.Equal(Path.Combine(folder, "installed", "acme.yaml-tools", "extension", "server", "yaml-ls"), lsp.Command);
        // The language name is the first alias, and the extensions keep their manifest order.
        Assert.Equal(("YAML", "yaml", ".yml .yaml"), (lsp.Language, lsp.LanguageId, string.Join(" ", lsp.Extensions)));
        Assert.Equal("yaml", installer.Snippets.Single().Language);
        Assert.True(File.Exists(installer.Snippets.Single().Path));
        // An extension the registry does not have surfaces as an HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => market.GetExtensionAsync("acme", "missing"));
    }

    [Fact]
    public void Analyzer_sorts_contributions_into_usable_items_counts_and_unsupported_features()
    {
        var analyzer = new ExternalExtensionAnalyzer();

        var rich = analyzer.Analyze(JsonSerializer.Serialize(YamlTools));
        var plain = analyzer.Analyze(JsonSerializer.Serialize(JsOnly));
        // The trailing comma must be accepted, and a language with an id but no server setting
        // still becomes an item, with an empty command and a native requirement naming the
        // language.
        var noServer = analyzer.Analyze("""{ "name": "k", "contributes": { "languages": [ { "id": "kotlin" } ] }, }""");

        Assert.Equal([ExternalItemKind.McpServer, ExternalItemKind.LanguageServer, ExternalItemKind.SnippetPack], rich.Items.Select(i => i.Kind));
        // The snippet path loses its leading "./", themes are counted rather than reported, and
        // debuggers is the only unsupported feature.
        Assert.Equal(("snippets/yaml.json", 1, "debuggers"), (rich.Items[2].SnippetFile, rich.ThemeCount, rich.UnsupportedFeatures.Single()));
        Assert.Empty(rich.NativeRequirements);
        Assert.Null(rich.TroubleshootingNotes);
        Assert.Empty(plain.Items);
        Assert.Equal(["commands"], plain.UnsupportedFeatures);
        // Notes appear only when nothing usable was found: YamlTools also has a main script yet
        // gets none.
        Assert.Contains("./out/main.js", plain.TroubleshootingNotes);
        Assert.Equal(("k", "Language: kotlin", ""), (noServer.ExtensionId, noServer.Items.Single().DisplayName, noServer.Items.Single().LanguageServer!.Command));
        Assert.Contains("kotlin", noServer.NativeRequirements.Single().Description);
    }

    [Fact]
    public void A_package_without_an_extension_manifest_is_refused()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(folder, "bad.vsix");
        using (var zip = ZipFile.Open(path, ZipArchiveMode.Create)) zip.CreateEntry("readme.md");
        // A local archive is installed directly here, so no marketplace is passed.
        var installer = new ExternalExtensionInstaller(null!, new ExternalExtensionAnalyzer(), new LorlatoMcpBridge()) { InstallDirectory = folder };

        // An archive with no extension/package.json raises InvalidDataException.
        Assert.Throws<InvalidDataException>(() => installer.InstallVsix(path));
    }
}
