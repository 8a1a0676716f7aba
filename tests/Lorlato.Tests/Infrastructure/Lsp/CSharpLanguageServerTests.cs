/*
 * Starts a real csharp-ls through LspManager on a one-class project written to a temporary folder,
 * and runs each language request against that one client. The order matters: the document is
 * opened, hover is polled until the project has loaded, then completion, navigation, symbol,
 * rename and diagnostic requests follow, and the client is stopped last. The positions show that
 * requests take zero-based lines and columns, while definitions, semantic tokens and diagnostic
 * ranges come back one-based.
 */
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Lsp;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Lsp;

/// <summary>Drives the real csharp-ls (installed by .ci/setup/50-lsp-debug.sh) on a tiny project.</summary>
public class CSharpLanguageServerTests
{
    private const string Source = """
        namespace Tiny;

        public class Calc
        {
            public int Add(int a, int b) => a + b;
            public int Twice(int x) => Add(x, x);
        }
        """;

    [Fact]
    public async Task Completion_hover_definition_symbols_rename_and_diagnostics_come_from_csharp_ls()
    {
        // The three-minute token bounds the whole test, including the hover loop, which has no
        // other exit than content arriving.
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(3));
        var ct = timeout.Token;
        var root = Directory.CreateTempSubdirectory("lorlato-lsp").FullName;
        File.WriteAllText(Path.Combine(root, "Tiny.csproj"),
            "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><TargetFramework>net10.0</TargetFramework></PropertyGroup></Project>");
        var file = Path.Combine(root, "Calc.cs");
        File.WriteAllText(file, Source);

        await using var manager = new LspManager(new LspServerRegistry());
        var client = await manager.GetClientAsync(file, root, ct);
        Assert.NotNull(client);
        // Another C# file under the same root gets the same client instance back.
        Assert.Same(client, await manager.GetClientAsync(Path.Combine(root, "Other.cs"), root, ct));
        await client.OpenDocumentAsync(file, Source, ct);

        // The server loads the project in the background; hover answers once it has.
        LspHover hover;
        do
        {
            await Task.Delay(500, ct);
            hover = await client.GetHoverAsync(file, 5, 32, ct);
        }
        while (!hover.HasContent);
        Assert.Contains("Add", hover.Content);

        var completions = await client.GetCompletionsAsync(file, 5, 33, ct);
        // CompletionFilter ranks the raw list by the typed prefix "Ad", which puts Add first.
        Assert.Equal("Add", new CompletionFilter().Filter(completions, "Ad")[0].Label);

        var definition = await client.GetDefinitionAsync(file, 5, 32, ct);
        Assert.Equal((file, 5, 16), (definition.FilePath, definition.Line, definition.Column));

        // csharp-ls nests the class under the file and namespace symbols.
        static IEnumerable<LspDocumentSymbol> All(IEnumerable<LspDocumentSymbol> s) => s.SelectMany(x => All(x.Children).Prepend(x));
        // All flattens the symbol tree depth-first, with each parent placed before its children,
        // so Calc is found whatever depth it sits at.
        var calc = Assert.Single(All(await client.GetDocumentSymbolsAsync(file, ct)), s => s.Name == "Calc");
        // The names are matched with StartsWith because the server may append more than the bare
        // method name.
        Assert.Equal(["Method", "Method"], calc.Children.Where(c => c.Name.StartsWith("Add") || c.Name.StartsWith("Twice")).Select(c => c.Kind));

        Assert.Equal(2, (await client.GetReferencesAsync(file, 4, 16, ct)).Count);
        var signature = await client.GetSignatureHelpAsync(file, 5, 35, ct);
        Assert.Equal(["int a", "int b"], signature.Parameters.Select(p => p.Label));
        Assert.Contains(await client.GetSemanticTokensAsync(file, ct), t => (t.Line, t.Column, t.EndColumn, t.TokenType) == (6, 32, 35, "method"));
        var add = Assert.Single(await client.PrepareCallHierarchyAsync(file, 4, 16, ct));
        Assert.StartsWith("Twice", Assert.Single(await client.GetIncomingCallsAsync(add, ct)).Name);

        var rename = await client.GetRenameAsync(file, 4, 16, "Sum", ct);
        // The rename edits for this file are applied to the original source, and both the
        // declaration and the call have to change.
        var renamed = new TextEditApplier().Apply(Source, rename.Changes[file]);
        Assert.Contains("public int Sum(int a, int b)", renamed);
        Assert.Contains("=> Sum(x, x);", renamed);

        var published = new TaskCompletionSource<IReadOnlyList<LspDiagnostic>>();
        // Empty lists are ignored, so the task completes only with the first publication that
        // carries diagnostics.
        client.DiagnosticsPublished += (_, list) => { if (list.Count > 0) published.TrySetResult(list); };
        // Adding a string to an int in a method returning int gives exactly one error.
        var broken = Source.Replace("a + b", "a + \"b\"");
        await client.ChangeDocumentAsync(file, broken, ct);
        var error = Assert.Single(await published.Task.WaitAsync(ct));
        var mapper = new DiagnosticMapper();
        // 7 is the number of lines in the file and the last argument is the length of the erroring
        // line; the range starts at one-based column 37, the start of the seven-character
        // expression a + "b".
        var range = mapper.MapToRange(error, 7, broken.Split('\n')[4].Length);
        Assert.Equal((5, 37, 7, DiagnosticSeverity.Error), (range.Line, range.StartColumn, range.Length, error.Severity));
        // Column 40 lies inside that range, and the stored diagnostic is the same object that was
        // published.
        Assert.Same(error, mapper.FindAt(await client.GetDiagnosticsAsync(file, ct), 5, 40));

        await client.StopAsync();
        Assert.False(client.IsRunning);
    }
}
