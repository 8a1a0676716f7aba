using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Narrows a language server's completion list to what the typed prefix can still mean.
/// </summary>
public interface ICompletionFilter
{
    /// <summary>
    /// Keeps the items whose label matches <paramref name="prefix"/> (as a prefix, by word
    /// initials or as a subsequence), best match first; an empty prefix keeps every item.
    /// </summary>
    IReadOnlyList<LspCompletionItem> Filter(IEnumerable<LspCompletionItem> items, string prefix);
}
