using System.Diagnostics;
using System.Text;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Compactors;

/// <summary>
/// Reduces each file to the document symbols a running language server reports for it. Available
/// only while <see cref="Client"/> holds a running server.
/// </summary>
public sealed class LspNativeCompactor : IContextCompactor
{
    public CompactorType Type => CompactorType.LspNative;

    /// <summary>The language server of the workspace, set once one has started.</summary>
    public ILspClient? Client { get; set; }

    public bool IsAvailable => Client is { IsRunning: true };

    public async Task<CompactedContextResult> CompactAsync(CompactorInput input, CancellationToken cancellationToken = default)
    {
        var watch = Stopwatch.StartNew();
        var files = CompactorFiles.Collect(input);
        var outline = new StringBuilder();
        foreach (var file in files)
        {
            await Client!.OpenDocumentAsync(file, await File.ReadAllTextAsync(file, cancellationToken), cancellationToken);
            outline.Append(CompactorFiles.Relative(input, file)).Append('\n');
            AppendSymbols(outline, await Client.GetDocumentSymbolsAsync(file, cancellationToken), 1);
            await Client.CloseDocumentAsync(file, cancellationToken);
        }

        return CompactorFiles.Result(Type, input, files, outline.ToString(), watch);
    }

    private static void AppendSymbols(StringBuilder outline, IEnumerable<LspDocumentSymbol> symbols, int depth)
    {
        foreach (var symbol in symbols)
        {
            outline.Append(' ', depth * 2).Append($"{symbol.Kind} {symbol.Name}  :{symbol.Line}\n");
            AppendSymbols(outline, symbol.Children, depth + 1);
        }
    }
}
