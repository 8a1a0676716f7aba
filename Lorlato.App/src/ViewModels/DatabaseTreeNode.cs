using System.Collections.ObjectModel;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

public enum DatabaseTreeNodeKind
{
    Table,
    View,
    Column
}

/// <summary>
/// One entry of the Databases view's schema tree: a table or view of the open connection with its
/// columns under it, or one of those columns.
/// </summary>
public sealed class DatabaseTreeNode
{
    public DatabaseTreeNodeKind Kind { get; init; }
    public string? Schema { get; init; }
    public string TableName { get; init; } = string.Empty;

    /// <summary>The column a column node stands for.</summary>
    public DatabaseColumnInfo? Column { get; init; }

    public ObservableCollection<DatabaseTreeNode> Children { get; } = [];

    public string Label => Column is { } column
        ? $"{column.Name}  {column.DataType}{(column.IsPrimaryKey ? "  (primary key)" : string.Empty)}"
        : TableName;

    /// <summary>The table's columns, as the result grid takes them to find a row by its key.</summary>
    public IReadOnlyList<DatabaseColumnInfo> Columns => Children.Select(c => c.Column!).ToList();
}
