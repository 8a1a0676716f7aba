namespace Lorlato.Core.Models;

/// <summary>
/// One read of a repository for the source-control panel: the current branch and the changes on
/// each side of the index. A folder outside any repository gives an empty branch and no changes.
/// </summary>
public class GitStatus
{
    public string Branch { get; set; } = string.Empty;

    /// <summary>Changes in the index against HEAD, each with IsStaged set.</summary>
    public IReadOnlyList<GitChangeItem> StagedChanges { get; set; } = [];

    /// <summary>Changes in the working tree against the index, untracked files included.</summary>
    public IReadOnlyList<GitChangeItem> UnstagedChanges { get; set; } = [];
}
