/*
 * Data shapes for code-search results and indexing progress. A match carries its file location,
 * snippet and similarity score, with display strings derived from those values.
 */
namespace Lorlato.Core.Models;

public class CodeChunkMatch
{
    public string FilePath { get; set; } = string.Empty;
    public int StartLine { get; set; }
    public int EndLine { get; set; }
    public string Snippet { get; set; } = string.Empty;
    public double CosineSimilarityScore { get; set; }
    public string SymbolName { get; set; } = string.Empty;
    public string Language { get; set; } = "Code";

    // Helpful UI and presentation computed properties
    public string DisplaySymbol => string.IsNullOrWhiteSpace(SymbolName) ? "Code Block" : SymbolName;
    public string LineRangeText => $"Lines {StartLine}–{EndLine}";
    /// <summary>
    /// The cast truncates toward zero, so a score of 0.876 shows as "87% match".
    /// </summary>
    public string ScorePercentageText => $"{(int)(CosineSimilarityScore * 100)}% match";
}

public record IndexingProgressReport(
    int CurrentFile,
    int TotalFiles,
    string CurrentFileName,
    int TotalChunksIndexed,
    bool IsCompleted
);
