using Avalonia;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// One row of the Layers panel: a node flattened with its tree depth.
/// The depth drives the row indentation.
/// </summary>
public sealed class DesignLayerRow
{
    public DesignLayerRow(DesignNode node, int depth, string name, string type, bool isSelected, bool canContainChildren)
    {
        Node = node;
        Depth = depth;
        Name = name;
        Type = type;
        IsSelected = isSelected;
        CanContainChildren = canContainChildren;
    }

    /// <summary>The node the row represents — its identity in the canonical tree.</summary>
    public DesignNode Node { get; }
    public int Depth { get; }
    public string Name { get; }
    public string Type { get; }
    public bool IsSelected { get; }
    public bool CanContainChildren { get; }
    /// <summary>
    /// Each depth level indents 12 units on the left only, so depth 3 gives a left margin of 36.
    /// </summary>
    public Thickness Indent => new Thickness(Depth * 12, 0, 0, 0);

    /// <summary>
    /// Root rows omit the type; deeper rows format with the invariant culture so the depth digits
    /// never vary by locale.
    /// </summary>
    public string Tooltip => Depth == 0
        ? Name + " — root"
        : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} ({1}), depth {2}", Name, Type, Depth);
}
