using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The agents view: the primary agent kept between runs, a sub-agent pipeline run through the
/// orchestrator, the saved workflows and the user profiles, each kept as an app setting.
/// </summary>
public partial class WorkspaceViewModel
{
    private const string PrimaryAgentSettingKey = "primary-agent";
    private const string WorkflowsSettingKey = "workflows";

    /// <summary>Raised on each status change of a task of this view model's pipeline run.</summary>
    public event Action<AgentTask>? TaskUpdated;

    /// <summary>The pipeline run's status line.</summary>
    [ObservableProperty] private string _pipelineStatusText = "Idle";

    public ObservableCollection<WorkflowDefinition> Workflows { get; } = [];

    public ObservableCollection<UserProfile> SavedProfiles { get; } = [];

    partial void OnPrimaryAgentChanged(AgentCard value) =>
        _ = _workspaceService.SaveAppSettingAsync(PrimaryAgentSettingKey, JsonSerializer.Serialize(value.Id));

    /// <summary>Reads back the primary agent, the workflows and the profiles, the active one in the editor.</summary>
    private async Task LoadAgentSettingsAsync()
    {
        if (await _workspaceService.LoadAppSettingAsync(PrimaryAgentSettingKey) is { } agentJson
            && Agents.FirstOrDefault(card => card.Id == JsonSerializer.Deserialize<string>(agentJson)) is { } agent)
        {
            SelectPrimaryAgent(agent);
        }

        Workflows.Clear();
        foreach (var workflow in JsonSerializer.Deserialize<List<WorkflowDefinition>>(await _workspaceService.LoadAppSettingAsync(WorkflowsSettingKey) ?? "[]") ?? [])
        {
            Workflows.Add(workflow);
        }

        var activeJson = await _workspaceService.LoadAppSettingAsync(ActiveProfileSettingKey);
        ShowProfiles(JsonSerializer.Deserialize<List<UserProfile>>(await _workspaceService.LoadAppSettingAsync(ProfilesSettingKey) ?? "[]") ?? [],
            activeJson is null ? null : JsonSerializer.Deserialize<string>(activeJson));
        if (SavedProfiles.FirstOrDefault(p => p.IsActive) is { } active)
        {
            EditingProfile = Copy(active);
        }
    }

    // ---- Sub-agent pipeline ----------------------------------------------------------------

    /// <summary>The chat reply of the pipeline run last started: its checklist follows the tasks.</summary>
    private ChatMessage? _pipelineReply;

    /// <summary>
    /// Plans the composer's prompt as the task graph of the selected pipeline mode and runs it;
    /// each status change of a task reaches TaskUpdated, and the status line sums the run up. The
    /// run shows in the chat as the prompt and a reply with a checklist of the tasks, their answers
    /// and their diffs.
    /// </summary>
    [RelayCommand]
    private async Task RunPipelineAsync()
    {
        if (IsRunningDag || string.IsNullOrWhiteSpace(InputPrompt))
        {
            return;
        }

        var prompt = InputPrompt.Trim();
        InputPrompt = string.Empty;
        IsRunningDag = true;
        PipelineStatusText = $"Planning {SelectedPipelineMode}…";
        try
        {
            // Every role's badge starts again at Pending.
            foreach (var role in Enum.GetValues<AgentRole>())
            {
                TaskUpdated?.Invoke(new AgentTask { AssignedRole = role });
            }

            var tasks = await _subAgentOrchestrator.PlanTasksAsync(prompt, SelectedPipelineMode);
            AgentTasks.Clear();
            var reply = new ChatMessage { Role = ChatRole.Assistant };
            foreach (var task in tasks)
            {
                AgentTasks.Add(task);
                reply.Tasks.Add(new ChatTaskItem { Title = task.Title });
            }

            ChatMessages.Add(new ChatMessage { Role = ChatRole.User, Content = prompt });
            ChatMessages.Add(_pipelineReply = reply);

            PipelineStatusText = $"Running {tasks.Count} tasks…";
            await _subAgentOrchestrator.ExecuteDagAsync(tasks);
            // Saved with the conversation, as a chat turn is.
            await SaveCurrentConversationAsync();
            PipelineStatusText = tasks.FirstOrDefault(t => t.IsFailed) is { } failed
                ? $"Stopped at {failed.AssignedRole}: {failed.ErrorMessage}"
                : $"Done: {tasks.Count} of {tasks.Count} tasks completed.";
        }
        finally
        {
            IsRunningDag = false;
        }
    }

    [RelayCommand]
    private async Task CancelPipelineAsync()
    {
        if (IsRunningDag)
        {
            PipelineStatusText = "Cancelling…";
            await _subAgentOrchestrator.CancelExecutionAsync();
        }
    }

    private void OnSubAgentTaskUpdated(AgentTask task)
    {
        var index = AgentTasks.IndexOf(task);
        if (index < 0)
        {
            return;
        }

        // A task raises no change of its own: putting it back makes its rows read the new status.
        AgentTasks[index] = task;
        if (_pipelineReply is { } reply)
        {
            reply.Tasks[index].Status = task.Status;
            reply.Tasks[index].Detail = task.ErrorMessage ?? string.Empty;
            reply.Content = string.Join("\n\n", AgentTasks.Where(t => t.ExecutionLogs.Count > 0).Select(t => $"### {t.AssignedRole}\n{t.ExecutionLogs[^1]}"));
            if (task.IsCompleted)
            {
                foreach (var chunk in task.GeneratedDiffs)
                {
                    // The answer's paths are the workspace's, as a chat reply's are.
                    chunk.TargetFilePath = Path.Combine(Workspace?.RootPath ?? string.Empty, chunk.TargetFilePath);
                    reply.DiffChunks.Add(chunk);
                }
            }
        }

        TaskUpdated?.Invoke(task);
    }

    // ---- Workflows ---------------------------------------------------------------------------

    [RelayCommand]
    private async Task CreateWorkflowAsync()
    {
        if (string.IsNullOrWhiteSpace(NewWorkflowName))
        {
            return;
        }

        var workflow = new WorkflowDefinition { Name = NewWorkflowName.Trim() };
        Workflows.Add(workflow);
        NewWorkflowName = string.Empty;
        SelectWorkflow(workflow);
        await SaveWorkflowsAsync();
    }

    /// <summary>Opens the workflow's steps and runs it: its directive steers the prompts from now on.</summary>
    [RelayCommand]
    private void SelectWorkflow(WorkflowDefinition workflow)
    {
        SelectedWorkflow = workflow;
        ActiveWorkflow = workflow;
    }

    [RelayCommand]
    private async Task DeleteWorkflowAsync(WorkflowDefinition workflow)
    {
        Workflows.Remove(workflow);
        if (SelectedWorkflow == workflow)
        {
            SelectedWorkflow = null;
        }

        if (ActiveWorkflow == workflow)
        {
            ActiveWorkflow = null;
        }

        await SaveWorkflowsAsync();
    }

    [RelayCommand]
    private async Task AddWorkflowStepAsync()
    {
        SelectedWorkflow?.Steps.Add(new WorkflowStep { Title = $"Step {SelectedWorkflow.Steps.Count + 1}" });
        await SaveWorkflowsAsync();
    }

    [RelayCommand]
    private async Task MoveWorkflowStepUpAsync(WorkflowStep step)
    {
        var index = SelectedWorkflow?.Steps.IndexOf(step) ?? -1;
        if (index > 0)
        {
            SelectedWorkflow!.Steps.Move(index, index - 1);
        }

        await SaveWorkflowsAsync();
    }

    [RelayCommand]
    private async Task RemoveWorkflowStepAsync(WorkflowStep step)
    {
        SelectedWorkflow?.Steps.Remove(step);
        await SaveWorkflowsAsync();
    }

    /// <summary>Saves the workflows with their steps as typed.</summary>
    [RelayCommand]
    private Task SaveWorkflowsAsync() => _workspaceService.SaveAppSettingAsync(WorkflowsSettingKey, JsonSerializer.Serialize(Workflows));

    // ---- Profiles ----------------------------------------------------------------------------

    /// <summary>Saves the profile being edited under its name, in place of a saved one of that name, as the active profile.</summary>
    [RelayCommand]
    private async Task SaveProfileAsync()
    {
        if (string.IsNullOrWhiteSpace(EditingProfile.ProfileName))
        {
            ProfileStatusText = "A profile needs a name.";
            return;
        }

        EditingProfile.UpdatedAt = DateTime.UtcNow;
        await SaveProfilesAsync([.. SavedProfiles.Where(p => !string.Equals(p.ProfileName, EditingProfile.ProfileName, StringComparison.OrdinalIgnoreCase)), Copy(EditingProfile)],
            EditingProfile.ProfileName);
        // The initials and the copyright line follow the fields as saved.
        OnEditingProfileChanged(EditingProfile);
        ProfileStatusText = $"Saved profile '{EditingProfile.ProfileName}'.";
    }

    [RelayCommand]
    private async Task LoadProfileAsync(UserProfile profile)
    {
        EditingProfile = Copy(profile);
        await SaveProfilesAsync([.. SavedProfiles], profile.ProfileName);
        ProfileStatusText = $"Loaded profile '{profile.ProfileName}'.";
    }

    [RelayCommand]
    private async Task DeleteProfileAsync(UserProfile profile)
    {
        await SaveProfilesAsync([.. SavedProfiles.Where(p => p != profile)],
            SavedProfiles.FirstOrDefault(p => p.IsActive && p != profile)?.ProfileName ?? string.Empty);
        ProfileStatusText = $"Deleted profile '{profile.ProfileName}'.";
    }

    private async Task SaveProfilesAsync(List<UserProfile> profiles, string activeName)
    {
        await _workspaceService.SaveAppSettingAsync(ProfilesSettingKey, JsonSerializer.Serialize(profiles));
        await _workspaceService.SaveAppSettingAsync(ActiveProfileSettingKey, JsonSerializer.Serialize(activeName));
        ShowProfiles(profiles, activeName);
    }

    /// <summary>Lists the saved profiles anew with the active one flagged, as the rows read the flag when made.</summary>
    private void ShowProfiles(List<UserProfile> profiles, string? activeName)
    {
        SavedProfiles.Clear();
        foreach (var profile in profiles)
        {
            profile.IsActive = string.Equals(profile.ProfileName, activeName, StringComparison.OrdinalIgnoreCase);
            SavedProfiles.Add(profile);
        }
    }

    private static UserProfile Copy(UserProfile profile) => JsonSerializer.Deserialize<UserProfile>(JsonSerializer.Serialize(profile))!;
}
