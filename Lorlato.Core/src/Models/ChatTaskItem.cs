using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

/// <summary>
/// One step in the agent's execution graph for a conversation — a live status pulse the
/// view can animate without rebuilding the message list.
/// </summary>
public partial class ChatTaskItem : ObservableObject
{
    /// <summary>Short label shown first.</summary>
    [ObservableProperty]
    private string _title = string.Empty;

    /// <summary>Optional secondary detail line — e.g. the rollback reason or a brief
    /// result summary.</summary>
    [ObservableProperty]
    private string _detail = string.Empty;

    /// <summary>
    /// Each property derived from Status is listed here; a new derived property must be added too,
    /// or bound views will not refresh it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDone), nameof(IsActive), nameof(IsFailed),
        nameof(IsPending), nameof(StatusText), nameof(IconGlyph), nameof(StatusColourKey))]
    private AgentTaskStatus _status;

    public bool IsDone => Status == AgentTaskStatus.Completed;
    public bool IsActive => Status == AgentTaskStatus.Running;
    /// <summary>
    /// A rolled-back step counts as failed, but it keeps its own text, glyph and colour.
    /// </summary>
    public bool IsFailed => Status is AgentTaskStatus.Failed or AgentTaskStatus.RolledBack;
    public bool IsPending => Status == AgentTaskStatus.Pending;

    /// <summary>
    /// Every value not listed, including Pending, shows as "pending".
    /// </summary>
    public string StatusText => Status switch
    {
        AgentTaskStatus.Running => "in progress",
        AgentTaskStatus.Completed => "done",
        AgentTaskStatus.Failed => "failed",
        AgentTaskStatus.RolledBack => "rolled back",
        _ => "pending"
    };

    /// <summary>Path-data glyph for the status chip.</summary>
    public string IconGlyph => Status switch
    {
        AgentTaskStatus.Completed => "M5 12l4 4 9-9",
        AgentTaskStatus.Running => "M12 8a4 4 0 1 0 0 8 4 4 0 0 0 0-8z",
        AgentTaskStatus.Failed => "M7 7l10 10 M17 7L7 17",
        AgentTaskStatus.RolledBack => "M4 4v6h6 M4 10a8 8 0 1 1 2 6",
        _ => "M12 5a7 7 0 1 0 0 14 7 7 0 0 0 0-14z"
    };

    /// <summary>
    /// These are resource-key names resolved by the view, the same scheme as
    /// ChatStatusAnimator.ColourKey.
    /// </summary>
    public string StatusColourKey => Status switch
    {
        AgentTaskStatus.Completed => "success",
        AgentTaskStatus.Running => "accent",
        AgentTaskStatus.Failed => "error",
        AgentTaskStatus.RolledBack => "warning",
        _ => "muted"
    };
}
