namespace Lorlato.Core.Models;

/// <summary>
/// Adds a node at the top level, or under parentId when one is given.
/// </summary>
public sealed class AddNodeCommand(DesignNode node, string? parentId = null) : IDesignEdit
{
    public string Describe => $"add {node.Type}";

    public void Apply(DesignDocument document)
    {
        // An unknown parentId makes Apply a no-op, and Revert then has nothing to remove.
        if (parentId is not null)
            document.FindById(parentId)?.Children.Add(node);
        else
            document.InsertNode(node);
    }

    public void Revert(DesignDocument document)
    {
        if (parentId is not null)
        {
            // Removes by reference, so Revert must get the same instance that Apply added.
            document.FindById(parentId)?.Children.Remove(node);
            return;
        }

        // Top-level nodes are removed by id, not by reference.
        document.RemoveById(node.Id);
    }
}

/// <summary>
/// Keeps the removed node so Revert can put it back.
/// </summary>
public sealed class RemoveNodeCommand(string nodeId) : IDesignEdit
{
    private DesignNode? removed;

    public string Describe => $"remove {nodeId}";

    public void Apply(DesignDocument document)
    {
        // Captured before removal; a missing id leaves this null and makes Revert a no-op.
        removed = document.FindById(nodeId);
        document.RemoveById(nodeId);
    }

    /// <summary>
    /// The node is reinserted at the top level, even if it was nested under a parent.
    /// </summary>
    public void Revert(DesignDocument document)
    {
        if (removed is not null)
            document.InsertNode(removed);
    }
}

/// <summary>
/// Remembers the earlier value so Revert can restore it.
/// </summary>
public sealed class SetPropertyCommand(string nodeId, string key, object value) : IDesignEdit
{
    private string? previousValue;
    private bool hadPrevious;

    public string Describe => $"set {key}";

    public void Apply(DesignDocument document)
    {
        var node = document.FindById(nodeId);
        if (node is null) return;

        // hadPrevious tells a key that was absent from one stored with a value.
        hadPrevious = node.Properties.TryGetValue(key, out previousValue);
        document.SetProperty(nodeId, key, value);
    }

    public void Revert(DesignDocument document)
    {
        // A key that was absent before Apply is removed again: an empty value clears it.
        document.SetProperty(nodeId, key, hadPrevious ? previousValue ?? string.Empty : string.Empty);
    }
}

/// <summary>
/// Moves a node to a new per-document position. Stored in
/// <see cref="DesignDocument.CanvasPositions"/> rather than on the node itself so a
/// node's properties map stays in sync with the C# <c>[Property]</c>-decorated code
/// the designer generates (README §6.2).
/// </summary>
public sealed class MoveNodeCommand(string nodeId, DesignPoint from, DesignPoint to) : IDesignEdit
{
    public string Describe => $"move {nodeId}";

    /// <summary>
    /// Works even when nodeId has no stored position yet, since the indexer adds the entry.
    /// </summary>
    public void Apply(DesignDocument document) => document.CanvasPositions[nodeId] = to;

    public void Revert(DesignDocument document) => document.CanvasPositions[nodeId] = from;
}

/// <summary>
/// Refreshes a <see cref="DesignDocument"/>'s pinned timestamp from its file on disk.
/// </summary>
public static class DesignDocumentExtensions
{
    /// <summary>
    /// Only a document that already has a pinned time is updated; a missing file leaves it
    /// unchanged.
    /// </summary>
    public static void RefreshPinnedWriteTime(this DesignDocument document)
    {
        if (document.PinnedLastWriteTimeUtc is null || !File.Exists(document.FilePath)) return;
        document.PinnedLastWriteTimeUtc = File.GetLastWriteTimeUtc(document.FilePath);
    }
}
