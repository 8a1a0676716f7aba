using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Holds the commands the palette offers and filters them as the user types.
/// </summary>
public interface ICommandPaletteService
{
    /// <summary>Adds the item; an item with the same Id replaces the earlier one in place.</summary>
    void Register(CommandPaletteItem item);

    /// <summary>Every registered item, in registration order.</summary>
    IReadOnlyList<CommandPaletteItem> GetAll();

    /// <summary>
    /// Items whose title, category or description hold the query's letters in order, best matches
    /// first; a blank query returns every item.
    /// </summary>
    IReadOnlyList<CommandPaletteItem> Filter(string query);
}
