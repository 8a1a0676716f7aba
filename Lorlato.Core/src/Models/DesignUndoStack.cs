namespace Lorlato.Core.Models;

/// <summary>
/// A reversible change to the design tree. One implementation per kind of edit, so the
/// inspector, the canvas, the gestures and the structural moves all record the same way and the
/// <see cref="DesignUndoStack"/> can revert any of them without knowing what it's undoing.
/// </summary>
public interface IDesignEdit
{
    /// <summary>What shows in the Edit menu — "Size Button", "Change Stroke".</summary>
    string Describe { get; }

    /// <summary>Re-applies the change. Called on Redo.</summary>
    void Apply(DesignDocument document);

    /// <summary>Reverts the change. Called on Undo.</summary>
    void Revert(DesignDocument document);
}

/// <summary>
/// Bounded, in-memory undo/redo for the design canvas.
/// <para>
/// What: linear undo/redo of <see cref="IDesignEdit"/> records.
/// </para>
/// <para>
/// How: a fixed cap (the product's "at least 100-depth") drops the oldest entry when exceeded.
/// Deliberately not persisted — undo history is per-session UI state, and saving it would bloat
/// the design file and surface stale paths on reopen.
/// </para>
/// </summary>
public sealed class DesignUndoStack
{
    /// <summary>Default retention — matches the requirement's "at least 100-depth".</summary>
    public const int DefaultDepth = 100;

    private readonly int _depth;
    private readonly List<IDesignEdit> _done = new();
    private readonly List<IDesignEdit> _undone = new();

    public DesignUndoStack(int depth = DefaultDepth)
    {
        // A depth below 1 is raised to 1, so Record always keeps at least the newest edit.
        _depth = Math.Max(1, depth);
    }

    /// <summary>
    /// CanUndo and CanRedo also guard the [^1] reads in the description properties.
    /// </summary>
    public bool CanUndo => _done.Count > 0;
    public bool CanRedo => _undone.Count > 0;

    /// <summary>What Undo would revert, for the menu label. Null when there's nothing.</summary>
    public string? UndoDescription => CanUndo ? _done[^1].Describe : null;

    /// <summary>What Redo would re-apply. Null when there's nothing.</summary>
    public string? RedoDescription => CanRedo ? _undone[^1].Describe : null;

    public int Count => _done.Count;

    /// <summary>
    /// Records a change that has **already been applied** — the caller made the edit, this just
    /// makes it reversible. A new edit invalidates whatever was undone.
    /// </summary>
    public void Record(IDesignEdit edit)
    {
        // The order is add, drop redo, then trim. With depth 100, the 101st record evicts the
        // oldest, and a new edit always discards the redo list.
        _done.Add(edit);
        _undone.Clear();
        while (_done.Count > _depth)
            _done.RemoveAt(0);
    }

    /// <summary>Reverts the most recent edit. Returns false when there's nothing to undo.</summary>
    public bool Undo(DesignDocument document)
    {
        if (!CanUndo) return false;
        var edit = _done[^1];
        // The edit is taken off _done before Revert runs, so if Revert throws, the edit sits in
        // neither list.
        _done.RemoveAt(_done.Count - 1);
        edit.Revert(document);
        _undone.Add(edit);
        return true;
    }

    /// <summary>Re-applies the most recently undone edit. Returns false when there's nothing.</summary>
    public bool Redo(DesignDocument document)
    {
        if (!CanRedo) return false;
        var edit = _undone[^1];
        _undone.RemoveAt(_undone.Count - 1);
        edit.Apply(document);
        // Redo only returns edits that were popped by Undo, so _done cannot exceed the cap this
        // way.
        _done.Add(edit);
        return true;
    }

    /// <summary>Forgets everything — used when a fresh document is opened.</summary>
    public void Clear()
    {
        _done.Clear();
        _undone.Clear();
    }
}
