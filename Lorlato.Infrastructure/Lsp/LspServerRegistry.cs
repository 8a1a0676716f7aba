using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Lsp;

/// <summary>
/// The language servers the IDE knows, each found by file extension (an added one first); a server
/// counts as installed when its command is on PATH (or in ~/.dotnet/tools).
/// </summary>
public class LspServerRegistry : ILspServerRegistry
{
    private readonly List<LspServerDefinition> _servers =
    [
        Server("csharp-ls", "C#", "csharp", [".cs", ".csx"], "csharp-ls", [], "dotnet tool install -g csharp-ls --version 0.28.0"),
        Server("pyright", "Python", "python", [".py", ".pyi"], "pyright-langserver", ["--stdio"], "npm install -g pyright"),
        Server("typescript-language-server", "TypeScript", "typescript", [".ts", ".tsx", ".js", ".jsx", ".mjs"], "typescript-language-server", ["--stdio"], "npm install -g typescript-language-server typescript"),
        // clangd before 15 offers folding ranges only with this flag; later ones ignore it.
        Server("clangd", "C/C++", "cpp", [".c", ".h", ".cpp", ".hpp", ".cc"], "clangd", ["--folding-ranges"], "apt-get install clangd"),
        Server("bash-language-server", "Shell", "shellscript", [".sh", ".bash"], "bash-language-server", ["start"], "npm install -g bash-language-server"),
    ];

    public IReadOnlyList<LspServerDefinition> All => _servers;

    public LspServerDefinition? FindForFile(string filePath)
    {
        var extension = Path.GetExtension(filePath);
        return _servers.FirstOrDefault(s => s.Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase));
    }

    /// <summary>Adds a server (an installed extension's) ahead of the built-in ones, replacing one of the same name.</summary>
    public void Add(LspServerDefinition server)
    {
        _servers.RemoveAll(s => s.Name == server.Name);
        _servers.Insert(0, server);
    }

    public void Remove(LspServerDefinition server) => _servers.RemoveAll(s => s.Name == server.Name);

    public Task<bool> IsInstalledAsync(LspServerDefinition definition, CancellationToken cancellationToken = default)
        => Task.FromResult(ExecutableLocator.Find(definition.Command) is not null);

    private static LspServerDefinition Server(string name, string language, string languageId, List<string> extensions, string command, List<string> arguments, string installHint)
        => new()
        {
            Name = name, Language = language, LanguageId = languageId, Extensions = extensions,
            Command = command, Arguments = arguments, InstallHint = installHint,
        };
}
