using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

public partial class DesignDocument : ObservableObject
{
    /// <summary>Stable identity of the document.</summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    [ObservableProperty] private string _name = "Untitled Design";
    /// <summary>
    /// WidgetCount raises no notification when Root or its descendants change, so bound views must
    /// refresh it themselves.
    /// </summary>
    [ObservableProperty] private DesignNode _root = new() { Type = "StackPanel", Name = "Root" };
    [ObservableProperty] private string _targetFramework = "Avalonia";

    /// <summary>
    /// Stored as UTC.
    /// </summary>
    public DateTime LastModifiedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Each read walks the whole tree.
    /// </summary>
    public int WidgetCount => Root.CountAll();

    /// <summary>Set by Save-As/Open; runtime-only and never serialized.</summary>
    [property: JsonIgnore]
    [ObservableProperty]
    private string _filePath = string.Empty;

    /// <summary>Per-node canvas positions written by MoveNodeCommand.</summary>
    public Dictionary<string, DesignPoint> CanvasPositions { get; set; } = new();

    /// <summary>The file's write time when the document was pinned; null when not pinned.</summary>
    public DateTime? PinnedLastWriteTimeUtc { get; set; }

    public DesignNode? FindById(string id) => Root.Flatten().FirstOrDefault(n => n.Id == id);

    /// <summary>Adds a node at the top level, under the root.</summary>
    public void InsertNode(DesignNode node) => Root.Children.Add(node);

    /// <summary>Removes the node with this id from wherever it sits; the root itself is never removed.</summary>
    public bool RemoveById(string id)
    {
        foreach (var parent in Root.Flatten())
        {
            var child = parent.Children.FirstOrDefault(c => c.Id == id);
            if (child is not null)
            {
                return parent.Children.Remove(child);
            }
        }

        return false;
    }

    public void SetProperty(string nodeId, string key, object value) =>
        FindById(nodeId)?.SetProperty(key, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);
}
