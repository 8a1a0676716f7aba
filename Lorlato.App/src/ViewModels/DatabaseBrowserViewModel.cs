/*
 * Keeps the connection cards, which are read from and written back to one app setting as JSON, and
 * works against one open connection at a time. Opening a card sets SelectedConnection, resets the
 * schema, table and page, and fills Tables (one column query per table) and Accounts. The query,
 * browse, paging and save commands all read SelectedConnection and CurrentTable, and send results
 * to Grid. Most database work runs inside Busy, which toggles IsLoading and turns a thrown
 * exception into Error.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Databases;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The Databases view: the saved and discovered connections with their editor, the open
/// connection's tables and accounts, a table browsed a page at a time, the query editor, the result
/// grid with its row edits, and the ER designer.
/// </summary>
public partial class DatabaseBrowserViewModel(IDatabaseService databases, IWorkspaceService settings, DatabaseDiscoveryService discovery) : ObservableObject
{
    /// <summary>The app setting that holds the connections, as DatabaseConnectionFileEntry JSON.</summary>
    public const string ConnectionsSettingKey = "database-connections";

    public DatabaseDesignerViewModel Designer { get; } = new();
    public DatabaseResultGridViewModel Grid { get; } = new();
    public ObservableCollection<DatabaseConnectionCard> Connections { get; } = [];
    public ObservableCollection<DatabaseTreeNode> Tables { get; } = [];
    public ObservableCollection<DatabaseUserInfo> Accounts { get; } = [];

    [ObservableProperty] public partial DatabaseConnectionProfile? SelectedConnection { get; set; }
    [ObservableProperty] public partial string? ActiveSchema { get; set; }
    [ObservableProperty] public partial string? CurrentTable { get; set; }
    [ObservableProperty] public partial int PageIndex { get; set; }
    [ObservableProperty] public partial string QueryText { get; set; } = string.Empty;

    /// <summary>The connection being made or edited; null while no editor is open.</summary>
    [ObservableProperty] public partial DatabaseConnectionEditorViewModel? Editor { get; set; }

    // The status line (WorkspaceWindow.DatabaseStatusAndAccounts's status row).
    [ObservableProperty] public partial string Label { get; set; } = string.Empty;
    [ObservableProperty] public partial bool IsLoading { get; set; }
    [ObservableProperty] public partial string? Error { get; set; }

    /// <summary>Reads the saved connections; each card keeps its state, the open one stays open.</summary>
    [RelayCommand]
    private async Task ReloadConnectionsAsync()
    {
        var json = await settings.LoadAppSettingAsync(ConnectionsSettingKey);
        // Blank or whitespace JSON, or JSON that deserializes to null, gives an empty list, so
        // there are no cards.
        var entries = string.IsNullOrWhiteSpace(json) ? [] : JsonSerializer.Deserialize<List<DatabaseConnectionFileEntry>>(json) ?? [];
        // Old cards are keyed by profile Id so that a card rebuilt from storage with the same Id
        // keeps its open, closed or failed colour and label.
        var previous = Connections.ToDictionary(c => c.Profile.Id);
        Connections.Clear();
        foreach (var entry in entries)
        {
            var card = new DatabaseConnectionCard(entry.ToProfile());
            if (previous.TryGetValue(card.Profile.Id, out var old))
            {
                (card.StateColor, card.StateLabel) = (old.StateColor, old.StateLabel);
            }
            if (card.Profile.Id == SelectedConnection?.Id)
            {
                // The selection is swapped for the freshly read profile object, so later commands
                // use the stored values and the same object the new card holds.
                SelectedConnection = card.Profile;
            }
            Connections.Add(card);
        }
        Label = $"{Connections.Count} connections";
    }

    /// <summary>Opens a connection: its tables with their columns, and its accounts.</summary>
    [RelayCommand]
    private async Task OpenConnectionAsync(DatabaseConnectionCard? card)
    {
        if (card is null)
        {
            return;
        }
        // Every card is marked closed first, because only the card being opened may show as open
        // or failed.
        foreach (var other in Connections)
        {
            other.StateColor = DatabaseConnectionCard.ClosedColor;
            other.StateLabel = "Not open";
        }
        var profile = card.Profile;
        SelectedConnection = profile;
        Designer.Engine = profile.Engine;
        (ActiveSchema, CurrentTable, PageIndex) = (null, null, 0);
        Tables.Clear();
        Accounts.Clear();
        Grid.Clear();
        await Busy(async () =>
        {
            // ActiveSchema was just reset, so the table listing always runs with a null schema.
            var result = await databases.ListTablesAsync(profile, ActiveSchema);
            if (result.Failed)
            {
                card.StateColor = DatabaseConnectionCard.FailedColor;
                card.StateLabel = result.Error!;
                Error = result.Error;
                return;
            }
            card.StateColor = DatabaseConnectionCard.OpenColor;
            card.StateLabel = "Open";
            // Oracle labels unquoted aliases in upper case (NAME, KIND).
            int Column(string name) => result.Columns.FindIndex(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
            // A missing column gives -1, except name, which falls back to column 0. For example,
            // columns [SCHEMA, NAME, KIND] give 0, 1, 2, while a single unnamed column gives
            // schema -1, name 0, kind -1, so each row becomes a Table with no schema.
            var (schema, name, kind) = (Column("schema"), Math.Max(0, Column("name")), Column("kind"));
            foreach (var row in result.Rows)
            {
                var node = new DatabaseTreeNode
                {
                    Kind = kind >= 0 && row[kind].Contains("view", StringComparison.OrdinalIgnoreCase) ? DatabaseTreeNodeKind.View : DatabaseTreeNodeKind.Table,
                    Schema = schema >= 0 ? row[schema] : null,
                    TableName = row[name],
                };
                Tables.Add(node);
                // The column queries are awaited one table at a time, so a connection with N
                // tables makes N round trips before the accounts load.
                foreach (var column in await ListColumnsAsync(profile, node.Schema, node.TableName))
                {
                    node.Children.Add(new DatabaseTreeNode { Kind = DatabaseTreeNodeKind.Column, Schema = node.Schema, TableName = node.TableName, Column = column });
                }
            }
            await LoadAccountsAsync(profile);
            Label = $"{profile.Name}: {Tables.Count} tables";
        });
    }

    private async Task<List<DatabaseColumnInfo>> ListColumnsAsync(DatabaseConnectionProfile profile, string? schema, string table)
    {
        var sql = SqlDialect.For(profile.Engine).ListColumnsSql;
        if (sql is null)
        {
            return [];
        }
        // Oracle refuses a reserved word such as TABLE as a bind name, so its query names :table_name.
        var parameters = new Dictionary<string, object?> { [sql.Contains(":table_name") ? "table_name" : "table"] = table };
        // The schema is bound only when the SQL refers to it, and a null schema is still bound as
        // null.
        if (sql.Contains("@schema") || sql.Contains(":schema"))
        {
            parameters["schema"] = schema;
        }
        var result = await databases.ExecuteQueryAsync(profile, sql, parameters);
        // Rows are read by position as name, data type and primary-key flag. Only the text "1"
        // marks a key, and anything else counts as not a key.
        return result.Rows.Select(r => new DatabaseColumnInfo { Name = r[0], DataType = r[1], IsPrimaryKey = r[2] == "1" }).ToList();
    }

    private async Task LoadAccountsAsync(DatabaseConnectionProfile profile)
    {
        // A dialect with no account query leaves Accounts empty without querying.
        if (SqlDialect.For(profile.Engine).ListUsersSql is not { } sql)
        {
            return;
        }
        var result = await databases.ExecuteQueryAsync(profile, sql);
        foreach (var row in result.Rows)
        {
            // The columns are read by position as name, superuser flag and login flag, where "1"
            // means true.
            Accounts.Add(new DatabaseUserInfo { Name = row[0], IsSuperuser = row[1] == "1", CanLogin = row[2] == "1" });
        }
    }

    [RelayCommand]
    private void NewConnection() => Editor = new DatabaseConnectionEditorViewModel(databases);

    /// <summary>
    /// The editor gets the card's own profile, so its edits land in the object the card shows. A
    /// null card closes the editor.
    /// </summary>
    [RelayCommand]
    private void EditConnection(DatabaseConnectionCard? card) => Editor = card is null ? null : new DatabaseConnectionEditorViewModel(databases, card.Profile);

    /// <summary>Keeps the editor's connection (a new one joins the cards) and saves them all.</summary>
    [RelayCommand]
    private async Task SaveConnectionAsync()
    {
        if (Editor is not { } editor)
        {
            return;
        }
        var profile = editor.BuildProfile();
        // An edited profile matches its existing card and only refreshes it. A profile that
        // matches no card is added as a new card.
        if (Connections.FirstOrDefault(c => c.Profile == profile) is { } card)
        {
            card.Refresh();
        }
        else
        {
            Connections.Add(new DatabaseConnectionCard(profile));
        }
        Editor = null;
        // The whole card list is written back, not only the changed entry.
        await SaveConnectionsAsync();
        Label = $"Saved {profile.Name}";
    }

    /// <summary>Closes the editor; what a test wrote into the profile is read back from the saved list.</summary>
    [RelayCommand]
    private Task CancelEditAsync()
    {
        Editor = null;
        return ReloadConnectionsAsync();
    }

    /// <summary>Adds the servers and containers found on this machine that no card points at yet.</summary>
    [RelayCommand]
    private Task DiscoverConnectionsAsync() => Busy(async () =>
    {
        var found = await discovery.DiscoverAsync();
        var added = 0;
        // Discovered servers count as already known when engine, host and port match. For example,
        // a second database on the same host and port is skipped, whatever its name or user.
        foreach (var profile in found.Profiles.Where(p => !Connections.Any(c => c.Profile.Engine == p.Engine && c.Profile.Host == p.Host && c.Profile.Port == p.Port)))
        {
            Connections.Add(new DatabaseConnectionCard(profile));
            added++;
        }
        // The list is saved even when nothing new was added.
        await SaveConnectionsAsync();
        // The label reads, for example, "Found 3 servers, 1 new." followed by each discovery note,
        // joined with spaces.
        Label = string.Join(" ", [$"Found {found.Profiles.Count} servers, {added} new.", .. found.Notes]);
    });

    /// <summary>
    /// Writes the same entry format that ReloadConnectionsAsync reads back.
    /// </summary>
    private Task SaveConnectionsAsync() => settings.SaveAppSettingAsync(ConnectionsSettingKey,
        JsonSerializer.Serialize(Connections.Select(c => DatabaseConnectionFileEntry.FromProfile(c.Profile)).ToList()));

    /// <summary>A query's result has no table to write edits back to.</summary>
    [RelayCommand]
    private Task RunQueryAsync() => SelectedConnection is not { } profile || string.IsNullOrWhiteSpace(QueryText)
        ? Task.CompletedTask
        : Busy(async () =>
        {
            // Clearing the table leaves SaveChanges and the paging commands with no table to act
            // on.
            CurrentTable = null;
            Grid.Load(await databases.ExecuteQueryAsync(profile, QueryText));
        });

    [RelayCommand]
    private Task BrowseTableAsync(string? table) => SelectedConnection is not { } profile || string.IsNullOrEmpty(table)
        ? Task.CompletedTask
        : Busy(async () => Grid.Load(
            await databases.BrowseTableAsync(profile, new DatabaseTableBrowseRequest { Schema = ActiveSchema, Table = table, PageIndex = PageIndex }),
            Tables.FirstOrDefault(t => t.TableName == table && t.Schema == ActiveSchema)?.Columns));

    [RelayCommand]
    private Task NextPageAsync()
    {
        // There is no upper bound, so a page past the end shows whatever the service returns for
        // it.
        PageIndex++;
        return BrowseTableAsync(CurrentTable);
    }

    [RelayCommand]
    private Task PreviousPageAsync()
    {
        // Clamped so that going back from page 0 reloads page 0.
        PageIndex = Math.Max(0, PageIndex - 1);
        return BrowseTableAsync(CurrentTable);
    }

    /// <summary>Writes each changed row of the browsed table back, then reads the page again.</summary>
    [RelayCommand]
    private Task SaveChangesAsync() => SelectedConnection is not { } profile || CurrentTable is not { } table
        ? Task.CompletedTask
        : Busy(async () =>
        {
            var failures = new List<string>();
            var saved = 0;
            // The dirty rows are copied into a list first, so the loop walks a fixed set while the
            // awaited edits run.
            foreach (var row in Grid.Rows.Where(r => r.IsDirty).ToList())
            {
                var result = await databases.ApplyRowEditAsync(profile, new DatabaseRowEditRequest
                {
                    Schema = ActiveSchema,
                    Table = table,
                    Identity = row.Identity,
                    Changes = row.Changes!,
                });
                if (result.Failed)
                {
                    // A failed row is recorded and the loop goes on, so one failure does not stop
                    // the other rows from saving.
                    failures.Add(result.Error!);
                }
                else
                {
                    // A result with no row count adds 0 to the total.
                    saved += result.RowsAffected ?? 0;
                }
            }
            // The nested browse runs its own Busy, which clears Error and turns IsLoading off, so
            // the failures are set only after it returns.
            await BrowseTableAsync(table);
            Label = $"{saved} rows saved";
            Error = failures.Count == 0 ? null : string.Join(" ", failures);
        });

    [RelayCommand]
    private void DiscardChanges() => Grid.DiscardAllChanges();

    /// <summary>Runs one piece of database work with the busy marker on and its error in the status line.</summary>
    private async Task Busy(Func<Task> work)
    {
        // Clearing Error at the start means a success hides the previous failure.
        IsLoading = true;
        Error = null;
        try
        {
            await work();
        }
        catch (Exception ex)
        {
            // Only the message is kept, and the exception does not reach the caller.
            Error = ex.Message;
        }
        finally
        {
            IsLoading = false;
        }
    }
}
