using System.IO.Compression;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Marketplace;

/// <summary>
/// Installs a VS Code extension package (.vsix): unpacks it into <see cref="InstallDirectory"/>,
/// analyses its <c>extension/package.json</c>, and takes in what Lorlato supports: MCP servers
/// go to the <see cref="IMcpServerBridge"/>, language servers and snippet files to the lists here.
/// </summary>
public sealed class ExternalExtensionInstaller(IExternalMarketplaceService marketplace, IExternalExtensionAnalyzer analyzer, IMcpServerBridge mcpBridge)
{
    private readonly List<LspServerDefinition> _languageServers = new();
    private readonly List<(string Language, string Path)> _snippets = new();

    /// <summary>Where packages are unpacked, one folder per extension id.</summary>
    public string InstallDirectory { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorlato", "extensions");

    /// <summary>Language servers taken from installed extensions.</summary>
    public IReadOnlyList<LspServerDefinition> LanguageServers => _languageServers.ToList();

    /// <summary>Snippet files of installed extensions, by language, as full paths.</summary>
    public IReadOnlyList<(string Language, string Path)> Snippets => _snippets.ToList();

    /// <summary>Downloads the extension from the marketplace, then installs it.</summary>
    public async Task<ExternalCompatibilityReport> InstallAsync(ExternalMarketplaceItem item, CancellationToken cancellationToken = default)
    {
        var download = Path.Combine(Path.GetTempPath(), "lorlato-vsix-" + Guid.NewGuid().ToString("N"));
        try
        {
            return InstallVsix(await marketplace.DownloadVsixAsync(item, download, cancellationToken));
        }
        finally
        {
            if (Directory.Exists(download)) Directory.Delete(download, recursive: true);
        }
    }

    /// <exception cref="InvalidDataException">The file is not a .vsix holding extension/package.json.</exception>
    public ExternalCompatibilityReport InstallVsix(string vsixPath)
    {
        string manifest;
        using (var zip = ZipFile.OpenRead(vsixPath))
        {
            var entry = zip.GetEntry("extension/package.json") ?? throw new InvalidDataException($"{Path.GetFileName(vsixPath)} holds no extension/package.json.");
            using var reader = new StreamReader(entry.Open());
            manifest = reader.ReadToEnd();
        }
        var report = analyzer.Analyze(manifest);
        var directory = Path.Combine(InstallDirectory, report.ExtensionId);
        if (Directory.Exists(directory)) Directory.Delete(directory, recursive: true);
        ZipFile.ExtractToDirectory(vsixPath, directory);
        var extensionRoot = Path.Combine(directory, "extension");

        foreach (var item in report.Items)
        {
            switch (item.Kind)
            {
                case ExternalItemKind.McpServer when item.McpServer is not null:
                    mcpBridge.RegisterServer(item.McpServer);
                    break;
                case ExternalItemKind.LanguageServer when item.LanguageServer is { Command.Length: > 0 } server:
                    // A server shipped inside the package is named relative to the extension folder.
                    var bundled = Path.Combine(extensionRoot, server.Command);
                    if (File.Exists(bundled)) server.Command = bundled;
                    _languageServers.RemoveAll(s => s.LanguageId == server.LanguageId);
                    _languageServers.Add(server);
                    break;
                case ExternalItemKind.SnippetPack when item.SnippetFile is not null:
                    var file = Path.Combine(extensionRoot, item.SnippetFile);
                    if (File.Exists(file)) _snippets.Add((item.SnippetLanguage ?? string.Empty, file));
                    break;
            }
        }
        return report;
    }
}
