/*
 * Builds a small workspace under a temporary folder, with a C# and a Python file under src and one
 * under bin that every tool must skip, and deletes it on Dispose. Against it the tests check the
 * compactor pipeline, with its choice of compactor and its fallback, and the parsing, applying and
 * rejecting of diffs. They also check the iteration limit of the auto-continue coordinator and
 * indexing and search by symbol.
 */
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Compactors;
using Lorlato.Infrastructure.Search;
using Lorlato.Infrastructure.Services;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Ai;

public sealed class ContextToolsTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("lorlato-ai-").FullName;

    public ContextToolsTests()
    {
        Directory.CreateDirectory(Path.Combine(_root, "src"));
        Directory.CreateDirectory(Path.Combine(_root, "bin"));
        File.WriteAllText(Path.Combine(_root, "src", "Invoice.cs"), "public class Invoice\n{\n    public decimal TotalAmount(int quantity)\n    {\n        if (quantity > 10)\n            return quantity * 1.5m;\n        return quantity * 2m;\n    }\n}\n");
        File.WriteAllText(Path.Combine(_root, "src", "greet.py"), "def greet(name):\n    return 'hi ' + name\n");
        // Nothing from bin may appear in any compactor's output.
        File.WriteAllText(Path.Combine(_root, "bin", "Skipped.cs"), "class SkippedBuildOutput {}\n");
    }

    public void Dispose() => Directory.Delete(_root, true);

    // The four compactors in the order App.ConfigureServices hands them to the pipeline.
    private static CompactorPipeline Pipeline(params IContextCompactor[] extra) =>
        new([.. extra, new RepomixCompactor(), new Code2PromptCompactor(), new UniversalCtagsCompactor(), new GitingestCompactor()]);

    [Theory]
    [InlineData(CompactorType.Repomix)]
    [InlineData(CompactorType.Code2Prompt)]
    [InlineData(CompactorType.UniversalCtags)]
    [InlineData(CompactorType.Gitingest)]
    public async Task Pipeline_compacts_the_workspace_with_the_chosen_compactor(CompactorType type)
    {
        var result = await Pipeline().ExecuteCompactionAsync(type, new CompactorInput { WorkspaceRoot = _root });

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(type, result.CompactorUsed);
        Assert.Contains("TotalAmount", result.CompactedContent);
        Assert.Contains("greet", result.CompactedContent);
        Assert.DoesNotContain("SkippedBuildOutput", result.CompactedContent + result.RawContent);
        if (type == CompactorType.UniversalCtags)
            Assert.Contains("method TotalAmount(int quantity)  :3", result.CompactedContent);
    }

    [Fact]
    public async Task Pipeline_falls_back_in_order_when_the_compactor_is_missing_or_fails()
    {
        // The selection holds only greet.py, and the token target is set low enough to force a
        // cut.
        var input = new CompactorInput { WorkspaceRoot = _root, SelectedFilePaths = [Path.Combine(_root, "src", "greet.py")], MaxTokenTarget = 10 };

        // No LspNative compactor is registered here, and the pipeline uses Repomix, the first in
        // the list.
        var missing = await Pipeline().ExecuteCompactionAsync(CompactorType.LspNative, input);
        // The Broken compactor claims to be available but throws, and Repomix is used in its
        // place.
        var failing = await Pipeline(new Broken()).ExecuteCompactionAsync(CompactorType.LspNative, input);
        // With no compactor to fall back to, the result reports failure with the type and the
        // exception message.
        var none = await new CompactorPipeline([new LspNativeCompactor(), new Broken()]).ExecuteCompactionAsync(CompactorType.LspNative, input);

        Assert.Equal(CompactorType.Repomix, missing.CompactorUsed);
        Assert.Equal(CompactorType.Repomix, failing.CompactorUsed);
        // The token count is held to the target of 10, and Invoice is absent because only greet.py
        // was selected.
        Assert.Equal(10, missing.CompactedTokenCount);
        Assert.DoesNotContain("Invoice", missing.RawContent);
        Assert.False(none.Success);
        Assert.Equal("LspNative: broken", none.ErrorMessage);
    }

    private sealed class Broken : IContextCompactor
    {
        public CompactorType Type => CompactorType.LspNative;
        public bool IsAvailable => true;
        public Task<CompactedContextResult> CompactAsync(CompactorInput input, CancellationToken cancellationToken = default) => throw new IOException("broken");
    }

    [Fact]
    public async Task Diff_from_an_answer_is_applied_then_rejected_and_a_stale_one_is_refused()
    {
        var file = Path.Combine(_root, "src", "greet.py");
        // The diff sits in a fenced block between prose lines, with paths in the a/ and b/ form.
        var answer = "Here you go:\n```diff\n--- a/src/greet.py\n+++ b/src/greet.py\n@@ -1,2 +1,3 @@\n def greet(name):\n-    return 'hi ' + name\n+    # Say hello.\n+    return 'hello ' + name\n```\nDone.";
        var service = new DiffApplierService();

        var chunk = service.ParseDiffs(answer, _root).Single();
        // The path is the workspace root joined with the path in the diff, as written with a
        // forward slash.
        Assert.Equal(Path.Combine(_root, "src/greet.py"), chunk.TargetFilePath);
        Assert.Equal((2, 1), (chunk.AdditionsCount, chunk.DeletionsCount));

        Assert.True(await service.ApplyDiffChunkAsync(_root, chunk));
        Assert.Equal("def greet(name):\n    # Say hello.\n    return 'hello ' + name\n", File.ReadAllText(file));
        // A second parse of the same answer no longer matches the file, whose old line has been
        // replaced, so applying it fails.
        Assert.False(await service.ApplyDiffChunkAsync(_root, service.ParseDiffs(answer, _root).Single()));

        // Rejecting the applied chunk puts the original text back and flags the chunk as rejected
        // and not applied.
        Assert.True(await service.RejectDiffChunkAsync(chunk));
        Assert.True(chunk.IsRejected && !chunk.IsApplied);
        Assert.Equal("def greet(name):\n    return 'hi ' + name\n", File.ReadAllText(file));
    }

    [Fact]
    public void Auto_continue_stops_at_the_maximum_until_reset()
    {
        // With a maximum of 2, the loop collects two prompts and then stops.
        var coordinator = new AutoContinueCoordinator { MaxIterations = 2 };

        var prompts = new List<string>();
        while (coordinator.ShouldContinue("Feature done."))
            prompts.Add(coordinator.GetNextContinuationPrompt());

        Assert.Equal(2, prompts.Count);
        Assert.All(prompts, p => Assert.StartsWith("Continue with the next feature", p));
        // A further prompt request does not push the iteration count past 2. Reset allows
        // continuing again, but a blank response stops it.
        coordinator.GetNextContinuationPrompt();
        Assert.Equal(2, coordinator.CurrentIteration);
        Assert.False(coordinator.ShouldContinue("more"));
        coordinator.Reset();
        Assert.True(coordinator.ShouldContinue("more"));
        Assert.False(coordinator.ShouldContinue("  "));
    }

    [Fact]
    public async Task Search_chunks_by_symbol_and_finds_the_method_by_what_it_does()
    {
        using var search = new SemanticSearchService();
        var reports = new List<IndexingProgressReport>();
        search.IndexingProgressChanged += (_, r) => reports.Add(r);

        // The class head, its method (the if does not split it) and greet.py's function.
        Assert.Equal(3, await search.IndexWorkspaceAsync(_root));
        var hit = (await search.SearchAsync("price for a quantity", topK: 1)).Single();

        Assert.Equal((Path.Combine(_root, "src", "Invoice.cs"), "TotalAmount", 3, 9), (hit.FilePath, hit.SymbolName, hit.StartLine, hit.EndLine));
        // The last progress report marks indexing as complete.
        Assert.True(reports[^1].IsCompleted);
    }
}
