/*
 * Draws the agent pipeline as one badge and status label per role, and fills a details panel for
 * whichever badge was last clicked. SetStatusText and UpdateRoleStatus queue their work on the UI
 * thread, so callers on other threads can use them. A click goes through OnNodeClicked to Inspect,
 * which reads the view model's task list. The inspected badge is remembered, so a later status
 * change on that badge redraws the panel. StaticAnalyzer and LspReviewer share one badge and one
 * label.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Lorlato.Core.Models;

namespace Lorlato.App.Controls;

public partial class DagPipelineControl : UserControl
{
    public DagPipelineControl()
    {
        InitializeComponent();
    }

    public void SetStatusText(string status)
    {
        // Post queues the change and returns at once, so the text may not have changed yet when
        // this method returns.
        Dispatcher.UIThread.Post(() =>
        {
            if (PipelineStatusText != null)
                PipelineStatusText.Text = status;
        });
    }

    public void UpdateRoleStatus(AgentRole role, AgentTaskStatus status)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // Roles with no case map to null, and the check after BadgeOf then drops the update.
            TextBlock? statusLabel = role switch
            {
                AgentRole.Architect => ArchitectStatusText,
                AgentRole.ContextPlanner => PlannerStatusText,
                AgentRole.Coder => CoderStatusText,
                AgentRole.StaticAnalyzer or AgentRole.LspReviewer => AnalyzerStatusText,
                AgentRole.Tester => TesterStatusText,
                AgentRole.SecurityAuditor => SecurityStatusText,
                AgentRole.DocSynthesizer => DocStatusText,
                AgentRole.Benchmarker => BenchmarkStatusText,
                AgentRole.Debugger => DebuggerStatusText,
                AgentRole.GitStager => StagerStatusText,
                _ => null
            };

            // BadgeOf must pair roles with badges the same way this switch pairs them with labels,
            // or one node's label and another node's badge would change together.
            var statusBorder = BadgeOf(role);

            if (statusLabel == null || statusBorder == null)
                return;

            switch (status)
            {
                case AgentTaskStatus.Completed:
                    statusLabel.Text = "Completed";
                    statusLabel.Foreground = new SolidColorBrush(Color.Parse("#00E699"));
                    statusBorder.Background = new SolidColorBrush(Color.Parse("#163825"));
                    break;
                case AgentTaskStatus.Running:
                    statusLabel.Text = "Running...";
                    statusLabel.Foreground = new SolidColorBrush(Color.Parse("#00D8FF"));
                    statusBorder.Background = new SolidColorBrush(Color.Parse("#142C38"));
                    break;
                case AgentTaskStatus.Failed:
                    statusLabel.Text = "Failed (Retry)";
                    statusLabel.Foreground = new SolidColorBrush(Color.Parse("#FF4757"));
                    statusBorder.Background = new SolidColorBrush(Color.Parse("#381414"));
                    break;
                // Any status other than Completed, Running or Failed is drawn as Pending, so
                // a new status value shows as Pending until it gets its own case.
                default:
                    statusLabel.Text = "Pending";
                    statusLabel.Foreground = new SolidColorBrush(Color.Parse("#8B949E"));
                    statusBorder.Background = new SolidColorBrush(Color.Parse("#1F232D"));
                    break;
            }

            // The node being inspected shows its task as it now stands.
            if (statusBorder == _inspectedNode)
                Inspect(statusBorder);
        });
    }

    /// <summary>
    /// Inspect also uses this to match tasks to a badge. So for the shared analyzer badge, a
    /// StaticAnalyzer task and an LspReviewer task both match, and the later one in the list wins.
    /// </summary>
    private Border? BadgeOf(AgentRole role) => role switch
    {
        AgentRole.Architect => ArchitectBadge,
        AgentRole.ContextPlanner => PlannerBadge,
        AgentRole.Coder => CoderBadge,
        AgentRole.StaticAnalyzer or AgentRole.LspReviewer => AnalyzerBadge,
        AgentRole.Tester => TesterBadge,
        AgentRole.SecurityAuditor => SecurityBadge,
        AgentRole.DocSynthesizer => DocBadge,
        AgentRole.Benchmarker => BenchmarkBadge,
        AgentRole.Debugger => DebuggerBadge,
        AgentRole.GitStager => StagerBadge,
        _ => null
    };

    /// <summary>
    /// Set only by a click and never cleared. UpdateRoleStatus compares it by reference to decide
    /// whether to refresh the panel.
    /// </summary>
    private Border? _inspectedNode;

    private void OnNodeClicked(object? sender, PointerPressedEventArgs e)
    {
        // Inspect casts the Tag to string, so badges without a string Tag are ignored here.
        if (sender is Border b && b.Tag is string)
        {
            _inspectedNode = b;
            Inspect(b);
        }
    }

    /// <summary>Shows the node's role, and the answer (or the error) of its task in the last run.</summary>
    private void Inspect(Border b)
    {
        // The node's description and colour come from its Tag string, not from the role enum.
        var (roleName, description, color) = Lorlato.App.ViewModels.WorkspaceHelpers.DescribeDagNode((string)b.Tag!);
        // If the list holds a Coder task that Failed and then one that Completed, the Completed
        // one is shown. If the DataContext is not a WorkspaceViewModel, task is null.
        var task = (DataContext as Lorlato.App.ViewModels.WorkspaceViewModel)?.AgentTasks.LastOrDefault(t => BadgeOf(t.AssignedRole) == b);
        
        if (SelectedNodeRoleText != null)
        {
            SelectedNodeRoleText.Text = roleName;
            SelectedNodeRoleText.Foreground = new SolidColorBrush(Color.Parse(color));
        }
        if (SelectedNodeDescriptionText != null)
        {
            // The last log line takes precedence over the error message, so a failed task that
            // wrote logs shows its log line, not its error.
            SelectedNodeDescriptionText.Text = task?.ExecutionLogs.LastOrDefault() ?? task?.ErrorMessage ?? description;
        }
        if (SelectedNodeStateText != null)
        {
            // With no matching task, the panel shows a fixed label instead of a title and status.
            SelectedNodeStateText.Text = task is null ? "Inspecting Sub-Agent" : $"{task.Title} · {task.Status}";
        }
    }
}
