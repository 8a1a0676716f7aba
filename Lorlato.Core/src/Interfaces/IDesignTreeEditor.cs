using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// The design canvas's edits to a document's widget tree. Every edit is recorded on the
/// document's own undo stack, so each can be undone and redone.
/// </summary>
public interface IDesignTreeEditor
{
    /// <summary>Inserts <paramref name="widget"/> under <paramref name="parent"/>; a negative index appends.</summary>
    void Add(DesignDocument document, DesignNode parent, DesignNode widget, int index = -1);

    /// <summary>False for the root or a node not in the document.</summary>
    bool Remove(DesignDocument document, DesignNode node);

    /// <summary>Writes X, Y, Width and Height; false when nothing changed.</summary>
    bool MoveResize(DesignDocument document, DesignNode node, DesignBounds bounds);

    /// <summary>Moves a node one step forward or back among its siblings; false at the end.</summary>
    bool Reorder(DesignDocument document, DesignNode node, bool forward);

    /// <summary>A null or empty value clears the property.</summary>
    void SetProperty(DesignDocument document, DesignNode node, string key, string? value);

    /// <summary>The clipboard text for the nodes, in <see cref="DesignClipboardCodec"/>'s format.</summary>
    string Copy(IEnumerable<DesignNode> nodes);

    /// <summary>Pastes fresh copies under <paramref name="parent"/>; empty when the text holds no design payload.</summary>
    IReadOnlyList<DesignNode> Paste(DesignDocument document, DesignNode parent, string clipboardText);

    bool CanUndo(DesignDocument document);
    bool CanRedo(DesignDocument document);
    bool Undo(DesignDocument document);
    bool Redo(DesignDocument document);
}
