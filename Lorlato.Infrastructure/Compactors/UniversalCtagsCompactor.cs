using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Compactors;

/// <summary>
/// Reduces each file to its symbol outline (kind, name, signature, line) as Universal Ctags tags it.
/// </summary>
public sealed class UniversalCtagsCompactor : IContextCompactor
{
    public CompactorType Type => CompactorType.UniversalCtags;

    public bool IsAvailable => CompactorFiles.OnPath("ctags");

    public async Task<CompactedContextResult> CompactAsync(CompactorInput input, CancellationToken cancellationToken = default)
    {
        var watch = Stopwatch.StartNew();
        var files = CompactorFiles.Collect(input);
        var relative = files.Select(f => CompactorFiles.Relative(input, f)).ToList();
        var tags = await CompactorFiles.RunAsync("ctags", ["--output-format=json", "--fields=+nKS", "--sort=no", "-f", "-", .. relative], input.WorkspaceRoot, cancellationToken);

        var byFile = tags.Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Select(line => JsonNode.Parse(line)!)
            .Where(tag => (string?)tag["_type"] == "tag")
            .ToLookup(tag => (string?)tag["path"]);
        var outline = new StringBuilder();
        foreach (var path in relative)
        {
            outline.Append(path).Append('\n');
            foreach (var tag in byFile[path])
                outline.Append($"  {tag["kind"]} {tag["name"]}{tag["signature"]}  :{tag["line"]}\n");
        }

        return CompactorFiles.Result(Type, input, files, outline.ToString(), watch);
    }
}
