/*
 * Kinds of line in a unified diff, including header lines.
 */
namespace Lorlato.Core.Models;

public enum DiffLineType
{
    Addition,
    Deletion,
    Unchanged,
    Header
}
