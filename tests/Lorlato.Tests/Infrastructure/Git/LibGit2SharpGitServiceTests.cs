/*
 * Exercises the LibGit2Sharp-backed git service against real repositories created in a per-test
 * temporary folder, which Dispose deletes afterwards. Most tests start from NewRepoAsync, which
 * initialises a repository and makes its first commit through the service itself, so staging and
 * committing must work before any scenario runs. Service results are checked against the files on
 * disk or against what LibGit2Sharp reads back directly. The push and pull test adds a bare
 * repository in the same folder as the remote, and the last test checks that a folder with no
 * repository gives empty values and false rather than throwing.
 */
using LibGit2Sharp;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Git;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Git;

public sealed class LibGit2SharpGitServiceTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own temporary folder and
    /// no repositories are shared between tests.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("lorlato-git-").FullName;
    private readonly LibGit2SharpGitService _git = new();

    /// <summary>
    /// The recursive delete also removes the bare remote and the clone made by the push and pull
    /// test, since both live under the same root.
    /// </summary>
    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public async Task Status_gives_the_branch_and_the_staged_and_unstaged_changes_with_line_counts()
    {
        var dir = await NewRepoAsync();
        using (var repo = new Repository(dir))
        {
            // The checkout goes through LibGit2Sharp directly, so the status must report the
            // branch that is actually checked out.
            Commands.Checkout(repo, repo.CreateBranch("feature"));
        }
        // Turning "one\ntwo\n" into "one\nTWO\nthree\n" deletes "two" and adds "TWO" and "three",
        // which is the 2 additions and 1 deletion expected below.
        Write(dir, "a.txt", "one\nTWO\nthree\n");
        Write(dir, "b.txt", "new\n");
        await _git.StageFileAsync(dir, "b.txt");
        Write(dir, "sub/c.txt", "c\n");

        // Status is asked for from the subfolder, so the service has to find the repository above
        // it; paths still come back relative to the root, with forward slashes, as in "sub/c.txt".
        var status = await _git.GetRepositoryStatusAsync(Path.Combine(dir, "sub"));

        Assert.Equal("feature", status.Branch);
        var staged = Assert.Single(status.StagedChanges);
        Assert.Equal(("b.txt", GitChangeStatus.Added, 1, 0, true), (staged.FilePath, staged.Status, staged.Additions, staged.Deletions, staged.IsStaged));
        // The list is sorted by path before comparing, so the order in which the service returns
        // unstaged changes does not matter.
        Assert.Equal(
            [("a.txt", GitChangeStatus.Modified, 2, 1, false), ("sub/c.txt", GitChangeStatus.Untracked, 1, 0, false)],
            status.UnstagedChanges.Select(c => (c.FilePath, c.Status, c.Additions, c.Deletions, c.IsStaged)).OrderBy(c => c.FilePath));
    }

    [Fact]
    public async Task Stage_unstage_and_discard_move_changes_between_index_and_HEAD()
    {
        var dir = await NewRepoAsync();
        // a.txt is a change to a tracked file and u.txt is untracked, so the stage-all and
        // unstage-all counts below include both kinds.
        Write(dir, "a.txt", "changed\n");
        Write(dir, "u.txt", "untracked\n");

        Assert.True(await _git.StageFileAsync(dir, "a.txt"));
        Assert.Equal(["a.txt"], (await _git.GetRepositoryStatusAsync(dir)).StagedChanges.Select(c => c.FilePath));
        Assert.True(await _git.UnstageFileAsync(dir, "a.txt"));
        Assert.Empty((await _git.GetRepositoryStatusAsync(dir)).StagedChanges);

        // StageAllAsync also picks up the untracked file, which gives two staged entries; after
        // UnstageAllAsync both count as unstaged again.
        Assert.True(await _git.StageAllAsync(dir));
        Assert.Equal(2, (await _git.GetRepositoryStatusAsync(dir)).StagedChanges.Count);
        Assert.True(await _git.UnstageAllAsync(dir));
        Assert.Equal(2, (await _git.GetRepositoryStatusAsync(dir)).UnstagedChanges.Count);

        // a.txt is staged before the discard, so the discard has to restore both the index and the
        // working tree from HEAD for the file to read "one\ntwo\n".
        await _git.StageFileAsync(dir, "a.txt");
        Assert.True(await _git.DiscardChangesAsync(dir, "a.txt"));
        // For an untracked file there is nothing in HEAD to restore, so the discard deletes the
        // file.
        Assert.True(await _git.DiscardChangesAsync(dir, "u.txt"));
        Assert.Equal("one\ntwo\n", Read(dir, "a.txt"));
        Assert.False(File.Exists(Path.Combine(dir, "u.txt")));
        Assert.Empty(await _git.GetModifiedFilesAsync(dir));
    }

    [Fact]
    public async Task Commit_records_the_staged_changes_as_the_repositorys_user_and_refuses_when_nothing_is_staged()
    {
        var dir = await NewRepoAsync();
        using (var config = new Repository(dir))
        {
            // The author identity comes only from this repository's own config, and the check
            // after the commit expects exactly this name and email on it.
            config.Config.Set("user.name", "Ann");
            config.Config.Set("user.email", "ann@example.org");
        }
        Write(dir, "a.txt", "committed\n");
        Write(dir, "left.txt", "not staged\n");
        await _git.StageFileAsync(dir, "a.txt");

        Assert.True(await _git.CommitAsync(dir, "Second"));
        // After the first commit nothing is staged, because left.txt was never added, so the
        // service returns false instead of recording an empty commit.
        Assert.False(await _git.CommitAsync(dir, "Empty"));

        using var repo = new Repository(dir);
        Assert.Equal(("Second", "Ann", "ann@example.org"), (repo.Head.Tip.MessageShort, repo.Head.Tip.Author.Name, repo.Head.Tip.Author.Email));
        Assert.Equal("committed\n", await _git.GetFileContentAsync(dir, GitDiffRevision.HeadCommit, "a.txt"));
        // Indexing the tip commit by path gives null when its tree has no such entry, which shows
        // the unstaged file stayed out of the commit.
        Assert.Null(repo.Head.Tip["left.txt"]);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Rollback_to_a_checkpoint_restores_the_files_as_they_were_when_it_was_taken(bool dirty)
    {
        var dir = await NewRepoAsync();
        // With dirty false the repository is clean when the checkpoint is taken, and an id is
        // still expected.
        if (dirty)
        {
            Write(dir, "a.txt", "mine\n");
            Write(dir, "u.txt", "untracked\n");
        }
        var before = Read(dir, "a.txt");

        var id = await _git.CreateCheckpointStashAsync(dir, "before the run");
        Assert.NotEmpty(id);
        // The working tree, including the untracked file, must look the same right after the
        // checkpoint, so taking one cannot leave the changes stashed away.
        Assert.Equal(before, Read(dir, "a.txt"));
        Assert.Equal(dirty, File.Exists(Path.Combine(dir, "u.txt")));

        // These edits change a tracked file and add a new one after the checkpoint; the rollback
        // must undo both.
        Write(dir, "a.txt", "agent edit\n");
        Write(dir, "agent.txt", "agent file\n");
        Assert.True(await _git.RollbackToCheckpointAsync(dir, id));

        Assert.Equal(before, Read(dir, "a.txt"));
        Assert.Equal(dirty, File.Exists(Path.Combine(dir, "u.txt")));
        Assert.False(File.Exists(Path.Combine(dir, "agent.txt")));
        using var repo = new Repository(dir);
        // No stash entries remain after the rollback, so rolling back also consumes the
        // checkpoint.
        Assert.Empty(repo.Stashes);
    }

    [Fact]
    public async Task Discarding_a_checkpoint_drops_it_and_keeps_the_current_changes()
    {
        var dir = await NewRepoAsync();
        Write(dir, "a.txt", "mine\n");
        var id = await _git.CreateCheckpointStashAsync(dir, "before the run");
        Write(dir, "a.txt", "agent edit\n");

        Assert.True(await _git.DiscardCheckpointAsync(dir, id));

        Assert.Equal("agent edit\n", Read(dir, "a.txt"));
        // After a discard the id no longer points to a checkpoint, so rolling back to it returns
        // false.
        Assert.False(await _git.RollbackToCheckpointAsync(dir, id));
    }

    [Fact]
    public async Task File_content_is_read_from_HEAD_or_the_working_tree()
    {
        var dir = await NewRepoAsync();
        Write(dir, "a.txt", "edited\n");
        Write(dir, "new.txt", "fresh\n");

        Assert.Equal("one\ntwo\n", await _git.GetFileContentAsync(dir, GitDiffRevision.HeadCommit, "a.txt"));
        Assert.Equal("edited\n", await _git.GetFileContentAsync(dir, GitDiffRevision.WorkingTree, "a.txt"));
        // A file missing from HEAD reads as an empty string rather than failing.
        Assert.Equal(string.Empty, await _git.GetFileContentAsync(dir, GitDiffRevision.HeadCommit, "new.txt"));
    }

    [Fact]
    public async Task File_diff_numbers_each_line_on_its_side_and_compares_the_index_when_staged()
    {
        var dir = await NewRepoAsync();
        Write(dir, "a.txt", "one\nTWO\n");

        var chunk = await _git.GetFileDiffChunkAsync(dir, "a.txt");

        Assert.Equal("@@ -1,2 +1,2 @@", chunk.Header);
        // The hunk's header line has no numbers, the unchanged line has both, the deletion only
        // its old number and the addition only its new number.
        Assert.Equal(
            [(DiffLineType.Header, (int?)null, (int?)null), (DiffLineType.Unchanged, 1, 1), (DiffLineType.Deletion, 2, null), (DiffLineType.Addition, null, 2)],
            chunk.Lines.Select(l => (l.Type, l.OldLineNumber, l.NewLineNumber)));
        // Content excludes the +/- marker and the line break, so it is just "two" and "TWO".
        Assert.Equal(["two", "TWO"], chunk.Lines.Where(l => l.Type is DiffLineType.Deletion or DiffLineType.Addition).Select(l => l.Content));

        await _git.StageFileAsync(dir, "a.txt");
        // Once the file is staged the working tree matches the index, so the default diff is
        // empty; staged: true compares the index with HEAD, giving one line added and one removed.
        Assert.Empty((await _git.GetFileDiffChunkAsync(dir, "a.txt")).Lines);
        var staged = await _git.GetFileDiffChunkAsync(dir, "a.txt", staged: true);
        Assert.Equal((1, 1), (staged.AdditionsCount, staged.DeletionsCount));
    }

    [Fact]
    public async Task Push_and_pull_carry_commits_through_a_bare_remote_and_a_rejected_push_reports_why()
    {
        // The bare repository serves as origin, and its file URI is the URL the service must
        // report back.
        var bare = Repository.Init(Path.Combine(_root, "remote.git"), isBare: true);
        var url = new Uri(bare).AbsoluteUri;
        var a = await NewRepoAsync("a");
        using (var repo = new Repository(a))
        {
            repo.Network.Remotes.Add("origin", url);
        }

        // The first push publishes the initial commit so the second working copy can be cloned
        // from the remote.
        Assert.True(await _git.PushAsync(a, "user", "token"));
        Assert.Equal(url, await _git.GetRemoteUrlAsync(a));
        var b = Path.Combine(_root, "b");
        Repository.Clone(url, b);

        Write(a, "from-a.txt", "a\n");
        await _git.StageAllAsync(a);
        await _git.CommitAsync(a, "From a");
        Assert.True(await _git.PushAsync(a, "user", "token"));
        // LastGitTransferError is the failure message, so a failing pull shows the service's
        // reason.
        Assert.True(await _git.PullAsync(b, "user", "token"), _git.LastGitTransferError);
        Assert.Equal("a\n", Read(b, "from-a.txt"));

        Write(a, "again.txt", "a\n");
        await _git.StageAllAsync(a);
        // a pushes "Again" while b commits on the older tip, so b's push is not a fast-forward and
        // is rejected, giving false and an error text.
        await _git.CommitAsync(a, "Again");
        await _git.PushAsync(a, "user", "token");
        Write(b, "from-b.txt", "b\n");
        await _git.StageAllAsync(b);
        await _git.CommitAsync(b, "From b");
        Assert.False(await _git.PushAsync(b, "user", "token"));
        Assert.NotEmpty(_git.LastGitTransferError);
    }

    [Fact]
    public async Task A_folder_outside_any_repository_gives_empty_results_and_false()
    {
        // The folder is created under the temporary root without initialising a repository.
        var dir = Directory.CreateDirectory(Path.Combine(_root, "plain")).FullName;
        Write(dir, "a.txt", "x\n");

        var status = await _git.GetRepositoryStatusAsync(dir);
        Assert.Equal((string.Empty, 0, 0), (status.Branch, status.StagedChanges.Count, status.UnstagedChanges.Count));
        Assert.False(await _git.StageFileAsync(dir, "a.txt"));
        Assert.False(await _git.CommitAsync(dir, "x"));
        // Creating a checkpoint here gives an empty id instead of a stash reference.
        Assert.Equal(string.Empty, await _git.CreateCheckpointStashAsync(dir, "x"));
        Assert.Equal(string.Empty, await _git.GetFileContentAsync(dir, GitDiffRevision.WorkingTree, "a.txt"));
        Assert.False(await _git.PullAsync(dir, "user", "token"));
        // A failed pull also records an error text, just as a rejected push does.
        Assert.NotEmpty(_git.LastGitTransferError);
    }

    /// <summary>A repository with a.txt ("one\ntwo\n") committed through the service.</summary>
    private async Task<string> NewRepoAsync(string name = "work")
    {
        var dir = Path.Combine(_root, name);
        Repository.Init(dir);
        Write(dir, "a.txt", "one\ntwo\n");
        // The first commit goes through StageAllAsync and CommitAsync, so every test depends on
        // them, and a failing commit already shows up here.
        await _git.StageAllAsync(dir);
        Assert.True(await _git.CommitAsync(dir, "First"));
        return dir;
    }

    private static void Write(string dir, string relativePath, string text)
    {
        var path = Path.Combine(dir, relativePath);
        // Missing parent folders are created first, so nested paths such as "sub/c.txt" can be
        // written.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    private static string Read(string dir, string relativePath) => File.ReadAllText(Path.Combine(dir, relativePath));
}
