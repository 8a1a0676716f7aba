using System.Text.RegularExpressions;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Search;

/// <summary>
/// Indexes a workspace's source files in chunks of lines and searches them by cosine similarity.
/// The embedding is computed locally from the text: the chunk's words, split at camel case and
/// underscores, hashed into a fixed vector with log term weights. No model weights are needed.
/// </summary>
public sealed partial class SemanticSearchService : ISemanticSearchService
{
    private const int ChunkLines = 40;
    private const int Dimensions = 1024;

    private static readonly HashSet<string> SourceExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".cs", ".axaml", ".xaml", ".fs", ".vb", ".py", ".js", ".jsx", ".ts", ".tsx", ".java", ".kt", ".go", ".rs",
        ".c", ".h", ".cpp", ".hpp", ".swift", ".rb", ".php", ".sql", ".sh", ".ps1", ".json", ".yaml", ".yml", ".md",
    };

    private static readonly string[] SkippedFolders = ["bin", "obj", ".git", "node_modules", ".vs", ".idea"];

    private readonly List<(CodeChunkMatch Chunk, float[] Vector)> _index = [];

    [GeneratedRegex(@"[A-Z]?[a-z]+|[A-Z]+(?![a-z])|\d+")]
    private static partial Regex Word();

    [GeneratedRegex(@"\b(?:class|interface|record|struct|enum|def|function|func|fn)\s+(\w+)|(\w+)\s*\([^;]*\)\s*\{?\s*$", RegexOptions.Multiline)]
    private static partial Regex Symbol();

    public int TotalIndexedChunks { get { lock (_index) return _index.Count; } }

    public int TotalIndexedFiles { get; private set; }

    public bool IsIndexing { get; private set; }

    public event EventHandler<IndexingProgressReport>? IndexingProgressChanged;

    public async Task<int> IndexWorkspaceAsync(string workspaceRoot, IProgress<IndexingProgressReport>? progress = null, CancellationToken cancellationToken = default)
    {
        var files = Directory.EnumerateFiles(workspaceRoot, "*", SearchOption.AllDirectories)
            .Where(f => SourceExtensions.Contains(Path.GetExtension(f)))
            .Where(f => !Path.GetRelativePath(workspaceRoot, f).Split('/', '\\').Any(SkippedFolders.Contains))
            .Order(StringComparer.Ordinal)
            .ToList();
        lock (_index) _index.Clear();
        TotalIndexedFiles = 0;
        IsIndexing = true;
        try
        {
            for (var i = 0; i < files.Count; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var lines = await File.ReadAllLinesAsync(files[i], cancellationToken);
                for (var start = 0; start < lines.Length; start += ChunkLines)
                {
                    var text = string.Join('\n', lines.Skip(start).Take(ChunkLines));
                    var symbol = Symbol().Match(text);
                    var chunk = new CodeChunkMatch
                    {
                        FilePath = files[i],
                        StartLine = start + 1,
                        EndLine = Math.Min(start + ChunkLines, lines.Length),
                        Snippet = text,
                        SymbolName = symbol.Success ? symbol.Groups[1].Success ? symbol.Groups[1].Value : symbol.Groups[2].Value : string.Empty,
                        Language = Path.GetExtension(files[i]).TrimStart('.'),
                    };
                    lock (_index) _index.Add((chunk, Embed(Path.GetFileNameWithoutExtension(files[i]) + "\n" + text)));
                }

                TotalIndexedFiles = i + 1;
                Report(progress, new IndexingProgressReport(i + 1, files.Count, Path.GetFileName(files[i]), TotalIndexedChunks, false));
            }
        }
        finally
        {
            IsIndexing = false;
        }

        Report(progress, new IndexingProgressReport(files.Count, files.Count, string.Empty, TotalIndexedChunks, true));
        return TotalIndexedChunks;
    }

    public Task<IReadOnlyList<CodeChunkMatch>> SearchAsync(string query, int topK = 10, double minScore = 0, CancellationToken cancellationToken = default)
    {
        var vector = Embed(query);
        List<(CodeChunkMatch Chunk, float[] Vector)> index;
        lock (_index) index = [.. _index];

        IReadOnlyList<CodeChunkMatch> matches = index
            .Select(entry => (entry.Chunk, Score: (double)entry.Vector.Zip(vector, (a, b) => a * b).Sum()))
            .Where(m => m.Score > 0 && m.Score >= minScore)
            .OrderByDescending(m => m.Score)
            .Take(topK)
            .Select(m => new CodeChunkMatch
            {
                FilePath = m.Chunk.FilePath, StartLine = m.Chunk.StartLine, EndLine = m.Chunk.EndLine, Snippet = m.Chunk.Snippet,
                SymbolName = m.Chunk.SymbolName, Language = m.Chunk.Language, CosineSimilarityScore = m.Score,
            })
            .ToList();
        return Task.FromResult(matches);
    }

    /// <summary>A unit-length vector of hashed, log-weighted word counts.</summary>
    private static float[] Embed(string text)
    {
        var vector = new float[Dimensions];
        foreach (var group in Word().Matches(text).Select(m => m.Value.ToLowerInvariant()).Where(w => w.Length > 1).GroupBy(w => w))
            vector[(int)((uint)StableHash(group.Key) % Dimensions)] += 1 + MathF.Log(group.Count());

        var length = MathF.Sqrt(vector.Sum(v => v * v));
        return length == 0 ? vector : vector.Select(v => v / length).ToArray();
    }

    /// <summary>FNV-1a, so an index means the same across runs (string.GetHashCode is randomised).</summary>
    private static int StableHash(string word)
    {
        var hash = 2166136261;
        foreach (var c in word)
            hash = (hash ^ c) * 16777619;
        return (int)hash;
    }

    private void Report(IProgress<IndexingProgressReport>? progress, IndexingProgressReport report)
    {
        progress?.Report(report);
        IndexingProgressChanged?.Invoke(this, report);
    }
}
