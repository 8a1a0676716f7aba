using System.IO.Compression;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Marketplace;

/// <summary>
/// Installs a VS Code extension package (.vsix): unpacks it into <see cref="InstallDirectory"/>,
/// analyses its <c>extension/package.json</c>, and takes in what Lorlato supports: MCP servers
/// go to the <see cref="IMcpServerBridge"/>, language servers and snippet files to the lists here,
/// each kept under the id of the extension that brought it.
/// </summary>
public sealed class ExternalExtensionInstaller(IExternalMarketplaceService marketplace, IExternalExtensionAnalyzer analyzer, IMcpServerBridge mcpBridge)
{
    private readonly List<(string ExtensionId, LspServerDefinition Server)> _languageServers = new();
    private readonly List<(string ExtensionId, string Language, string Path)> _snippets = new();

    /// <summary>Where packages are unpacked, one folder per extension id.</summary>
    public string InstallDirectory { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorlato", "extensions");

    /// <summary>Language servers taken from installed extensions.</summary>
    public IReadOnlyList<LspServerDefinition> LanguageServers => _languageServers.Select(s => s.Server).ToList();

    /// <summary>Snippet files of installed extensions, by language, as full paths.</summary>
    public IReadOnlyList<(string Language, string Path)> Snippets => _snippets.Select(s => (s.Language, s.Path)).ToList();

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
        TakeIn(report, directory);
        return report;
    }

    /// <summary>Takes in again what an extension installed earlier brings; null when it is not installed.</summary>
    public ExternalCompatibilityReport? LoadInstalled(string extensionId)
    {
        var directory = Path.Combine(InstallDirectory, extensionId);
        var manifest = Path.Combine(directory, "extension", "package.json");
        if (!File.Exists(manifest)) return null;
        var report = analyzer.Analyze(File.ReadAllText(manifest));
        TakeIn(report, directory);
        return report;
    }

    /// <summary>Deletes the extension's folder and drops what it brought; returns its language servers.</summary>
    public IReadOnlyList<LspServerDefinition> Uninstall(string extensionId)
    {
        var servers = _languageServers.Where(s => s.ExtensionId == extensionId).Select(s => s.Server).ToList();
        _languageServers.RemoveAll(s => s.ExtensionId == extensionId);
        _snippets.RemoveAll(s => s.ExtensionId == extensionId);
        var directory = Path.Combine(InstallDirectory, extensionId);
        if (Directory.Exists(directory)) Directory.Delete(directory, recursive: true);
        return servers;
    }

    private void TakeIn(ExternalCompatibilityReport report, string directory)
    {
        var extensionRoot = Path.Combine(directory, "extension");
        _languageServers.RemoveAll(s => s.ExtensionId == report.ExtensionId);
        _snippets.RemoveAll(s => s.ExtensionId == report.ExtensionId);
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
                    _languageServers.RemoveAll(s => s.Server.LanguageId == server.LanguageId);
                    _languageServers.Add((report.ExtensionId, server));
                    break;
                case ExternalItemKind.SnippetPack when item.SnippetFile is not null:
                    var file = Path.Combine(extensionRoot, item.SnippetFile);
                    if (File.Exists(file)) _snippets.Add((report.ExtensionId, item.SnippetLanguage ?? string.Empty, file));
                    break;
            }
        }
    }
}
