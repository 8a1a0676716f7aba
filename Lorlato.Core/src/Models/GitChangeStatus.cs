/*
 * Kinds of change git reports for a file, including untracked files.
 */
namespace Lorlato.Core.Models;

public enum GitChangeStatus
{
    Modified,
    Added,
    Deleted,
    Renamed,
    Untracked
}
