using System.Collections.ObjectModel;
using Lorlato.Core.Models;
using Lorlato.Core;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.App.ViewModels;

public partial class WorkspaceViewModel : ViewModelBase
{
#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Each NotifyPropertyChangedFor raises a change for a dependent property, so bindings to those
    /// six values refresh when placement flips. A new property computed from UseServerPlacement
    /// needs its own attribute here, or it goes stale on screen.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PlacementLabel))]
    [NotifyPropertyChangedFor(nameof(PlacementBadge))]
    [NotifyPropertyChangedFor(nameof(IsServerPlacement))]
    [NotifyPropertyChangedFor(nameof(SessionTargetSummary))]
    [NotifyPropertyChangedFor(nameof(SessionStatusLine))]
    [NotifyPropertyChangedFor(nameof(SessionTargetLabel))]
    public partial bool UseServerPlacement { get; set; }
#endif

    [ObservableProperty]
    public partial string ServerStatusText { get; set; }

    [ObservableProperty]
    public partial string NewServerUrl { get; set; }

    [ObservableProperty]
    public partial string NewServerToken { get; set; }

    [ObservableProperty]
    public partial string NewServerName { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    /// <summary>
    /// Toggling remote sharing also re-raises CanShareRemotely and the session summaries, since all
    /// three are computed from this flag.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SessionTargetSummary))]
    [NotifyPropertyChangedFor(nameof(SessionStatusLine))]
    [NotifyPropertyChangedFor(nameof(CanShareRemotely))]
    public partial bool ShareSessionRemotely { get; set; }
#endif

    [ObservableProperty]
    public partial bool FallbackEnabled { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    public partial int FallbackModeIndex { get; set; }
#endif

    /// <summary>
    /// Replacing the whole TokenBreakdown instance is what refreshes the usage and headroom
    /// summaries. Changing a member inside the existing instance raises nothing here.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ContextUsageSummary))]
    [NotifyPropertyChangedFor(nameof(ContextHeadroomSummary))]
    public partial TokenBreakdown TokenBudget { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    public partial ProjectFileItem? ProjectRoot { get; set; }
#endif

    [ObservableProperty]
    public partial string TerminalOutput { get; set; }

    [ObservableProperty]
    public partial string TerminalInput { get; set; }

    [ObservableProperty]
    public partial string CurrentBranch { get; set; }

    /// <summary>
    /// Assigning a new collection notifies bindings. Adding or removing items relies on the
    /// collection's own change events.
    /// </summary>
    [ObservableProperty]
    public partial ObservableCollection<GitChangeItem> StagedChanges { get; set; }

    [ObservableProperty]
    public partial ObservableCollection<GitChangeItem> UnstagedChanges { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    public partial GitChangeItem? SelectedGitChange { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    public partial UnifiedDiffChunk? SelectedGitChangeDiff { get; set; }
#endif

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    public partial bool IsLoadingGitDiff { get; set; }
#endif

    /// <summary>
    /// CanCommitGitChanges depends on both the message and the committing flag, so both properties
    /// notify it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanCommitGitChanges))]
    public partial string GitCommitMessage { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanCommitGitChanges))]
    public partial bool IsCommittingGitChanges { get; set; }
#endif

    [ObservableProperty]
    public partial ObservableCollection<ConversationSessionItem> ConversationHistory { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    public partial ConversationSessionItem? SelectedConversationSession { get; set; }
#endif

    [ObservableProperty]
    public partial ObservableCollection<McpServerCard> McpServers { get; set; }

#if WORKSPACE_VM_REPEATS // repeats WorkspaceViewModel.cs, whose copy is built
    [ObservableProperty]
    public partial McpServerCard? SelectedMcpServer { get; set; }
#endif

    /// <summary>
    /// Each change to the search text re-raises FilteredMcpServers, so the filtered list is
    /// recomputed as the query is typed.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredMcpServers))]
    public partial string McpSearchQuery { get; set; }

    [ObservableProperty]
    public partial string McpTestToolName { get; set; }

    [ObservableProperty]
    public partial string McpTestArguments { get; set; }

    [ObservableProperty]
    public partial string McpTestResult { get; set; }

    [ObservableProperty]
    public partial int FallbackMaxRetries { get; set; }
}
