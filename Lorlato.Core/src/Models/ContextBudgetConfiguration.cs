/*
 * Settings for the context token budget and compaction, with defaults set inline.
 */
namespace Lorlato.Core.Models;

public class ContextBudgetConfiguration
{
    public string CompactorEngine { get; set; } = "Repomix";
    public string OutputStyle { get; set; } = "xml";
    public int MaxContextTokens { get; set; } = 64000;
    /// <summary>
    /// The default 48000 sits below the 64000 MaxContextTokens default, leaving 16000 tokens of
    /// headroom.
    /// </summary>
    public int TokenBudgetThreshold { get; set; } = 48000;
    public int ReserveTokensForOutput { get; set; } = 8192;
    public bool AutoCompactOnThreshold { get; set; } = true;
    public bool PruneFileBodiesKeepSignatures { get; set; } = true;
    public bool StripComments { get; set; } = false;
    public List<string> ExcludePatterns { get; set; } = new() { "node_modules", "bin", "obj", ".git", "*.lock", "dist", ".vs" };
    public List<string> PinnedCriticalFiles { get; set; } = new();
    /// <summary>
    /// Set to the UTC time when the object is created, unless overwritten.
    /// </summary>
    public DateTime LastUpdated { get; set; } = DateTime.UtcNow;
}
