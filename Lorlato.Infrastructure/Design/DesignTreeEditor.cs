/*
 * Applies each canvas edit to a design tree and records it for undo, with one undo stack per
 * document. Every change goes through Do, which applies the edit first and then records it, so a
 * stack only holds edits that have already run. Undo and Redo hand the document back to that
 * stack. The stacks sit in a ConditionalWeakTable keyed by document, so a stack is created on
 * first use and is tied to its document's lifetime.
 */
using System.Runtime.CompilerServices;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Design;

/// <summary>
/// The canvas's tree edits, each built from Core's <see cref="DesignEdits"/> classes, applied,
/// and recorded on the document's own <see cref="DesignUndoStack"/>.
/// </summary>
public sealed class DesignTreeEditor : IDesignTreeEditor
{
    private readonly ConditionalWeakTable<DesignDocument, DesignUndoStack> _stacks = new();

    public void Add(DesignDocument document, DesignNode parent, DesignNode widget, int index = -1) =>
        Do(document, new AddWidgetEdit(parent, widget, index < 0 ? parent.Children.Count : index, $"add {widget.Type}"));

    public bool Remove(DesignDocument document, DesignNode node)
    {
        var parent = DesignEditing.FindParentOf(node, document.Root);
        // The root has no parent in the tree, so removing it, or a node not in this document,
        // returns false and records nothing.
        if (parent is null) return false;
        Do(document, new RemoveWidgetEdit(parent, node, parent.Children.IndexOf(node), $"remove {node.Type}"));
        return true;
    }

    public bool MoveResize(DesignDocument document, DesignNode node, DesignBounds bounds)
    {
        var before = MoveResizeEdit.Capture(node);
        // Copies every captured value and overwrites only the four bounds keys, so the other
        // properties compare equal in IsMeaningful.
        var after = new Dictionary<string, string>(before)
        {
            ["X"] = Number(bounds.X), ["Y"] = Number(bounds.Y),
            ["Width"] = Number(bounds.Width), ["Height"] = Number(bounds.Height),
        };
        // When IsMeaningful rejects the pair, nothing is applied or recorded and the caller gets
        // false.
        if (!MoveResizeEdit.IsMeaningful(before, after)) return false;
        Do(document, new MoveResizeEdit(node, before, after, $"move {node.Type}"));
        return true;
    }

    public bool Reorder(DesignDocument document, DesignNode node, bool forward)
    {
        var parent = DesignEditing.FindParentOf(node, document.Root);
        if (parent is null) return false;
        var before = ReorderEdit.Capture(parent);
        // The new order is built on a copy; the parent's own list changes only when the
        // ReorderEdit is applied.
        var order = parent.Children.ToList();
        if (!DesignEditing.MoveInOrder(order, node, forward)) return false;
        Do(document, new ReorderEdit(parent, before, order, $"reorder {node.Type}"));
        return true;
    }

    public void SetProperty(DesignDocument document, DesignNode node, string key, string? value) =>
        Do(document, new PropertyEdit(node, key, node.Properties.GetValueOrDefault(key), value, $"set {key}"));

    public string Copy(IEnumerable<DesignNode> nodes) => DesignClipboardCodec.Encode(nodes);

    public IReadOnlyList<DesignNode> Paste(DesignDocument document, DesignNode parent, string clipboardText)
    {
        // Text that decodes to nothing pastes nothing and returns an empty list.
        var pasted = DesignClipboardCodec.DecodeMany(clipboardText) ?? [];
        foreach (var widget in pasted)
            Do(document, new PasteEdit(parent, widget, parent.Children.Count, $"paste {widget.Type}"));
        return pasted;
    }

    public bool CanUndo(DesignDocument document) => Stack(document).CanUndo;
    public bool CanRedo(DesignDocument document) => Stack(document).CanRedo;
    public bool Undo(DesignDocument document) => Stack(document).Undo(document);
    public bool Redo(DesignDocument document) => Stack(document).Redo(document);

    private void Do(DesignDocument document, IDesignEdit edit)
    {
        edit.Apply(document);
        Stack(document).Record(edit);
        document.LastModifiedAt = DateTime.UtcNow;
    }

    private DesignUndoStack Stack(DesignDocument document) => _stacks.GetValue(document, _ => new DesignUndoStack());

    /// <summary>
    /// Invariant culture keeps a dot as the decimal point, so 12.5 is stored as "12.5" even under a
    /// locale that writes "12,5".
    /// </summary>
    private static string Number(double value) => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
