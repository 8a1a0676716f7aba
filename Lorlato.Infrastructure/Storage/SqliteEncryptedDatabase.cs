/*
 * Keeps workspaces, their tabs and UI modes, app settings and chat history in one encrypted SQLite
 * file, and walks project folders into a file tree. Every public method opens a fresh connection
 * from the shared file object and disposes it when done. Saves that rewrite several rows run in
 * one transaction: a workspace with its tabs, or a conversation with its messages. Each command
 * made inside that transaction is bound to it through WithTransaction. The static helpers Command,
 * Stamp and ParseStamp are internal so the activity log can share the same parameter binding and
 * time format.
 */
using System.Globalization;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Microsoft.Data.Sqlite;

namespace Lorlato.Infrastructure.Storage;

/// <summary>
/// The workspace store: recent workspaces, their open tabs and UI mode, app settings and
/// conversation history, kept in one encrypted SQLite file (see <see cref="EncryptedSqliteFile"/>).
/// </summary>
public sealed class SqliteEncryptedDatabase : IWorkspaceService
{
    /// <summary>
    /// Caps GetRecentWorkspacesAsync at the 20 most recently opened rows; older rows stay in the
    /// table.
    /// </summary>
    private const int RecentWorkspaceLimit = 20;

    /// <summary>
    /// Matched by folder name alone, ignoring case, at any depth of the scan; files with these
    /// names are not filtered.
    /// </summary>
    private static readonly HashSet<string> SkippedFolders = new(StringComparer.OrdinalIgnoreCase) { ".git", "bin", "obj", "node_modules" };

    /// <summary>
    /// tabs has no key and is rewritten wholesale per workspace, while messages are ordered by seq
    /// within a conversation; root_path is UNIQUE so one folder maps to one workspace row.
    /// </summary>
    private const string Schema = """
        CREATE TABLE IF NOT EXISTS workspaces (id TEXT PRIMARY KEY, name TEXT NOT NULL, root_path TEXT NOT NULL UNIQUE,
            last_opened_at TEXT NOT NULL, settings_json TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS tabs (id TEXT NOT NULL, workspace_id TEXT NOT NULL, file_path TEXT NOT NULL, tab_order INTEGER NOT NULL,
            caret_line INTEGER NOT NULL, caret_column INTEGER NOT NULL, first_visible_line INTEGER NOT NULL, is_selected INTEGER NOT NULL);
        CREATE TABLE IF NOT EXISTS ui_modes (workspace_id TEXT PRIMARY KEY, mode TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS app_settings (key TEXT PRIMARY KEY, value_json TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS conversations (id TEXT PRIMARY KEY, workspace_id TEXT NOT NULL, title TEXT NOT NULL,
            created_at TEXT NOT NULL, last_updated_at TEXT NOT NULL, message_count INTEGER NOT NULL, preview TEXT NOT NULL, checkpoint_sha TEXT);
        CREATE TABLE IF NOT EXISTS messages (conversation_id TEXT NOT NULL, seq INTEGER NOT NULL, role TEXT NOT NULL, content TEXT NOT NULL,
            thinking TEXT, timestamp TEXT NOT NULL, provider TEXT, model TEXT);
        """;

    private readonly EncryptedSqliteFile _file;

    /// <summary>
    /// An empty <paramref name="databasePath"/> uses the default file under the user's application
    /// data folder; a null <paramref name="password"/> uses the per-user key beside it.
    /// </summary>
    public SqliteEncryptedDatabase(string databasePath, string? password = null)
    {
        _file = new EncryptedSqliteFile(databasePath, password, Schema);
    }

    /// <summary>Full path of the database file.</summary>
    public string DatabasePath => _file.FilePath;

    /// <summary>
    /// Sorting last_opened_at as text gives time order only because every value is written by
    /// Stamp.
    /// </summary>
    public async Task<IReadOnlyList<Workspace>> GetRecentWorkspacesAsync(CancellationToken cancellationToken = default)
    {
        var result = new List<Workspace>();
        await using var connection = await _file.OpenAsync(cancellationToken);
        await using var reader = await Command(connection,
            "SELECT id, name, root_path, last_opened_at, settings_json FROM workspaces ORDER BY last_opened_at DESC LIMIT $limit",
            ("$limit", RecentWorkspaceLimit)).ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(ReadWorkspace(reader));
        }

        return result;
    }

    public async Task<Workspace> OpenWorkspaceAsync(string folderPath, CancellationToken cancellationToken = default)
    {
        // Normalising to a full path without a trailing separator makes "proj/" and "proj" find
        // the same row; the match is still an exact, case-sensitive text comparison.
        var rootPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folderPath));
        await using var connection = await _file.OpenAsync(cancellationToken);
        Workspace workspace;
        await using (var reader = await Command(connection,
            "SELECT id, name, root_path, last_opened_at, settings_json FROM workspaces WHERE root_path = $root",
            ("$root", rootPath)).ExecuteReaderAsync(cancellationToken))
        {
            // An unknown folder gets a new Workspace named after the folder's last segment, and it
            // is inserted by the upsert below.
            workspace = await reader.ReadAsync(cancellationToken)
                ? ReadWorkspace(reader)
                : new Workspace { Name = Path.GetFileName(rootPath), RootPath = rootPath };
        }

        // Opening stamps the time and writes the row at once, so the workspace moves to the top of
        // the recent list.
        workspace.LastOpenedAt = DateTime.UtcNow;
        await UpsertWorkspaceAsync(connection, null, workspace, cancellationToken);
        return workspace;
    }

    public async Task SaveWorkspaceStateAsync(Workspace workspace, IEnumerable<EditorTab> openTabs, CancellationToken cancellationToken = default)
    {
        await using var connection = await _file.OpenAsync(cancellationToken);
        // If anything throws before the commit, disposing the uncommitted transaction rolls it
        // back, so the workspace row and its old tabs stay as they were.
        await using var transaction = connection.BeginTransaction();
        await UpsertWorkspaceAsync(connection, transaction, workspace, cancellationToken);
        // Microsoft.Data.Sqlite rejects a command that is not given the connection's active
        // transaction, which is why every command here goes through WithTransaction.
        await Command(connection, "DELETE FROM tabs WHERE workspace_id = $ws", ("$ws", workspace.Id)).WithTransaction(transaction).ExecuteNonQueryAsync(cancellationToken);
        // An empty sequence leaves the workspace with no tabs.
        foreach (var tab in openTabs)
        {
            // The positional VALUES rely on the column order in Schema, and the bool IsSelected is
            // stored as 0 or 1.
            await Command(connection,
                "INSERT INTO tabs VALUES ($id, $ws, $path, $order, $line, $column, $first, $selected)",
                ("$id", tab.Id), ("$ws", workspace.Id), ("$path", tab.FilePath), ("$order", tab.TabOrder), ("$line", tab.CaretLine),
                ("$column", tab.CaretColumn), ("$first", tab.FirstVisibleLine), ("$selected", tab.IsSelected))
                .WithTransaction(transaction).ExecuteNonQueryAsync(cancellationToken);
        }

        await transaction.CommitAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<EditorTab>> GetOpenTabsAsync(string workspaceId, CancellationToken cancellationToken = default)
    {
        var result = new List<EditorTab>();
        await using var connection = await _file.OpenAsync(cancellationToken);
        // Equal tab_order values fall back to rowid, which keeps the order the tabs were
        // enumerated when saved.
        await using var reader = await Command(connection,
            "SELECT id, file_path, tab_order, caret_line, caret_column, first_visible_line, is_selected FROM tabs WHERE workspace_id = $ws ORDER BY tab_order, rowid",
            ("$ws", workspaceId)).ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(new EditorTab
            {
                Id = reader.GetString(0),
                WorkspaceId = workspaceId,
                FilePath = reader.GetString(1),
                TabOrder = reader.GetInt32(2),
                CaretLine = reader.GetInt32(3),
                CaretColumn = reader.GetInt32(4),
                FirstVisibleLine = reader.GetInt32(5),
                IsSelected = reader.GetBoolean(6)
            });
        }

        return result;
    }

    public Task<ProjectFileItem> ScanProjectTreeAsync(string rootPath, CancellationToken cancellationToken = default)
    {
        var root = Path.GetFullPath(rootPath);
        // The synchronous directory walk runs on the thread pool, and the token both stops it from
        // starting and is checked at each folder.
        return Task.Run(() => ScanDirectory(new DirectoryInfo(root), root, cancellationToken), cancellationToken);
    }

    public async Task SaveWorkspaceUiModeAsync(string workspaceId, string mode, CancellationToken cancellationToken = default)
    {
        await using var connection = await _file.OpenAsync(cancellationToken);
        // Saving again for the same workspace replaces the mode instead of failing on the primary
        // key.
        await Command(connection,
            "INSERT INTO ui_modes VALUES ($ws, $mode) ON CONFLICT(workspace_id) DO UPDATE SET mode = excluded.mode",
            ("$ws", workspaceId), ("$mode", mode)).ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>Returns an empty string when no mode was saved for the workspace.</summary>
    public async Task<string> LoadWorkspaceUiModeAsync(string workspaceId, CancellationToken cancellationToken = default)
    {
        await using var connection = await _file.OpenAsync(cancellationToken);
        var mode = await Command(connection, "SELECT mode FROM ui_modes WHERE workspace_id = $ws", ("$ws", workspaceId)).ExecuteScalarAsync(cancellationToken);
        // With no matching row the scalar is null, which becomes the empty string.
        return mode as string ?? string.Empty;
    }

    public async Task SaveAppSettingAsync(string key, string valueJson, CancellationToken cancellationToken = default)
    {
        await using var connection = await _file.OpenAsync(cancellationToken);
        await Command(connection,
            "INSERT INTO app_settings VALUES ($key, $value) ON CONFLICT(key) DO UPDATE SET value_json = excluded.value_json",
            ("$key", key), ("$value", valueJson)).ExecuteNonQueryAsync(cancellationToken);
    }

    public async Task<string?> LoadAppSettingAsync(string key, CancellationToken cancellationToken = default)
    {
        await using var connection = await _file.OpenAsync(cancellationToken);
        // Returns null both when the key was never saved and when the scalar is not text.
        return await Command(connection, "SELECT value_json FROM app_settings WHERE key = $key", ("$key", key)).ExecuteScalarAsync(cancellationToken) as string;
    }

    /// <summary>The stored message count is the number of messages given, whatever the session says.</summary>
    public async Task SaveConversationSessionAsync(string workspaceId, ConversationSessionItem session, IEnumerable<ChatMessage> messages, CancellationToken cancellationToken = default)
    {
        // Materialised once so the count stored below and the seq numbers come from the same
        // enumeration.
        var list = messages.ToList();
        await using var connection = await _file.OpenAsync(cancellationToken);
        await using var transaction = connection.BeginTransaction();
        // The upsert keeps one row per conversation id and overwrites every column; a null
        // CheckpointStashSha is stored as SQL NULL.
        await Command(connection,
            """
            INSERT INTO conversations VALUES ($id, $ws, $title, $created, $updated, $count, $preview, $sha)
            ON CONFLICT(id) DO UPDATE SET workspace_id = excluded.workspace_id, title = excluded.title, created_at = excluded.created_at,
                last_updated_at = excluded.last_updated_at, message_count = excluded.message_count, preview = excluded.preview,
                checkpoint_sha = excluded.checkpoint_sha
            """,
            ("$id", session.Id), ("$ws", workspaceId), ("$title", session.Title), ("$created", Stamp(session.CreatedAt)),
            ("$updated", Stamp(session.LastUpdatedAt)), ("$count", list.Count), ("$preview", session.PreviewSnippet), ("$sha", session.CheckpointStashSha))
            .WithTransaction(transaction).ExecuteNonQueryAsync(cancellationToken);
        // Old messages are removed and the list is reinserted with seq 0 to n-1, so a shorter list
        // drops the trailing messages.
        await Command(connection, "DELETE FROM messages WHERE conversation_id = $id", ("$id", session.Id)).WithTransaction(transaction).ExecuteNonQueryAsync(cancellationToken);
        for (var i = 0; i < list.Count; i++)
        {
            var message = list[i];
            await Command(connection,
                "INSERT INTO messages VALUES ($id, $seq, $role, $content, $thinking, $time, $provider, $model)",
                ("$id", session.Id), ("$seq", i), ("$role", message.Role.ToString()), ("$content", message.Content), ("$thinking", message.ThinkingContent),
                ("$time", Stamp(message.Timestamp)), ("$provider", message.Provider), ("$model", message.Model))
                .WithTransaction(transaction).ExecuteNonQueryAsync(cancellationToken);
        }

        await transaction.CommitAsync(cancellationToken);
    }

    /// <summary>Newest first.</summary>
    public async Task<IReadOnlyList<ConversationSessionItem>> GetConversationSessionsAsync(string workspaceId, CancellationToken cancellationToken = default)
    {
        var result = new List<ConversationSessionItem>();
        await using var connection = await _file.OpenAsync(cancellationToken);
        // Newest first relies on last_updated_at being Stamp text.
        await using var reader = await Command(connection,
            "SELECT id, title, created_at, last_updated_at, message_count, preview, checkpoint_sha FROM conversations WHERE workspace_id = $ws ORDER BY last_updated_at DESC",
            ("$ws", workspaceId)).ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(new ConversationSessionItem
            {
                Id = reader.GetString(0),
                Title = reader.GetString(1),
                CreatedAt = ParseStamp(reader.GetString(2)),
                LastUpdatedAt = ParseStamp(reader.GetString(3)),
                MessageCount = reader.GetInt32(4),
                PreviewSnippet = reader.GetString(5),
                CheckpointStashSha = reader.IsDBNull(6) ? null : reader.GetString(6)
            });
        }

        return result;
    }

    public async Task<IReadOnlyList<ChatMessage>> GetConversationMessagesAsync(string conversationId, CancellationToken cancellationToken = default)
    {
        var result = new List<ChatMessage>();
        await using var connection = await _file.OpenAsync(cancellationToken);
        // ORDER BY seq restores the list order of the last save.
        await using var reader = await Command(connection,
            "SELECT role, content, thinking, timestamp, provider, model FROM messages WHERE conversation_id = $id ORDER BY seq",
            ("$id", conversationId)).ExecuteReaderAsync(cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(new ChatMessage
            {
                Role = Enum.Parse<ChatRole>(reader.GetString(0)),
                Content = reader.GetString(1),
                ThinkingContent = reader.IsDBNull(2) ? null : reader.GetString(2),
                Timestamp = ParseStamp(reader.GetString(3)),
                Provider = reader.IsDBNull(4) ? null : reader.GetString(4),
                Model = reader.IsDBNull(5) ? null : reader.GetString(5)
            });
        }

        return result;
    }

    public async Task DeleteConversationSessionAsync(string conversationId, CancellationToken cancellationToken = default)
    {
        await using var connection = await _file.OpenAsync(cancellationToken);
        // Both statements run in one command and share the single $id parameter; the messages go
        // first, then the session row.
        await Command(connection, "DELETE FROM messages WHERE conversation_id = $id; DELETE FROM conversations WHERE id = $id", ("$id", conversationId))
            .ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Conflicts on id, not root_path, and update every column including the root; pass null for
    /// transaction when no transaction is open.
    /// </summary>
    private static Task<int> UpsertWorkspaceAsync(SqliteConnection connection, SqliteTransaction? transaction, Workspace workspace, CancellationToken cancellationToken)
        => Command(connection,
            """
            INSERT INTO workspaces VALUES ($id, $name, $root, $opened, $settings)
            ON CONFLICT(id) DO UPDATE SET name = excluded.name, root_path = excluded.root_path,
                last_opened_at = excluded.last_opened_at, settings_json = excluded.settings_json
            """,
            ("$id", workspace.Id), ("$name", workspace.Name), ("$root", workspace.RootPath),
            ("$opened", Stamp(workspace.LastOpenedAt)), ("$settings", workspace.SettingsJson))
            .WithTransaction(transaction).ExecuteNonQueryAsync(cancellationToken);

    /// <summary>
    /// Column order must match the SELECT lists in GetRecentWorkspacesAsync and OpenWorkspaceAsync.
    /// </summary>
    private static Workspace ReadWorkspace(SqliteDataReader reader) => new()
    {
        Id = reader.GetString(0),
        Name = reader.GetString(1),
        RootPath = reader.GetString(2),
        LastOpenedAt = ParseStamp(reader.GetString(3)),
        SettingsJson = reader.GetString(4)
    };

    /// <summary>
    /// Recurses depth first, listing subfolders before files, each sorted by name ignoring case.
    /// For root /p, a file /p/src/a.cs gets RelativePath "src/a.cs", and the root itself gets ".".
    /// </summary>
    private static ProjectFileItem ScanDirectory(DirectoryInfo directory, string root, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var item = new ProjectFileItem
        {
            Name = directory.Name,
            FullPath = directory.FullName,
            RelativePath = Path.GetRelativePath(root, directory.FullName),
            IsDirectory = true
        };
        foreach (var child in directory.EnumerateDirectories().Where(d => !SkippedFolders.Contains(d.Name)).OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase))
        {
            item.Children.Add(ScanDirectory(child, root, cancellationToken));
        }

        foreach (var file in directory.EnumerateFiles().OrderBy(f => f.Name, StringComparer.OrdinalIgnoreCase))
        {
            item.Children.Add(new ProjectFileItem { Name = file.Name, FullPath = file.FullName, RelativePath = Path.GetRelativePath(root, file.FullName) });
        }

        return item;
    }

    /// <summary>Times are kept as round-trip UTC text, which also sorts in time order.</summary>
    internal static string Stamp(DateTime time) => time.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);

    /// <summary>
    /// RoundtripKind turns the trailing Z back into a DateTime of UTC kind rather than converting
    /// to local time.
    /// </summary>
    internal static DateTime ParseStamp(string text) => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

    internal static SqliteCommand Command(SqliteConnection connection, string sql, params (string Name, object? Value)[] parameters)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            // A null value is bound as SQL NULL through DBNull.Value, so callers can pass nullable
            // fields directly.
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        return command;
    }
}

internal static class SqliteCommandExtensions
{
    /// <summary>
    /// Returns the same command so it can be chained; a null transaction leaves the command outside
    /// any transaction.
    /// </summary>
    public static SqliteCommand WithTransaction(this SqliteCommand command, SqliteTransaction? transaction)
    {
        command.Transaction = transaction;
        return command;
    }
}
