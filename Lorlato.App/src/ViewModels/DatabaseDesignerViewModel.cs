/*
 * Keeps an editable set of table designs for an ER canvas and rebuilds the SQL script and
 * validation message after each command that changes a design. Commands edit the
 * DatabaseTableDesign of the selected table (or add and remove whole tables) and then call
 * RegenerateSql, which concatenates SqlTableDesigner output for every table in collection order.
 * Removals also strip foreign keys pointing at the removed table or column so the script stops
 * referencing them. Changing Engine regenerates as well, while MoveTable only updates canvas
 * position and leaves the SQL untouched.
 */
using System.Collections.ObjectModel;
using System.Text;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lorlato.App.ViewModels;

public partial class DatabaseDesignerViewModel : ObservableObject
{
    public ObservableCollection<ErTableViewModel> Tables { get; } = new();
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasSelection))] private ErTableViewModel? _selectedTable;
    [ObservableProperty] private string _generatedSql = string.Empty;
    [ObservableProperty] private DatabaseEngine _engine = DatabaseEngine.PostgreSql;
    [ObservableProperty] private string _validationText = string.Empty;

    public bool HasSelection => SelectedTable != null;

    [RelayCommand]
    public void AddTable()
    {
        // Starts at count plus one and bumps until the name is free, e.g. with table_1 and table_3
        // present (count 2) it tries table_3, then settles on table_4.
        var n = Tables.Count + 1;
        while (Tables.Any(t => t.Name == $"table_{n}")) n++;
        var design = new DatabaseTableDesign
        {
            Name = $"table_{n}",
            Columns =
            {
                new DatabaseColumnDesign { Name = "id", DataType = SqlDialect.For(Engine).AutoIncrementType, IsPrimaryKey = true, IsAutoIncrement = true }
            }
        };
        // Cascades new tables in rows of five, 40 units apart: the sixth table (count 5) lands at
        // X 20, Y 60.
        var vm = new ErTableViewModel(design)
        {
            X = 20 + (Tables.Count % 5) * 40,
            Y = 20 + (Tables.Count / 5) * 40
        };
        Tables.Add(vm);
        // Selecting the new table also raises HasSelection through the generated notification.
        SelectedTable = vm;
        RegenerateSql();
    }

    [RelayCommand]
    public void RemoveTable(ErTableViewModel? table)
    {
        if (table == null) return;
        Tables.Remove(table);
        // Remove FK references to this table
        foreach (var t in Tables)
            t.Design.ForeignKeys.RemoveAll(fk => fk.ReferencesTable == table.Name);
        if (SelectedTable == table) SelectedTable = null;
        RegenerateSql();
    }

    [RelayCommand]
    public void AddColumn()
    {
        if (SelectedTable == null) return;
        var n = SelectedTable.Design.Columns.Count + 1;
        while (SelectedTable.Design.Columns.Any(c => c.Name == $"column_{n}")) n++;
        SelectedTable.Design.Columns.Add(new DatabaseColumnDesign
        {
            Name = $"column_{n}",
            DataType = "varchar(255)"
        });
        RegenerateSql();
    }

    [RelayCommand]
    public void RemoveColumn(DatabaseColumnDesign? column)
    {
        if (SelectedTable == null || column == null) return;
        SelectedTable.Design.Columns.Remove(column);
        // First drops this table's own foreign keys whose source column was removed, then those in
        // any table that pointed at the removed column under this table's name.
        SelectedTable.Design.ForeignKeys.RemoveAll(fk => fk.Column == column.Name);
        var tableName = SelectedTable.Name;
        foreach (var t in Tables)
            t.Design.ForeignKeys.RemoveAll(fk => fk.ReferencesTable == tableName && fk.ReferencesColumn == column.Name);
        RegenerateSql();
    }

    [RelayCommand]
    public void TogglePrimaryKey(DatabaseColumnDesign? column)
    {
        // Clearing every flag before setting one keeps at most one primary key, so composite keys
        // cannot be built through this command.
        if (SelectedTable == null || column == null) return;
        // Simple: only one column can be PK at a time
        foreach (var c in SelectedTable.Design.Columns)
            c.IsPrimaryKey = false;
        column.IsPrimaryKey = true;
        RegenerateSql();
    }

    [RelayCommand]
    public void AddRelationship(string? targetTable)
    {
        if (SelectedTable == null || string.IsNullOrWhiteSpace(targetTable)) return;
        if (!Tables.Any(t => t.Name == targetTable)) return;

        // The source column is the selected table's primary key, falling back to its first column;
        // the referenced column is always "id", whatever the target table holds.
        var column = SelectedTable.Design.Columns.FirstOrDefault(c => c.IsPrimaryKey)?.Name
                     ?? SelectedTable.Design.Columns.FirstOrDefault()?.Name;
        if (column == null) return;

        SelectedTable.Design.ForeignKeys.Add(new DatabaseForeignKeyDesign
        {
            Column = column,
            ReferencesTable = targetTable,
            ReferencesColumn = "id"
        });
        RegenerateSql();
    }

    public void RegenerateSql()
    {
        var sb = new StringBuilder();
        var issues = new List<string>();
        foreach (var table in Tables)
        {
            // A blank line separates tables only from the second table on, since the builder is
            // empty before the first.
            if (sb.Length > 0) sb.AppendLine().AppendLine();
            sb.Append(SqlTableDesigner.CreateTable(table.Design, Engine));
            issues.AddRange(table.Design.Validate());
        }
        GeneratedSql = sb.ToString();
        // Messages repeated across tables collapse through Distinct and are joined with single
        // spaces.
        ValidationText = issues.Count == 0 ? "Ready to create." : string.Join(" ", issues.Distinct());
    }

    /// <summary>
    /// Generated hook, so switching engine immediately re-renders every table in the new dialect.
    /// </summary>
    partial void OnEngineChanged(DatabaseEngine value) => RegenerateSql();

    public void MoveTable(ErTableViewModel table, double x, double y)
    {
        table.X = x;
        table.Y = y;
    }
}
