using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

/// <summary>
/// A single widget instance on the design canvas. Carries a stable identity (<see cref="Id"/>,
/// which survives moves and property edits), a <see cref="Type"/> (the <see cref="WidgetDefinition.Type"/>
/// key), a display <see cref="Name"/>, an open <see cref="Properties"/> bag (position, size, and anything
/// a generator cares about), and a nested tree of <see cref="Children"/>.
/// </summary>
public partial class DesignNode : ObservableObject
{
    /// <summary>Stable identity, independent of <see cref="Name"/> and position.</summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// Type and Name raise change notifications through the generated properties. Properties does
    /// not, so edits to the bag must go through SetProperty for bindings to see them.
    /// </summary>
    [ObservableProperty] private string _type = "StackPanel";
    [ObservableProperty] private string _name = "Widget";

    /// <summary>Runtime-only canvas selection flag; never serialized.</summary>
    [property: JsonIgnore]
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>Free-form properties — X, Y, Width, Height, Text, Color, etc.</summary>
    public Dictionary<string, string> Properties { get; set; } = new();
    /// <summary>
    /// Reordering and undo code keep references to Children instances, so swapping the collection
    /// out breaks those references.
    /// </summary>
    public ObservableCollection<DesignNode> Children { get; set; } = new();

    /// <summary>
    /// Empty values are never stored, so an absent key and a cleared one both return the fallback.
    /// </summary>
    public string GetProperty(string key, string fallback = "")
        => Properties.TryGetValue(key, out var value) ? value : fallback;

    /// <summary>
    /// Writes (or clears, with a blank/null value) a property. Raises <see cref="ObservableObject.PropertyChanged"/>
    /// for the bag so a bound inspector / preview rebinds.
    /// </summary>
    public void SetProperty(string key, string value)
    {
        // A null or empty value removes the key. Because of this the bag never holds an empty
        // string, and undo can write an empty string to mean "absent".
        if (string.IsNullOrEmpty(value)) Properties.Remove(key);
        else Properties[key] = value;
        // This fires even when nothing changed, for example when removing a key that was not
        // there.
        OnPropertyChanged(nameof(Properties));
    }

    /// <summary>Depth-first walk: this node first, then every descendant.</summary>
    public IEnumerable<DesignNode> Flatten()
    {
        // The walk is lazy and recursive, so Children must not be modified while the result is
        // being enumerated.
        yield return this;
        foreach (var child in Children)
            foreach (var node in child.Flatten())
                yield return node;
    }

    /// <summary>Counts this node and all descendants.</summary>
    public int CountAll() => Flatten().Count();

    /// <summary>
    /// Deep copy with a fresh <see cref="Id"/> on every node — for paste and duplicate. Identity must
    /// not survive a clone or two nodes would share an id.
    /// </summary>
    public DesignNode DeepClone()
    {
        // IsSelected is not copied, so a clone always starts unselected.
        var copy = new DesignNode { Type = Type, Name = Name, Id = Guid.NewGuid().ToString("N") };
        // Copying key by key gives the clone its own dictionary, so later edits on either node
        // don't affect the other.
        foreach (var (k, v) in Properties)
            copy.Properties[k] = v;
        foreach (var child in Children)
            copy.Children.Add(child.DeepClone());
        return copy;
    }
}
