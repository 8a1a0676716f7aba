/*
 * Exercises the encrypted SQLite workspace store and the activity log against real database files.
 * Each test opens its own file in a temporary folder, writes through one instance and often reads
 * back through a new instance on the same path, so the assertions check what reached disk rather
 * than in-memory state. The tests cover recent workspaces, tab order, UI mode, app settings,
 * passwords, conversations, project tree scanning and the activity log. After each test the
 * temporary folder clears pooled connections and then deletes its files.
 */
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Storage;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Storage;

public sealed class SqliteStoreTests : IDisposable
{
    /// <summary>
    /// xUnit constructs the class anew for each fact, so every test gets its own folder, and
    /// Dispose removes it afterwards.
    /// </summary>
    private readonly TempFolder _temp = new();

    public void Dispose() => _temp.Dispose();

    [Fact]
    public async Task Workspace_saved_by_one_instance_is_listed_as_recent_by_the_next_on_the_encrypted_file()
    {
        var dbPath = _temp.File("lorlato.db");
        var root = Directory.CreateDirectory(_temp.File("proj")).FullName;
        // No password is given here, yet the test later expects a lorlato.key file beside the
        // database.
        var first = new SqliteEncryptedDatabase(dbPath);
        var workspace = await first.OpenWorkspaceAsync(root);
        // The tabs are passed out of order on purpose: b.cs has TabOrder 1 and comes first, so the
        // read at the next instance must sort by TabOrder to return a.cs, b.cs.
        await first.SaveWorkspaceStateAsync(workspace, [new EditorTab { FilePath = "b.cs", TabOrder = 1 }, new EditorTab { FilePath = "a.cs", TabOrder = 0, CaretLine = 7, IsSelected = true }]);
        await first.SaveWorkspaceUiModeAsync(workspace.Id, "Design");

        // A fresh instance, also without a password, can only pass if the data and what is needed
        // to decrypt it were both persisted beside the database.
        var second = new SqliteEncryptedDatabase(dbPath);
        var recent = Assert.Single(await second.GetRecentWorkspacesAsync());
        // The expected name "proj" is the last segment of the root folder.
        Assert.Equal((workspace.Id, root, "proj"), (recent.Id, recent.RootPath, recent.Name));
        var tabs = await second.GetOpenTabsAsync(workspace.Id);
        Assert.Equal(["a.cs", "b.cs"], tabs.Select(t => t.FilePath));
        Assert.Equal((7, true), (tabs[0].CaretLine, tabs[0].IsSelected));
        Assert.Equal("Design", await second.LoadWorkspaceUiModeAsync(workspace.Id));

        // The key lives beside the database and the file itself is not plain SQLite.
        Assert.True(File.Exists(_temp.File("lorlato.key")));
        // A plain SQLite file starts with the header text "SQLite format 3", so comparing its
        // first 15 bytes shows the file is not stored in that form.
        Assert.NotEqual("SQLite format 3", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(dbPath), 0, 15));
    }

    [Fact]
    public async Task Reopening_a_workspace_moves_it_to_the_front_without_a_duplicate()
    {
        var store = new SqliteEncryptedDatabase(_temp.File("recent.db"), "pw");
        var a = await store.OpenWorkspaceAsync(Directory.CreateDirectory(_temp.File("a")).FullName);
        await store.OpenWorkspaceAsync(Directory.CreateDirectory(_temp.File("b")).FullName);
        // Reopening "a" with a trailing separator must still return a's Id, so the store treats
        // "a" and "a/" as one workspace.
        var again = await store.OpenWorkspaceAsync(_temp.File("a") + Path.DirectorySeparatorChar);

        Assert.Equal(a.Id, again.Id);
        // "a" was opened last, so it leads, and it appears only once.
        Assert.Equal(["a", "b"], (await store.GetRecentWorkspacesAsync()).Select(w => w.Name));
    }

    [Fact]
    public async Task Store_refuses_a_wrong_password()
    {
        var dbPath = _temp.File("locked.db");
        // Saving a setting creates the file under the password "right".
        await new SqliteEncryptedDatabase(dbPath, "right").SaveAppSettingAsync("k", "1");

        // The later read with the right password shows the failed attempt left the data readable.
        await Assert.ThrowsAsync<SqliteException>(() => new SqliteEncryptedDatabase(dbPath, "wrong").LoadAppSettingAsync("k"));
        Assert.Equal("1", await new SqliteEncryptedDatabase(dbPath, "right").LoadAppSettingAsync("k"));
    }

    [Fact]
    public async Task App_settings_round_trip_and_an_unsaved_key_reads_null()
    {
        var store = new SqliteEncryptedDatabase(_temp.File("settings.db"), "pw");
        await store.SaveAppSettingAsync("bugtracker-app-key", "\"old\"");
        // A second save under the same key replaces the first value rather than adding a row.
        await store.SaveAppSettingAsync("bugtracker-app-key", "\"k-123\"");

        Assert.Equal("\"k-123\"", await store.LoadAppSettingAsync("bugtracker-app-key"));
        Assert.Null(await store.LoadAppSettingAsync("never-saved"));
        // A missing UI mode reads as an empty string, while a missing app setting reads as null.
        Assert.Equal(string.Empty, await store.LoadWorkspaceUiModeAsync("no-such-workspace"));
    }

    [Fact]
    public async Task Conversation_is_saved_listed_read_back_in_order_and_deleted_with_its_messages()
    {
        var store = new SqliteEncryptedDatabase(_temp.File("chat.db"), "pw");
        var session = new ConversationSessionItem { Title = "Fix build" };
        await store.SaveConversationSessionAsync("ws", session,
        [
            new ChatMessage { Role = ChatRole.User, Content = "why?" },
            new ChatMessage { Role = ChatRole.Assistant, Content = "because", ThinkingContent = "hmm", Model = "m1" }
        ]);

        var listed = Assert.Single(await store.GetConversationSessionsAsync("ws"));
        // MessageCount of 2 counts both messages saved with the session.
        Assert.Equal(("Fix build", 2), (listed.Title, listed.MessageCount));
        var messages = await store.GetConversationMessagesAsync(session.Id);
        // Messages come back in the order they were saved.
        Assert.Equal([ChatRole.User, ChatRole.Assistant], messages.Select(m => m.Role));
        Assert.Equal(("hmm", "m1"), (messages[1].ThinkingContent, messages[1].Model));

        // Deleting the session must also remove its messages, which the last assertion checks.
        await store.DeleteConversationSessionAsync(session.Id);
        Assert.Empty(await store.GetConversationSessionsAsync("ws"));
        Assert.Empty(await store.GetConversationMessagesAsync(session.Id));
    }

    [Fact]
    public async Task Project_tree_lists_folders_first_and_skips_build_and_git_folders()
    {
        var root = Directory.CreateDirectory(_temp.File("tree"));
        Directory.CreateDirectory(Path.Combine(root.FullName, "src"));
        // Both "obj" and ".git" are created so the test can show the scan leaves them out.
        Directory.CreateDirectory(Path.Combine(root.FullName, "obj"));
        Directory.CreateDirectory(Path.Combine(root.FullName, ".git"));
        File.WriteAllText(Path.Combine(root.FullName, "src", "Main.cs"), "");
        File.WriteAllText(Path.Combine(root.FullName, "a.txt"), "");

        var tree = await new SqliteEncryptedDatabase(_temp.File("tree.db"), "pw").ScanProjectTreeAsync(root.FullName);

        // The folder "src" comes before the file "a.txt", and neither "obj" nor ".git" appears.
        Assert.Equal(["src", "a.txt"], tree.Children.Select(c => c.Name));
        // RelativePath is measured from the scanned root, so the nested file reads as src/Main.cs.
        Assert.Equal(Path.Combine("src", "Main.cs"), Assert.Single(tree.Children[0].Children).RelativePath);
    }

    [Fact]
    public async Task Activity_log_keeps_kinds_apart_newest_first_and_reset_clears_it()
    {
        var dbPath = _temp.File("shared.db");
        // The log is opened on the same file the workspace store uses later in this test.
        var log = new SqliteActivityLogService(dbPath, "pw");
        await log.RecordAsync(new ActivityRecord { Kind = ActivityKind.ModelCall, Model = "m1", InputTokens = 10, OutputTokens = 5, CostUsd = 0.000123m });
        await log.RecordAsync(new ActivityRecord { Kind = ActivityKind.AutoContinueStep, Description = "Step 1/3" });
        // The returned record carries the UniqueId that the read-back must match.
        var last = await log.RecordAsync(new ActivityRecord { Kind = ActivityKind.ModelCall, Model = "m2" });

        // Reading through a new instance filtered to ModelCall drops the AutoContinueStep entry
        // and returns the newest record first, m2 then m1.
        var calls = await new SqliteActivityLogService(dbPath, "pw").GetRecordsAsync(ActivityKind.ModelCall);
        Assert.Equal(["m2", "m1"], calls.Select(r => r.Model));
        Assert.Equal(last.UniqueId, calls[0].UniqueId);
        // The decimal cost 0.000123 must round-trip exactly.
        Assert.Equal((10, 5, 0.000123m), (calls[1].InputTokens, calls[1].OutputTokens, calls[1].CostUsd));
        // The log shares the workspace store's file.
        Assert.Null(await new SqliteEncryptedDatabase(dbPath, "pw").LoadAppSettingAsync("x"));

        // Reset clears every kind, so both filtered reads come back empty.
        await log.ResetAsync();
        Assert.Empty(await log.GetRecordsAsync(ActivityKind.ModelCall));
        Assert.Empty(await log.GetRecordsAsync(ActivityKind.AutoContinueStep));
    }
}
