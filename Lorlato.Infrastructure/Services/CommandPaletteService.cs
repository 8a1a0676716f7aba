using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Services;

/// <summary>
/// The command palette's list. Filtering is a fuzzy subsequence match: the query's letters must
/// appear in order, and items score higher for a title match, a match at the start or right after a
/// word break, and consecutive letters.
/// </summary>
public sealed class CommandPaletteService : ICommandPaletteService
{
    private readonly List<CommandPaletteItem> _items = [];
    private readonly Lock _gate = new();

    public void Register(CommandPaletteItem item)
    {
        lock (_gate)
        {
            var index = _items.FindIndex(existing => existing.Id == item.Id);
            if (index >= 0)
            {
                _items[index] = item;
            }
            else
            {
                _items.Add(item);
            }
        }
    }

    public IReadOnlyList<CommandPaletteItem> GetAll()
    {
        lock (_gate)
        {
            return _items.ToList();
        }
    }

    public IReadOnlyList<CommandPaletteItem> Filter(string query)
    {
        var items = GetAll();
        if (string.IsNullOrWhiteSpace(query))
        {
            return items;
        }

        var term = query.Trim();
        return items
            .Select((item, order) => (item, order, score: Math.Max(Score(item.Title, term) * 2, Math.Max(Score(item.Category, term), Score(item.Description, term)))))
            .Where(x => x.score > 0)
            .OrderByDescending(x => x.score)
            .ThenBy(x => x.order)
            .Select(x => x.item)
            .ToList();
    }

    /// <summary>0 when the letters of <paramref name="term"/> are not all in <paramref name="text"/> in order.</summary>
    private static int Score(string? text, string term)
    {
        if (string.IsNullOrEmpty(text))
        {
            return 0;
        }

        int score = 0, position = 0, previous = -2;
        foreach (var letter in term)
        {
            if (char.IsWhiteSpace(letter))
            {
                continue;
            }

            var found = text.IndexOf(letter.ToString(), position, StringComparison.OrdinalIgnoreCase);
            if (found < 0)
            {
                return 0;
            }

            score += 1 + (found == previous + 1 ? 3 : 0) + (found == 0 || !char.IsLetterOrDigit(text[found - 1]) ? 2 : 0);
            previous = found;
            position = found + 1;
        }

        return score;
    }
}
