using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Lsp;

/// <summary>
/// Filters completion items by the typed prefix, matched against each item's filter text (else its
/// insert text, else its label), and ranks them: exact-case prefix, then any-case prefix, then word
/// initials ("sb" for StringBuilder), then letters in order; shorter labels first within a rank.
/// </summary>
public class CompletionFilter : ICompletionFilter
{
    public IReadOnlyList<LspCompletionItem> Filter(IEnumerable<LspCompletionItem> items, string prefix)
    {
        if (string.IsNullOrEmpty(prefix))
            return items.ToList();

        return items
            .Select(item => (item, rank: Rank(new[] { item.FilterText, item.InsertText, item.Label }.First(t => t.Length > 0), prefix)))
            .Where(x => x.rank >= 0)
            .OrderBy(x => x.rank)
            .ThenBy(x => x.item.Label.Length)
            .ThenBy(x => x.item.Label, StringComparer.OrdinalIgnoreCase)
            .Select(x => x.item)
            .ToList();
    }

    /// <summary>Lower is better; -1 means the label does not match.</summary>
    private static int Rank(string label, string prefix)
    {
        if (label.StartsWith(prefix, StringComparison.Ordinal))
            return 0;
        if (label.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            return 1;

        var initials = new string(label.Where((c, i) => i == 0 || char.IsUpper(c) || label[i - 1] == '_').ToArray());
        if (initials.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            return 2;

        var next = 0;
        foreach (var c in label)
        {
            if (next < prefix.Length && char.ToLowerInvariant(c) == char.ToLowerInvariant(prefix[next]))
                next++;
        }

        return next == prefix.Length ? 3 : -1;
    }
}
