/*
 * Models one diff hunk for a target file as a list of typed lines, with observable applied and
 * rejected flags that drive a single status label. Each DiffLine carries optional old and new line
 * numbers and its unified-diff prefix.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

public partial class UnifiedDiffChunk : ObservableObject
{
    public string TargetFilePath { get; set; } = string.Empty;
    public string Header { get; set; } = string.Empty;
    public List<DiffLine> Lines { get; set; } = [];
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusActionText))]
    private bool _isApplied;
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusActionText))]
    private bool _isRejected;

    /// <summary>
    /// IsApplied is checked first, so a chunk flagged both applied and rejected reads as applied.
    /// </summary>
    public string StatusActionText => IsApplied ? "Applied v" : (IsRejected ? "Rejected" : "Accept");

    /// <summary>
    /// Both counts walk Lines on every read and raise no change notice of their own.
    /// </summary>
    public int AdditionsCount => Lines.Count(l => l.Type == DiffLineType.Addition);
    public int DeletionsCount => Lines.Count(l => l.Type == DiffLineType.Deletion);
}

public class DiffLine
{
    public DiffLineType Type { get; set; } = DiffLineType.Unchanged;
    public string Content { get; set; } = string.Empty;
    public int? OldLineNumber { get; set; }
    public int? NewLineNumber { get; set; }

    /// <summary>
    /// Unchanged lines, and any other type, get a single space.
    /// </summary>
    public string Prefix => Type switch
    {
        DiffLineType.Addition => "+",
        DiffLineType.Deletion => "-",
        DiffLineType.Header => "@",
        _ => " "
    };
}
