using System.Collections.ObjectModel;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.App.ViewModels;

/// <summary>
/// A single result-grid row, carrying the cells plus the row's updatable identity
/// (when the live schema has a primary key) so edits can be persisted.
/// </summary>
public class DatabaseRowViewModel : ObservableObject
{
    public ObservableCollection<DatabaseCellViewModel> Cells { get; } = new();

    /// <summary>Updatable identity for this row, or an empty (non-updatable) identity.</summary>
    public DatabaseRowIdentity Identity { get; } = new();

    public bool IsDirty => Cells.Any(c => c.IsDirty);

    /// <summary>Original values keyed by column name, used to build UPDATE/DELETE statements.</summary>
    public IReadOnlyDictionary<string, string?> OriginalValues =>
        Cells.ToDictionary(c => c.ColumnName, c => c.OriginalValue);

    /// <summary>Column values that differ from the original, for an UPDATE statement.</summary>
    public Dictionary<string, string?> Changes => Cells
        .Where(c => c.IsDirty)
        .ToDictionary(c => c.ColumnName, c => c.IsNull && !c.IsDirty ? null : c.Text);

    /// <summary>
    /// Populate identity from the row's values given the table's actual primary-key columns.
    /// Call after declared <see cref="Cells"/> are set for a loaded row.
    /// </summary>
    public void CaptureIdentity(IReadOnlyList<DatabaseColumnInfo> columns)
    {
        var pkColumns = columns.Where(c => c.IsPrimaryKey).Select(c => c.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        Identity.HasPrimaryKey = pkColumns.Count > 0;
        foreach (var cell in Cells)
        {
            if (Identity.HasPrimaryKey && pkColumns.Contains(cell.ColumnName))
                Identity.PrimaryKeyValues[cell.ColumnName] = cell.OriginalValue;
            Identity.AllOriginalValues[cell.ColumnName] = cell.OriginalValue;
        }
    }

    /// <summary>Revert every cell back to its original value.</summary>
    public void DiscardChanges()
    {
        foreach (var cell in Cells) cell.Text = cell.OriginalValue ?? string.Empty;
        OnPropertyChanged(nameof(IsDirty));
    }

    /// <summary>Notify that a cell's dirty state changed.</summary>
    public void NotifyChanged() => OnPropertyChanged(nameof(IsDirty));
}

public partial class DatabaseCellViewModel : ObservableObject
{
    private const string NullDisplay = "(null)";

    public DatabaseCellViewModel(string? value, string columnName, string? dataType)
    {
        OriginalValue = value;
        ColumnName = columnName;
        DataType = dataType;
        _text = value ?? string.Empty;
        IsNull = value == null;
    }

    /// <summary>The value as it was returned from the database (null for SQL NULL).</summary>
    public string? OriginalValue { get; }

    /// <summary>Column name, used to build an UPDATE ... SET column = 'value' WHERE ... statement.</summary>
    public string ColumnName { get; init; } = string.Empty;

    public string? DataType { get; init; }

    /// <summary>True when the cell is (still) SQL NULL.</summary>
    public bool IsNull { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDirty), nameof(DisplayText))]
    private string _text;

    /// <summary>Whether the current edited text differs from the original value.</summary>
    public bool IsDirty => !string.Equals(Text, OriginalValue ?? string.Empty, StringComparison.Ordinal);

    /// <summary>
    /// Text shown in the grid when not editing inline: a styled "(null)" placeholder for
    /// unchanged SQL NULL cells, so a real NULL is visually distinct from an empty string.
    /// </summary>
    public string DisplayText => IsNull && !IsDirty ? NullDisplay : Text;

    /// <summary>Whether the declared column type is numeric (right-aligned in the grid).</summary>
    public bool IsNumeric => DatabaseTypeMapper.Categorize(DataType) is DatabaseValueCategory.Number or DatabaseValueCategory.Integer or DatabaseValueCategory.Decimal;

    /// <summary>True when an unchanged cell is SQL NULL (drives the italic "(null)" styling).</summary>
    public bool IsNullDisplayed => IsNull && !IsDirty;

    partial void OnTextChanged(string value)
    {
        // Once the user types a real value, the cell is no longer NULL.
        if (IsNull && !string.Equals(value, NullDisplay, StringComparison.Ordinal))
        {
            IsNull = false;
            OnPropertyChanged(nameof(IsNullDisplayed));
        }
        else if (!IsNull && OriginalValue == null && value.Length == 0)
        {
            IsNull = true;
            OnPropertyChanged(nameof(IsNullDisplayed));
        }
    }
}
