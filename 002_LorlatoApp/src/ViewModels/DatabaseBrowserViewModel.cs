using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The Databases view: the saved connections, the open connection's tables, a table browsed a
/// page at a time, the query editor and its result, and the ER designer.
/// </summary>
public partial class DatabaseBrowserViewModel(IDatabaseService databases, IWorkspaceService settings) : ObservableObject
{
    /// <summary>The app setting that holds the connections, as DatabaseConnectionFileEntry JSON.</summary>
    public const string ConnectionsSettingKey = "database-connections";

    public DatabaseDesignerViewModel Designer { get; } = new();
    public ObservableCollection<DatabaseConnectionProfile> Connections { get; } = [];
    public ObservableCollection<string> Tables { get; } = [];

    [ObservableProperty] public partial DatabaseConnectionProfile? SelectedConnection { get; set; }
    [ObservableProperty] public partial string? ActiveSchema { get; set; }
    [ObservableProperty] public partial string? CurrentTable { get; set; }
    [ObservableProperty] public partial int PageIndex { get; set; }
    [ObservableProperty] public partial string QueryText { get; set; } = string.Empty;
    [ObservableProperty] public partial DatabaseQueryResult? Result { get; set; }
    [ObservableProperty] public partial string StatusText { get; set; } = string.Empty;

    /// <summary>Reads the saved connections and keeps the selected one when it is still there.</summary>
    [RelayCommand]
    private async Task ReloadConnectionsAsync()
    {
        var json = await settings.LoadAppSettingAsync(ConnectionsSettingKey);
        var entries = string.IsNullOrWhiteSpace(json) ? [] : JsonSerializer.Deserialize<List<DatabaseConnectionFileEntry>>(json) ?? [];
        var selectedId = SelectedConnection?.Id;
        Connections.Clear();
        foreach (var entry in entries)
        {
            Connections.Add(entry.ToProfile());
        }
        SelectedConnection = Connections.FirstOrDefault(c => c.Id == selectedId) ?? Connections.FirstOrDefault();
        StatusText = $"{Connections.Count} connections";
    }

    /// <summary>Opening a connection lists its tables.</summary>
    partial void OnSelectedConnectionChanged(DatabaseConnectionProfile? value) => _ = LoadTablesAsync(value);

    private async Task LoadTablesAsync(DatabaseConnectionProfile? profile)
    {
        Tables.Clear();
        if (profile is null)
        {
            return;
        }
        await Run(async () =>
        {
            var result = await databases.ListTablesAsync(profile, ActiveSchema);
            var name = Math.Max(0, result.Columns.FindIndex(c => c.Name == "name"));
            foreach (var row in result.Rows)
            {
                Tables.Add(row[name]);
            }
            return result;
        }, setResult: false);
    }

    [RelayCommand]
    private Task RunQueryAsync() => SelectedConnection is not { } profile || string.IsNullOrWhiteSpace(QueryText)
        ? Task.CompletedTask
        : Run(() => databases.ExecuteQueryAsync(profile, QueryText));

    [RelayCommand]
    private Task BrowseTableAsync(string? table) => SelectedConnection is not { } profile || string.IsNullOrEmpty(table)
        ? Task.CompletedTask
        : Run(() => databases.BrowseTableAsync(profile, new DatabaseTableBrowseRequest { Schema = ActiveSchema, Table = table, PageIndex = PageIndex }));

    /// <summary>Runs one database call, showing its result or its error in the status line.</summary>
    private async Task Run(Func<Task<DatabaseQueryResult>> call, bool setResult = true)
    {
        try
        {
            var result = await call();
            if (setResult)
            {
                Result = result;
            }
            StatusText = !string.IsNullOrEmpty(result.Error) ? result.Error
                : result.RowsAffected is { } affected
                ? $"{affected} rows affected in {result.Duration.TotalMilliseconds:0} ms"
                : $"{result.Rows.Count} rows in {result.Duration.TotalMilliseconds:0} ms";
        }
        catch (Exception ex)
        {
            StatusText = ex.Message;
        }
    }
}
