/*
 * Sends a draft prompt to the router with a fixed rewrite instruction and collects the streamed
 * tokens, minus thinking tokens, as the rewrite. Draft and rewrite are then packed into one
 * UnifiedDiffChunk shaped like a parsed hunk. Every draft line becomes a numbered deletion,
 * followed by every rewritten line as a numbered addition.
 */
using System.Text;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Services;

/// <summary>
/// Rewrites a draft prompt with one model call through the router and returns the rewrite as a
/// diff chunk against the draft.
/// </summary>
public sealed class PromptOptimizerService : IPromptOptimizerService
{
    /// <summary>
    /// Goes as the system prompt; the draft is sent unchanged as the user prompt.
    /// </summary>
    private const string Instruction =
        "You rewrite a developer's draft prompt for a coding assistant into a clear, specific, structured prompt. " +
        "Keep the intent, name the files and the expected result, and answer with the rewritten prompt only.";

    private readonly IAiRouter _router;

    public PromptOptimizerService(IAiRouter router)
    {
        _router = router;
    }

    /// <summary>The router options for the call; empty tiers use the router's saved chain.</summary>
    public AiRouterOptions RouterOptions { get; set; } = new();

    public async Task<UnifiedDiffChunk> OptimizePromptAsync(string draftPrompt, CancellationToken cancellationToken = default)
    {
        var request = new AiPromptRequest { SystemPrompt = Instruction, UserPrompt = draftPrompt };
        // The routing decision is passed to the stream so the model it picked is the one that
        // answers.
        var decision = await _router.RouteRequestAsync(request, RouterOptions, cancellationToken);
        var rewrite = new StringBuilder();
        await foreach (var token in _router.StreamResponseAsync(request, decision, cancellationToken))
        {
            if (!token.IsThinking)
                rewrite.Append(token.Content);
        }

        var oldLines = draftPrompt.Replace("\r\n", "\n").Split('\n');
        // The rewrite is trimmed first; an empty reply still gives one empty added line.
        var newLines = rewrite.ToString().Trim().Replace("\r\n", "\n").Split('\n');
        // A 3-line draft and a 5-line rewrite give "@@ -1,3 +1,5 @@".
        var chunk = new UnifiedDiffChunk { TargetFilePath = "prompt", Header = $"@@ -1,{oldLines.Length} +1,{newLines.Length} @@" };
        chunk.Lines.AddRange(oldLines.Select((l, i) => new DiffLine { Type = DiffLineType.Deletion, Content = l, OldLineNumber = i + 1 }));
        chunk.Lines.AddRange(newLines.Select((l, i) => new DiffLine { Type = DiffLineType.Addition, Content = l, NewLineNumber = i + 1 }));
        return chunk;
    }
}
