/*
 * Keeps the design editor's widget definitions: a fixed built-in list taken once when the catalog
 * is made, and a custom list that can change at run time. Every query goes through All, which
 * copies both lists under a lock into a new list with the built-ins first, so callers work on a
 * snapshot. Type lookups ignore case; category lookups do not.
 */
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Design;

/// <summary>
/// The design editor's widget palette: every built-in from <see cref="DesignerToolbox"/>, in its
/// order, followed by the custom widgets registered at run time.
/// </summary>
public sealed class WidgetCatalog : IWidgetCatalog
{
    /// <summary>
    /// This list never changes after construction, so RegisterCustomWidget can check it without
    /// taking the lock.
    /// </summary>
    private readonly IReadOnlyList<WidgetDefinition> _builtIns = DesignerToolbox.BuildAll();
    private readonly List<WidgetDefinition> _custom = new();
    private readonly object _gate = new();

    public IReadOnlyList<WidgetDefinition> All
    {
        // The copy is made inside the lock so that a register or unregister on another thread
        // cannot change the custom list while it is being enumerated.
        get { lock (_gate) return _builtIns.Concat(_custom).ToList(); }
    }

    /// <summary>
    /// Registration refuses the name of any built-in, ignoring case, so at most one entry can match
    /// a given type.
    /// </summary>
    public WidgetDefinition? Find(string type) =>
        All.FirstOrDefault(w => string.Equals(w.Type, type, StringComparison.OrdinalIgnoreCase));

    public IReadOnlyList<string> Categories => All.Select(w => w.Category).Distinct(StringComparer.Ordinal).ToList();

    public IReadOnlyList<WidgetDefinition> InCategory(string category) =>
        All.Where(w => string.Equals(w.Category, category, StringComparison.Ordinal)).ToList();

    public DesignNode CreateNode(string type)
    {
        // The node gets its own copy of the defaults, so editing its properties leaves the
        // definition's dictionary as it was.
        var definition = Find(type) ?? throw new ArgumentException($"Unknown widget type '{type}'.", nameof(type));
        return new DesignNode
        {
            Type = definition.Type,
            Name = definition.DisplayName,
            Properties = new Dictionary<string, string>(definition.DefaultProperties),
        };
    }

    /// <summary>A built-in type cannot be replaced; registering a custom type again replaces it.</summary>
    public void RegisterCustomWidget(WidgetDefinition definition)
    {
        if (string.IsNullOrWhiteSpace(definition.Type))
            throw new ArgumentException("A widget needs a type.", nameof(definition));
        if (_builtIns.Any(w => string.Equals(w.Type, definition.Type, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException($"'{definition.Type}' is a built-in widget.");
        lock (_gate)
        {
            _custom.RemoveAll(w => string.Equals(w.Type, definition.Type, StringComparison.OrdinalIgnoreCase));
            _custom.Add(definition);
        }
    }

    public void UnregisterCustomWidget(string type)
    {
        lock (_gate) _custom.RemoveAll(w => string.Equals(w.Type, type, StringComparison.OrdinalIgnoreCase));
    }
}
