using System.Diagnostics;
using System.Text;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Compactors;

/// <summary>
/// Builds a code2prompt-style prompt in process: the project path, the source tree, then each file
/// in a fenced block named by its path.
/// </summary>
public sealed class Code2PromptCompactor : IContextCompactor
{
    public CompactorType Type => CompactorType.Code2Prompt;

    public bool IsAvailable => true;

    public Task<CompactedContextResult> CompactAsync(CompactorInput input, CancellationToken cancellationToken = default)
    {
        var watch = Stopwatch.StartNew();
        var files = CompactorFiles.Collect(input);
        var prompt = new StringBuilder($"Project Path: {input.WorkspaceRoot}\n\nSource Tree:\n```\n{CompactorFiles.Tree(input, files)}```\n\n");
        foreach (var file in files)
        {
            cancellationToken.ThrowIfCancellationRequested();
            prompt.Append($"`{CompactorFiles.Relative(input, file)}`:\n\n```{Path.GetExtension(file).TrimStart('.')}\n{File.ReadAllText(file).TrimEnd()}\n```\n\n");
        }

        return Task.FromResult(CompactorFiles.Result(Type, input, files, prompt.ToString(), watch));
    }
}
