namespace Lorlato.Core.Models;

/// <summary>
/// A change to a node's geometry — X/Y/Width/Height from a drag, resize or nudge. Stored as a
/// snapshot of those four keys rather than relative deltas, so merging two consecutive moves of
/// the same node is a matter of keeping the original "before" and the latest "after", with no
/// drift however many steps the gesture took.
/// </summary>
public sealed class MoveResizeEdit : IDesignEdit
{
    /// <summary>
    /// The edit targets this node instance by reference, wherever it currently sits in the tree.
    /// </summary>
    private readonly DesignNode _node;
    private readonly IReadOnlyDictionary<string, string> _before;
    private readonly IReadOnlyDictionary<string, string> _after;

    public MoveResizeEdit(
        DesignNode node,
        IReadOnlyDictionary<string, string> before,
        IReadOnlyDictionary<string, string> after,
        string describe)
    {
        _node = node;
        _before = before;
        _after = after;
        Describe = describe;
    }

    public string Describe { get; }

    public void Apply(DesignDocument document) => Restore(_after);
    public void Revert(DesignDocument document) => Restore(_before);

    private void Restore(IReadOnlyDictionary<string, string> values)
    {
        foreach (var key in GeometryKeys)
        {
            // A key missing from the snapshot is written as empty, which SetProperty removes, so
            // restoring reproduces absence as well as values.
            var value = values.TryGetValue(key, out var v) ? v : string.Empty;
            _node.SetProperty(key, value);
        }
    }

    /// <summary>
    /// Capture lists the same four keys separately, so keep both lists in sync.
    /// </summary>
    private static readonly string[] GeometryKeys = ["X", "Y", "Width", "Height"];

    /// <summary>Snapshots a node's current geometry keys, for capturing before/after.</summary>
    public static IReadOnlyDictionary<string, string> Capture(DesignNode node)
    {
        var values = new Dictionary<string, string>();
        foreach (var key in new[] { "X", "Y", "Width", "Height" })
            if (node.Properties.TryGetValue(key, out var value))
                values[key] = value;
        return values;
    }

    /// <summary>True if the two snapshots actually describe a change worth recording.</summary>
    public static bool IsMeaningful(
        IReadOnlyDictionary<string, string> before,
        IReadOnlyDictionary<string, string> after)
    {
        // Keys from both snapshots are compared ordinally. Example: before {X:"10"}, after
        // {X:"10", Width:"50"} gives true because Width appeared; identical snapshots give false.
        return before.Keys.Union(after.Keys, StringComparer.Ordinal).ToList().Any(key =>
        {
            var hadBefore = before.TryGetValue(key, out var b);
            var hasAfter = after.TryGetValue(key, out var a);
            return hadBefore != hasAfter || !string.Equals(b, a, StringComparison.Ordinal);
        });
    }
}

/// <summary>
/// A widget dropped onto the canvas. Apply re-inserts (redo), Revert removes it (undo). Revert
/// removes the node by reference; Apply re-inserts it at the recorded index, clamped to the
/// parent's current child count.
/// </summary>
public sealed class AddWidgetEdit : IDesignEdit
{
    private readonly DesignNode _parent;
    private readonly DesignNode _widget;
    private readonly int _index;

    public AddWidgetEdit(DesignNode parent, DesignNode widget, int index, string describe)
    {
        _parent = parent;
        _widget = widget;
        _index = index;
        Describe = describe;
    }

    public string Describe { get; }

    public void Apply(DesignDocument document) => Insert();

    public void Revert(DesignDocument document)
    {
        // Removal is by reference and does nothing if the widget is already gone. Redo then uses
        // the index recorded at creation, not its position at undo time.
        _parent.Children.Remove(_widget);
    }

    private void Insert()
    {
        // Example: index 5 on a parent that now has 3 children inserts at 3, the end. There is no
        // check for the widget already being present.
        var clamped = Math.Clamp(_index, 0, _parent.Children.Count);
        _parent.Children.Insert(clamped, _widget);
    }
}

/// <summary>The inverse of <see cref="AddWidgetEdit"/> — a widget deleted from the canvas.</summary>
public sealed class RemoveWidgetEdit : IDesignEdit
{
    private readonly DesignNode _parent;
    private readonly DesignNode _widget;
    private readonly int _index;

    public RemoveWidgetEdit(DesignNode parent, DesignNode widget, int index, string describe)
    {
        _parent = parent;
        _widget = widget;
        _index = index;
        Describe = describe;
    }

    public string Describe { get; }

    public void Apply(DesignDocument document)
    {
        _parent.Children.Remove(_widget);
    }

    public void Revert(DesignDocument document)
    {
        // Same clamping as AddWidgetEdit: an index past the current count appends.
        var clamped = Math.Clamp(_index, 0, _parent.Children.Count);
        _parent.Children.Insert(clamped, _widget);
    }
}

/// <summary>
/// A single property edit made through the inspector — a colour swatch, a text field, a spacing
/// value. The inspector is the only writer for these properties, so recording at its boundary
/// covers every inspector edit without touching every individual control.
/// </summary>
public sealed class PropertyEdit : IDesignEdit
{
    private readonly DesignNode _node;
    private readonly string _key;
    private readonly string? _before;
    private readonly string? _after;
    private readonly string? _nameBefore;
    private readonly string? _nameAfter;

    public PropertyEdit(
        DesignNode node,
        string key,
        string? before,
        string? after,
        string describe,
        string? nameBefore = null,
        string? nameAfter = null)
    {
        _node = node;
        _key = key;
        _before = before;
        _after = after;
        _nameBefore = nameBefore;
        _nameAfter = nameAfter;
        Describe = describe;
    }

    public string Describe { get; }

    public void Apply(DesignDocument document)
    {
        // Name is written only when a value was supplied. Null means "name untouched", so this
        // edit can never set a name to null.
        Write(_after);
        if (_nameAfter is not null) _node.Name = _nameAfter;
    }

    public void Revert(DesignDocument document)
    {
        Write(_before);
        if (_nameBefore is not null) _node.Name = _nameBefore;
    }

    private void Write(string? value)
    {
        // SetProperty already clears the key whenever value is null/empty, so a null here is a
        // faithful "this property didn't exist before" without a second, divergent delete path.
        _node.SetProperty(_key, value ?? string.Empty);
    }
}

/// <summary>
/// A reordering of a node's children. Stored as whole before/after lists rather than
/// "swap i and j", so a move of several children at once is undone to the exact original order.
/// </summary>
public sealed class ReorderEdit : IDesignEdit
{
    private readonly DesignNode _parent;
    private readonly IReadOnlyList<DesignNode> _before;
    private readonly IReadOnlyList<DesignNode> _after;

    public ReorderEdit(
        DesignNode parent,
        IReadOnlyList<DesignNode> before,
        IReadOnlyList<DesignNode> after,
        string describe)
    {
        _parent = parent;
        // The lists are held as given. Capture copies with ToList so later changes to Children
        // don't alter the snapshot.
        _before = before;
        _after = after;
        Describe = describe;
    }

    public string Describe { get; }

    public void Apply(DesignDocument document) => Rewrite(_after);

    public void Revert(DesignDocument document) => Rewrite(_before);

    private void Rewrite(IReadOnlyList<DesignNode> order)
    {
        // Clear then re-add raises a reset plus one add per child. Any current child missing from
        // the order is dropped from the parent.
        _parent.Children.Clear();
        foreach (var child in order)
            _parent.Children.Add(child);
    }

    /// <summary>Snapshot a node's current child order — the "before" half of a move.</summary>
    public static IReadOnlyList<DesignNode> Capture(DesignNode parent) => parent.Children.ToList();
}

/// <summary>
/// A paste — a fresh deep clone spliced into a parent's children. Undo removes that same clone,
/// identified by reference; Redo re-inserts it, so redo brings back the *same* widget (and its new
/// id) the user pasted rather than minting a second one. Like <see cref="AddWidgetEdit"/>, the
/// recorded index is clamped to the parent's current child count on insert.
/// </summary>
public sealed class PasteEdit : IDesignEdit
{
    private readonly DesignNode _parent;
    private readonly DesignNode _widget;
    private readonly int _index;

    public PasteEdit(DesignNode parent, DesignNode widget, int index, string describe)
    {
        _parent = parent;
        _widget = widget;
        _index = index;
        Describe = describe;
    }

    public string Describe { get; }

    public void Apply(DesignDocument document)
    {
        // The same clone instance is re-inserted, clamped like AddWidgetEdit. Presence is not
        // checked before inserting.
        var clamped = Math.Clamp(_index, 0, _parent.Children.Count);
        _parent.Children.Insert(clamped, _widget);
    }

    public void Revert(DesignDocument document)
    {
        _parent.Children.Remove(_widget);
    }
}
