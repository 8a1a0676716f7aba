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
    [JsonIgnore]
    [ObservableProperty]
    private string _filePath = string.Empty;
}
