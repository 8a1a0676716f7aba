using System.Text.RegularExpressions;
using LibGit2Sharp;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Git;

/// <summary>
/// Git through libgit2. Every call opens the repository that holds the given folder and closes it
/// again, so the service keeps no handle between calls. A folder outside any repository, or a
/// failed operation, gives false, an empty string or an empty list rather than an exception.
/// </summary>
public partial class LibGit2SharpGitService : ITransactionalGitService
{
    private const string DefaultAuthorName = "Lorlato Developer";
    private const string DefaultAuthorEmail = "dev@lorlato.example";

    public string LastGitTransferError { get; private set; } = string.Empty;

    /// <summary>
    /// Saves tracked and untracked changes as a stash entry and puts them straight back, so the
    /// working tree is unchanged. With nothing to save, the checkpoint is the HEAD commit itself.
    /// </summary>
    public Task<string> CreateCheckpointStashAsync(string repositoryPath, string description) =>
        RunAsync(repositoryPath, string.Empty, repo =>
        {
            var stash = repo.Stashes.Add(BuildSignature(repo), description, StashModifiers.IncludeUntracked);
            if (stash is null)
            {
                return repo.Head.Tip?.Sha ?? string.Empty;
            }

            repo.Stashes.Apply(0, new StashApplyOptions { ApplyModifiers = StashApplyModifiers.ReinstateIndex });
            return stash.WorkTree.Sha;
        });

    /// <summary>
    /// Throws away every change made since the checkpoint, files created since included, then pops
    /// the checkpoint's stash entry back into the working tree and index.
    /// </summary>
    public Task<bool> RollbackToCheckpointAsync(string repositoryPath, string stashId) =>
        RunAsync(repositoryPath, false, repo =>
        {
            var index = FindStash(repo, stashId);
            var baseCommit = index >= 0 ? repo.Stashes[index].Base : CleanCheckpoint(repo, stashId);
            if (baseCommit is null)
            {
                return false;
            }

            repo.Reset(ResetMode.Hard, baseCommit);
            repo.RemoveUntrackedFiles();
            return index < 0 || repo.Stashes.Pop(index, new StashApplyOptions { ApplyModifiers = StashApplyModifiers.ReinstateIndex }) == StashApplyStatus.Applied;
        });

    public Task<bool> DiscardCheckpointAsync(string repositoryPath, string stashId) =>
        RunAsync(repositoryPath, false, repo =>
        {
            var index = FindStash(repo, stashId);
            if (index < 0)
            {
                // A checkpoint taken on a clean tree has no stash entry to drop.
                return CleanCheckpoint(repo, stashId) is not null;
            }

            repo.Stashes.Remove(index);
            return true;
        });

    public Task<IReadOnlyList<string>> GetModifiedFilesAsync(string repositoryPath) =>
        RunAsync<IReadOnlyList<string>>(repositoryPath, [], repo =>
            repo.RetrieveStatus(new StatusOptions { RecurseUntrackedDirs = true })
                .Where(e => e.State != FileStatus.Ignored && e.State != FileStatus.Unaltered)
                .Select(e => e.FilePath)
                .ToList());

    public Task<string> GetCurrentBranchAsync(string repositoryPath) =>
        RunAsync(repositoryPath, string.Empty, repo => repo.Head.FriendlyName);

    public Task<IReadOnlyList<GitChangeItem>> GetDetailedStatusAsync(string repositoryPath) =>
        RunAsync<IReadOnlyList<GitChangeItem>>(repositoryPath, [], repo => [.. ReadChanges(repo, true), .. ReadChanges(repo, false)]);

    public Task<GitStatus> GetRepositoryStatusAsync(string repositoryPath) =>
        RunAsync(repositoryPath, new GitStatus(), repo => new GitStatus
        {
            Branch = repo.Head.FriendlyName,
            StagedChanges = ReadChanges(repo, true),
            UnstagedChanges = ReadChanges(repo, false)
        });

    public Task<string> GetFileContentAsync(string repositoryPath, GitDiffRevision revision, string relativeFilePath) =>
        RunAsync(repositoryPath, string.Empty, repo =>
        {
            if (revision == GitDiffRevision.HeadCommit)
            {
                return (repo.Head.Tip?[relativeFilePath]?.Target as Blob)?.GetContentText() ?? string.Empty;
            }

            var fullPath = Path.Combine(repo.Info.WorkingDirectory, relativeFilePath);
            return File.Exists(fullPath) ? File.ReadAllText(fullPath) : string.Empty;
        });

    public Task<UnifiedDiffChunk> GetFileDiffChunkAsync(string repositoryPath, string relativeFilePath, bool staged = false) =>
        RunAsync(repositoryPath, new UnifiedDiffChunk { TargetFilePath = relativeFilePath }, repo =>
        {
            string[] paths = [relativeFilePath];
            var patch = staged
                ? repo.Diff.Compare<Patch>(repo.Head.Tip?.Tree, DiffTargets.Index, paths)
                : repo.Diff.Compare<Patch>(paths, includeUntracked: true);
            return ToChunk(relativeFilePath, patch.Content);
        });

    public Task<bool> StageFileAsync(string repositoryPath, string relativeFilePath) =>
        RunAsync(repositoryPath, false, repo => { Commands.Stage(repo, relativeFilePath); return true; });

    public Task<bool> UnstageFileAsync(string repositoryPath, string relativeFilePath) =>
        RunAsync(repositoryPath, false, repo => { Commands.Unstage(repo, relativeFilePath); return true; });

    public Task<bool> StageAllAsync(string repositoryPath) =>
        RunAsync(repositoryPath, false, repo => { Commands.Stage(repo, "*"); return true; });

    public Task<bool> UnstageAllAsync(string repositoryPath) =>
        RunAsync(repositoryPath, false, repo => { Commands.Unstage(repo, "*"); return true; });

    public Task<bool> DiscardChangesAsync(string repositoryPath, string relativeFilePath) =>
        RunAsync(repositoryPath, false, repo =>
        {
            if (repo.Head.Tip?[relativeFilePath] is not null)
            {
                repo.CheckoutPaths(repo.Head.Tip.Sha, [relativeFilePath], new CheckoutOptions { CheckoutModifiers = CheckoutModifiers.Force });
                return true;
            }

            // Not in HEAD: the committed state is no file at all, so it leaves the index and the disk.
            Commands.Unstage(repo, relativeFilePath);
            File.Delete(Path.Combine(repo.Info.WorkingDirectory, relativeFilePath));
            return true;
        });

    /// <summary>
    /// Commits what is staged; with nothing staged it commits nothing and gives false. Without an
    /// author of its own the commit is the repository's user.name and user.email, as stash and pull.
    /// </summary>
    public Task<bool> CommitAsync(string repositoryPath, string message, string authorName = DefaultAuthorName, string authorEmail = DefaultAuthorEmail) =>
        RunAsync(repositoryPath, false, repo =>
        {
            var author = authorName == DefaultAuthorName && authorEmail == DefaultAuthorEmail
                ? BuildSignature(repo)
                : new Signature(authorName, authorEmail, DateTimeOffset.Now);
            repo.Commit(message, author, author);
            return true;
        });

    public Task<string> GetRemoteUrlAsync(string repositoryPath, string remoteName = "origin") =>
        RunAsync(repositoryPath, string.Empty, repo => repo.Network.Remotes[remoteName]?.Url ?? string.Empty);

    /// <summary>
    /// Pushes the current branch to the branch of the same name on the remote and makes that its
    /// upstream, so a later pull knows where to read from.
    /// </summary>
    public Task<bool> PushAsync(string repositoryPath, string username, string token, string remoteName = "origin") =>
        TransferAsync(repositoryPath, repo =>
        {
            string? rejection = null;
            var branch = repo.Head;
            var options = new PushOptions
            {
                CredentialsProvider = Credentials(username, token),
                OnPushStatusError = error => rejection = $"{error.Reference}: {error.Message}"
            };
            repo.Network.Push(repo.Network.Remotes[remoteName], $"{branch.CanonicalName}:{branch.CanonicalName}", options);
            if (rejection is not null)
            {
                LastGitTransferError = rejection;
                return false;
            }

            repo.Branches.Update(branch, b => b.Remote = remoteName, b => b.UpstreamBranch = branch.CanonicalName);
            return true;
        });

    /// <summary>Fetches and merges the current branch's upstream; a merge that conflicts gives false.</summary>
    public Task<bool> PullAsync(string repositoryPath, string username, string token, string remoteName = "origin") =>
        TransferAsync(repositoryPath, repo =>
        {
            var options = new PullOptions { FetchOptions = new FetchOptions { CredentialsProvider = Credentials(username, token) } };
            var result = Commands.Pull(repo, BuildSignature(repo), options);
            if (result.Status == MergeStatus.Conflicts)
            {
                LastGitTransferError = "The pull stopped on merge conflicts.";
                return false;
            }

            return true;
        });

    private Task<bool> TransferAsync(string repositoryPath, Func<Repository, bool> transfer) =>
        Task.Run(() =>
        {
            LastGitTransferError = string.Empty;
            try
            {
                using var repo = Open(repositoryPath);
                return transfer(repo);
            }
            catch (Exception ex)
            {
                LastGitTransferError = ex.Message;
                return false;
            }
        });

    private static Task<T> RunAsync<T>(string repositoryPath, T fallback, Func<Repository, T> work) =>
        Task.Run(() =>
        {
            try
            {
                using var repo = Open(repositoryPath);
                return work(repo);
            }
            catch (Exception)
            {
                return fallback;
            }
        });

    /// <summary>Opens the repository that holds the folder, which may be any folder inside it.</summary>
    private static Repository Open(string path) =>
        new(Repository.Discover(path) ?? throw new RepositoryNotFoundException($"'{path}' is not inside a git repository."));

    private static Signature BuildSignature(Repository repo) =>
        repo.Config.BuildSignature(DateTimeOffset.Now) ?? new Signature(DefaultAuthorName, DefaultAuthorEmail, DateTimeOffset.Now);

    private static LibGit2Sharp.Handlers.CredentialsHandler Credentials(string username, string token) =>
        (_, _, _) => new UsernamePasswordCredentials { Username = username, Password = token };

    private static int FindStash(Repository repo, string stashId)
    {
        var index = 0;
        foreach (var stash in repo.Stashes)
        {
            if (stash.WorkTree.Sha == stashId)
            {
                return index;
            }
            index++;
        }
        return -1;
    }

    /// <summary>
    /// The checkpoint of a clean tree is the commit HEAD was on, so it stays in HEAD's history; a
    /// dropped stash entry is a commit too, but outside that history, and is no checkpoint.
    /// </summary>
    private static Commit? CleanCheckpoint(Repository repo, string id)
    {
        var commit = repo.Lookup<Commit>(id);
        return commit is not null && repo.Head.Tip is { } tip && repo.ObjectDatabase.FindMergeBase(commit, tip)?.Sha == commit.Sha ? commit : null;
    }

    /// <summary>
    /// Staged changes are the index against HEAD (renames found); unstaged ones the working tree
    /// against the index, with each untracked file listed on its own.
    /// </summary>
    private static List<GitChangeItem> ReadChanges(Repository repo, bool staged)
    {
        var patch = staged
            ? repo.Diff.Compare<Patch>(repo.Head.Tip?.Tree, DiffTargets.Index, null, null, new CompareOptions { Similarity = SimilarityOptions.Renames })
            : repo.Diff.Compare<Patch>(null, includeUntracked: true);
        return patch.Select(entry => new GitChangeItem
        {
            FilePath = entry.Path,
            IsStaged = staged,
            Status = entry.Status switch
            {
                // A file the working tree adds to the index is one git does not track yet.
                ChangeKind.Added or ChangeKind.Untracked => staged ? GitChangeStatus.Added : GitChangeStatus.Untracked,
                ChangeKind.Deleted => GitChangeStatus.Deleted,
                ChangeKind.Renamed => GitChangeStatus.Renamed,
                _ => GitChangeStatus.Modified
            },
            Additions = entry.LinesAdded,
            Deletions = entry.LinesDeleted
        }).ToList();
    }

    /// <summary>Turns a one-file patch into lines numbered on both sides, each hunk opened by a header line.</summary>
    private static UnifiedDiffChunk ToChunk(string relativeFilePath, string patchText)
    {
        var chunk = new UnifiedDiffChunk { TargetFilePath = relativeFilePath };
        int oldLine = 0, newLine = 0;
        foreach (var line in patchText.Split('\n'))
        {
            var hunk = HunkHeader().Match(line);
            if (hunk.Success)
            {
                oldLine = int.Parse(hunk.Groups[1].Value);
                newLine = int.Parse(hunk.Groups[2].Value);
                if (chunk.Header.Length == 0)
                {
                    chunk.Header = line;
                }
                chunk.Lines.Add(new DiffLine { Type = DiffLineType.Header, Content = line });
                continue;
            }

            // Lines before the first hunk are the file header; "\ No newline" notes are skipped.
            if (chunk.Lines.Count == 0 || line.Length == 0)
            {
                continue;
            }

            var content = line[1..];
            switch (line[0])
            {
                case '+':
                    chunk.Lines.Add(new DiffLine { Type = DiffLineType.Addition, Content = content, NewLineNumber = newLine++ });
                    break;
                case '-':
                    chunk.Lines.Add(new DiffLine { Type = DiffLineType.Deletion, Content = content, OldLineNumber = oldLine++ });
                    break;
                case ' ':
                    chunk.Lines.Add(new DiffLine { Type = DiffLineType.Unchanged, Content = content, OldLineNumber = oldLine++, NewLineNumber = newLine++ });
                    break;
            }
        }
        return chunk;
    }

    [GeneratedRegex(@"^@@ -(\d+)(?:,\d+)? \+(\d+)(?:,\d+)? @@")]
    private static partial Regex HunkHeader();
}
