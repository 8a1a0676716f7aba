using System.Diagnostics;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Compactors;

/// <summary>
/// Packs the files with the repomix CLI, which keeps only the code structure (signatures, types)
/// through its compress mode.
/// </summary>
public sealed class RepomixCompactor : IContextCompactor
{
    public CompactorType Type => CompactorType.Repomix;

    public bool IsAvailable => CompactorFiles.OnPath("repomix");

    public async Task<CompactedContextResult> CompactAsync(CompactorInput input, CancellationToken cancellationToken = default)
    {
        var watch = Stopwatch.StartNew();
        var files = CompactorFiles.Collect(input);
        string[] arguments =
        [
            ".", "--stdout", "--compress", "--style", "plain", "--no-file-summary", "--no-security-check",
            "--include", string.Join(',', files.Select(f => CompactorFiles.Relative(input, f))),
            "--ignore", string.Join(',', input.ExcludePatterns.Select(p => $"**/{p}/**")),
        ];
        var packed = await CompactorFiles.RunAsync("repomix", arguments, input.WorkspaceRoot, cancellationToken);
        return CompactorFiles.Result(Type, input, files, packed, watch);
    }
}
