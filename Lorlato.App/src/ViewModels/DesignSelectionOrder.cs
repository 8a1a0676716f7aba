using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>Canonical ordering applied to design-node selections before they cross a clipboard/duplicate/delete boundary.</summary>
public static class DesignSelectionOrder
{
    /// <summary>The anchor node first, then the rest by canonical name then Id.</summary>
    public static IReadOnlyList<DesignNode> ForClipboard(IEnumerable<DesignNode>? selection, DesignNode? anchor)
    {
        if (selection is null)
        {
            return Array.Empty<DesignNode>();
        }

        // False sorts before true, so the anchor comes first; a null anchor matches nothing and
        // all nodes sort by name then Id.
        return selection
            .OrderBy(n => !ReferenceEquals(n, anchor))
            .ThenBy(n => n.Name, StringComparer.Ordinal)
            .ThenBy(n => n.Id, StringComparer.Ordinal)
            .ToList();
    }
}
