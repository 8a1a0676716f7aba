/*
 * Records one compaction run's text, token counts, timing and outcome.
 */
namespace Lorlato.Core.Models;

public class CompactedContextResult
{
    public string RawContent { get; set; } = string.Empty;
    public string CompactedContent { get; set; } = string.Empty;
    public CompactorType CompactorUsed { get; set; }
    public int OriginalTokenCount { get; set; }
    public int CompactedTokenCount { get; set; }
    public double SavingsPercentage
    {
        get
        {
            if (OriginalTokenCount <= 0) return 0;
            // Percent of tokens removed, floored at zero: 1000 original and 250 compacted give 75;
            // a compacted count above the original gives 0.
            return Math.Max(0, (1.0 - ((double)CompactedTokenCount / OriginalTokenCount)) * 100.0);
        }
    }
    public long DurationMilliseconds { get; set; }
    public bool Success { get; set; } = true;
    public string ErrorMessage { get; set; }
}
