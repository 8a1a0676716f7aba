/*
 * Holds the columns and rows of one query result for a grid, together with status, error and
 * truncation flags. Load clears and rebuilds everything from a DatabaseQueryResult, wrapping each
 * raw value in a cell view model and letting each row capture its identity; Clear resets to the
 * empty state. HasRows, RowCount, HasPendingEdits and DirtyRowCount are computed on access, so the
 * methods raise their change notifications explicitly.
 */
using System.Collections.ObjectModel;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.App.ViewModels;

public partial class DatabaseResultGridViewModel : ObservableObject
{
    public ObservableCollection<DatabaseResultColumn> Columns { get; } = new();
    public ObservableCollection<DatabaseRowViewModel> Rows { get; } = new();
    [ObservableProperty] private string _status = "No results yet.";
    [ObservableProperty] private string? _error;
    [ObservableProperty] private bool _wasTruncated;
    public bool HasPendingEdits => Rows.Any(r => r.IsDirty);

    public bool HasRows => Rows.Count > 0;
    public int RowCount => Rows.Count;

    /// <summary>Populate from a parsed query result.</summary>
    /// <param name="result">The parsed query output.</param>
    /// <param name="knownColumns">Optional table metadata enriching primary-key info for ad-hoc SELECT * results.</param>
    public void Load(DatabaseQueryResult result, IReadOnlyList<DatabaseColumnInfo>? knownColumns = null)
    {
        Columns.Clear();
        Rows.Clear();
        Error = result.Failed ? result.Error : null;
        WasTruncated = result.WasTruncated;
        foreach (var column in result.Columns) Columns.Add(column);
        foreach (var raw in result.Rows)
        {
            var row = new DatabaseRowViewModel();
            // Cells follow result.Columns: a raw row shorter than the column list pads with null
            // (SQL NULL), and extra raw values are ignored.
            for (var i = 0; i < result.Columns.Count; i++)
            {
                var value = i < raw.Count ? raw[i] : null;
                row.Cells.Add(new DatabaseCellViewModel(value, result.Columns[i].Name, result.Columns[i].DataType));
            }

            // Without knownColumns the fallback sets only name and type, leaving IsPrimaryKey at
            // its default; this list is rebuilt for every row.
            var columnInfo = knownColumns ?? result.Columns
                .Select(c => new DatabaseColumnInfo { Name = c.Name, DataType = c.DataType ?? string.Empty })
                .ToList();
            row.CaptureIdentity(columnInfo);
            Rows.Add(row);
        }
        Status = result.Describe();
        OnPropertyChanged(nameof(HasRows));
        OnPropertyChanged(nameof(RowCount));
        OnPropertyChanged(nameof(HasPendingEdits));
    }

    public void Clear()
    {
        Columns.Clear();
        Rows.Clear();
        Error = null;
        WasTruncated = false;
        Status = "No results yet.";
        OnPropertyChanged(nameof(HasRows));
        OnPropertyChanged(nameof(RowCount));
        OnPropertyChanged(nameof(HasPendingEdits));
    }

    public int DirtyRowCount => Rows.Count(r => r.IsDirty);

    public void DiscardAllChanges()
    {
        foreach (var row in Rows) row.DiscardChanges();
        // DirtyRowCount is also notified here, unlike in Load and Clear, because discarding
        // changes what it counts.
        OnPropertyChanged(nameof(HasPendingEdits));
        OnPropertyChanged(nameof(DirtyRowCount));
    }
}
