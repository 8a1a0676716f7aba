namespace Lorlato.Core.Models;

/// <summary>
/// The side of a file that a side-by-side git diff reads: as last committed, or as on disk now.
/// </summary>
public enum GitDiffRevision
{
    HeadCommit,
    WorkingTree
}
