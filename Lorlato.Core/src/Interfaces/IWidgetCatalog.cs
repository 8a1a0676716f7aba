using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Catalog of every widget type the design editor can place (README §6.2 Design Mode).
/// The built-ins are fixed; plugins and the WidgetSDK can <see cref="RegisterCustomWidget"/>
/// their own types, which then show up in the palette like any built-in.
/// </summary>
public interface IWidgetCatalog
{
    /// <summary>
    /// Built-in and custom widgets together, in palette order.
    /// </summary>
    IReadOnlyList<WidgetDefinition> All { get; }
    /// <summary>
    /// Returns null for an unknown type name.
    /// </summary>
    WidgetDefinition? Find(string type);

    /// <summary>Distinct category names, built-ins first.</summary>
    IReadOnlyList<string> Categories { get; }
    /// <summary>
    /// Returns an empty list for a category with no widgets.
    /// </summary>
    IReadOnlyList<WidgetDefinition> InCategory(string category);

    /// <summary>Creates a fresh design node for a widget type — its default properties, but no canvas coordinates.</summary>
    DesignNode CreateNode(string type);

    /// <summary>
    /// The registered type then appears in All, Find and the palette like a built-in.
    /// </summary>
    void RegisterCustomWidget(WidgetDefinition definition);
    /// <summary>
    /// Only custom types are meant to be removed; built-ins are fixed.
    /// </summary>
    void UnregisterCustomWidget(string type);
}
