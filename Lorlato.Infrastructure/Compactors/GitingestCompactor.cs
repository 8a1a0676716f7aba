using System.Diagnostics;
using System.Text;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Compactors;

/// <summary>
/// Builds a gitingest-style digest in process: a summary, the directory structure, then every file
/// under a FILE separator, with blank lines left out.
/// </summary>
public sealed class GitingestCompactor : IContextCompactor
{
    private const string Separator = "================================================\n";

    public CompactorType Type => CompactorType.Gitingest;

    public bool IsAvailable => true;

    public Task<CompactedContextResult> CompactAsync(CompactorInput input, CancellationToken cancellationToken = default)
    {
        var watch = Stopwatch.StartNew();
        var files = CompactorFiles.Collect(input);
        var content = new StringBuilder();
        foreach (var file in files)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var lines = File.ReadAllLines(file).Where(line => line.Trim().Length > 0);
            content.Append($"{Separator}FILE: {CompactorFiles.Relative(input, file)}\n{Separator}{string.Join('\n', lines)}\n\n");
        }

        var digest = $"Directory: {Path.GetFileName(Path.TrimEndingDirectorySeparator(input.WorkspaceRoot))}\nFiles analyzed: {files.Count}\n" +
                     $"Estimated tokens: {CompactorFiles.EstimateTokens(content.ToString())}\n\nDirectory structure:\n{CompactorFiles.Tree(input, files)}\n{content}";
        return Task.FromResult(CompactorFiles.Result(Type, input, files, digest, watch));
    }
}
