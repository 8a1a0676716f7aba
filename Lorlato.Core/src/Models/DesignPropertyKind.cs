namespace Lorlato.Core.Models;

/// <summary>
/// The kind of value a design widget property holds, which decides the editor
/// the property panel shows for it. Mirrors README §6.2.
/// </summary>
public enum DesignPropertyKind
{
    /// <summary>
    /// Each kind picks the editor the property panel shows.
    /// </summary>
    Text,
    Number,
    Length,
    Color,
    Boolean,
    Choice,

    /// <summary>
    /// A literal OR an expression — either hard-coded raw text, or a data-binding
    /// expression resolved at render time.
    /// </summary>
    Expression
}
