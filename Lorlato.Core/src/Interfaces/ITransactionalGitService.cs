using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Git operations, including stash-based checkpoints that let agent edits be rolled back.
/// </summary>
public interface ITransactionalGitService
{
    /// <summary>
    /// Returns the stash id that RollbackToCheckpointAsync and DiscardCheckpointAsync expect.
    /// </summary>
    Task<string> CreateCheckpointStashAsync(string repositoryPath, string description);
    /// <summary>
    /// Restores the working tree to the stash identified by stashId.
    /// </summary>
    Task<bool> RollbackToCheckpointAsync(string repositoryPath, string stashId);
    /// <summary>
    /// Drops the checkpoint without touching the working tree, keeping current changes.
    /// </summary>
    Task<bool> DiscardCheckpointAsync(string repositoryPath, string stashId);
    Task<IReadOnlyList<string>> GetModifiedFilesAsync(string repositoryPath);
    Task<string> GetCurrentBranchAsync(string repositoryPath);

    // Source Control — inline diff, staging, commit, push/pull.
    Task<IReadOnlyList<GitChangeItem>> GetDetailedStatusAsync(string repositoryPath);
    /// <summary>
    /// The branch with the staged and unstaged changes, as the source-control panel shows them.
    /// </summary>
    Task<GitStatus> GetRepositoryStatusAsync(string repositoryPath);
    /// <summary>
    /// The file's text at HEAD or in the working tree; empty where the file does not exist there.
    /// </summary>
    Task<string> GetFileContentAsync(string repositoryPath, GitDiffRevision revision, string relativeFilePath);
    /// <summary>
    /// With staged true the diff compares the index to HEAD; otherwise the working tree to the
    /// index.
    /// </summary>
    Task<UnifiedDiffChunk> GetFileDiffChunkAsync(string repositoryPath, string relativeFilePath, bool staged = false);
    Task<bool> StageFileAsync(string repositoryPath, string relativeFilePath);
    Task<bool> UnstageFileAsync(string repositoryPath, string relativeFilePath);
    Task<bool> StageAllAsync(string repositoryPath);
    Task<bool> UnstageAllAsync(string repositoryPath);
    /// <summary>Restores a tracked file to its committed state, or deletes an untracked one. Destructive.</summary>
    Task<bool> DiscardChangesAsync(string repositoryPath, string relativeFilePath);
    /// <summary>
    /// The default author values apply only when the caller supplies none.
    /// </summary>
    Task<bool> CommitAsync(string repositoryPath, string message, string authorName = "Lorlato Developer", string authorEmail = "dev@lorlato.example");
    Task<string> GetRemoteUrlAsync(string repositoryPath, string remoteName = "origin");
    /// <summary>
    /// The token is sent as the password for the remote; on false, read LastGitTransferError.
    /// </summary>
    Task<bool> PushAsync(string repositoryPath, string username, string token, string remoteName = "origin");
    Task<bool> PullAsync(string repositoryPath, string username, string token, string remoteName = "origin");

    /// <summary>
    /// Error output from the most recent push/pull, so a failed transfer can be shown
    /// to the user even though <c>PushAsync</c>/<c>PullAsync</c> only return a <c>bool</c>.
    /// </summary>
    string LastGitTransferError { get; }
}
