/*
 * Drives the agents features of the workspace view model across restarts: the primary agent, the
 * sub-agent pipeline run against the local AI provider server, workflows and profiles. A restart
 * is a new container from Start opened with OpenAsync, often on the same folder, so anything kept
 * must come back from the workspace service rather than the earlier view model. Pipeline tests
 * record each intermediate state through TaskUpdated or a chat message's PropertyChanged and check
 * the whole sequence once the run's command has completed.
 */
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Stubs.AiProvider;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// The agents view: the primary agent, the sub-agent pipeline on the AI provider stand-in, the
/// workflows and the profiles, each kept over a restart.
/// </summary>
public sealed partial class WorkspaceFeatureTests
{
    [Fact]
    public async Task Chosen_primary_agent_is_kept_after_a_restart()
    {
        var provider = Start();
        var vm = await OpenAsync(provider, NewFolder("agents"));
        vm.SelectPrimaryAgentCommand.Execute(vm.Agents.Single(a => a.Id == "claude-agent"));
        var settings = provider.GetRequiredService<IWorkspaceService>();
        // The choice is saved in the background, so the test polls the "primary-agent" app setting
        // before restarting; a restart before that write lands would still open with the default
        // agent.
        await UntilAsync(async () => await settings.LoadAppSettingAsync("primary-agent") is not null);

        // A different folder is opened, so the kept choice is an app-wide setting, not one per
        // workspace.
        var restarted = await OpenAsync(Start(), NewFolder("agents-again"));
        Assert.Equal("claude-agent", restarted.PrimaryAgent.Id);
        Assert.Equal(["claude-agent"], restarted.Agents.Where(a => a.IsPrimary).Select(a => a.Id));
    }

    [Fact]
    public async Task Pipeline_run_moves_each_planned_role_through_running_to_completed()
    {
        using var ai = new AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("pipeline"));
        var updates = new List<(AgentRole Role, AgentTaskStatus Status)>();
        // Updates can arrive off the test's thread, so the list is locked on each add.
        vm.TaskUpdated += task => { lock (updates) updates.Add((task.AssignedRole, task.Status)); };
        vm.SetPipelineModeCommand.Execute(DagPipelineMode.StandardEngineering);

        vm.InputPrompt = "add a greeting";
        await vm.RunPipelineCommand.ExecuteAsync(null);

        // The standard engineering mode plans three roles in this order.
        Assert.Equal([AgentRole.Architect, AgentRole.Coder, AgentRole.Tester], vm.AgentTasks.Select(t => t.AssignedRole));
        foreach (var task in vm.AgentTasks)
        {
            Assert.Equal([AgentTaskStatus.Pending, AgentTaskStatus.Running, AgentTaskStatus.Completed],
                updates.Where(u => u.Role == task.AssignedRole).Select(u => u.Status));
        }
        // A Debugger task is reported once, as Pending, and never started, while only the three
        // run tasks stay in AgentTasks.
        Assert.Equal([AgentTaskStatus.Pending], updates.Where(u => u.Role == AgentRole.Debugger).Select(u => u.Status));
        Assert.Equal(("Done: 3 of 3 tasks completed.", false), (vm.PipelineStatusText, vm.IsRunningDag));
        // One model request per run task; each is also counted in ModelActivity and under a single
        // provider's cost entry with three calls.
        Assert.Equal(3, ai.Requests.Count);
        // Each task's model call is spent as a chat's is.
        Assert.Equal(3, vm.ModelActivity.Count);
        Assert.Equal(("OpenAI", 3), (Assert.Single(vm.ProviderCosts).Name, vm.ProviderCosts[0].Calls));
    }

    [Fact]
    public async Task Pipeline_run_shows_in_the_chat_with_its_checklist_answers_and_diffs_to_accept()
    {
        using var ai = new AiProviderServer();
        var folder = NewFolder("pipeline-chat");
        File.WriteAllText(Path.Combine(folder, "a.txt"), "one\n");
        var vm = await ChatAsync(ai, folder);
        vm.SetPipelineModeCommand.Execute(DagPipelineMode.FastPatch);
        var progress = new List<string>();
        // Each message added gets a handler on its PropertyChanged, so every TaskProgressText
        // value is recorded and progress[^1] is the last one shown.
        vm.ChatMessages.CollectionChanged += (_, e) => e.NewItems?.OfType<ChatMessage>().Single().PropertyChanged += (sender, p) =>
        {
            if (p.PropertyName == nameof(ChatMessage.TaskProgressText)) progress.Add(((ChatMessage)sender!).TaskProgressText);
        };

        // The server answers "You said: " followed by the prompt, so the reply carries the
        // embedded diff back as a chunk to accept.
        vm.InputPrompt = "patch it\n```diff\n--- a/a.txt\n+++ b/a.txt\n@@ -1 +1 @@\n-one\n+two\n```";
        await vm.RunPipelineCommand.ExecuteAsync(null);

        Assert.Equal([ChatRole.User, ChatRole.Assistant], vm.ChatMessages.Select(m => m.Role));
        var reply = vm.ChatMessages[1];
        // The fast patch mode plans a single task, so the final progress reads "1/1".
        Assert.Equal((AgentTaskStatus.Completed, "1/1"), (Assert.Single(reply.Tasks).Status, progress[^1]));
        Assert.StartsWith("### Coder\nYou said: patch it", reply.Content);
        await vm.ApplyDiffChunkCommand.ExecuteAsync(Assert.Single(reply.DiffChunks));
        Assert.Equal("two\n", File.ReadAllText(Path.Combine(folder, "a.txt")));
    }

    [Fact]
    public async Task Workflow_created_and_selected_steers_the_next_prompt_and_is_deleted_to_an_empty_list()
    {
        using var ai = new AiProviderServer();
        var folder = NewFolder("workflows");
        var vm = await ChatAsync(ai, folder);
        vm.NewWorkflowName = "Release";
        await vm.CreateWorkflowCommand.ExecuteAsync(null);
        await vm.AddWorkflowStepCommand.ExecuteAsync(null);
        vm.Workflows[0].Steps[0].Directive = "bump the version";
        await vm.SaveWorkflowsCommand.ExecuteAsync(null);
        // Saving leaves the newly created workflow as the active one.
        Assert.Same(vm.Workflows[0], vm.ActiveWorkflow);

        // The running workflow's directive goes with the continuation prompt the stand-in receives.
        vm.AutoContinue = true;
        // One continuation turn after the reply gives four messages: prompt, reply, continuation
        // prompt and its reply.
        vm.AutoContinueMaxTurns = 1;
        vm.SaveAutoContinueConfigCommand.Execute(null);
        vm.InputPrompt = "ship it";
        await vm.SendPromptCommand.ExecuteAsync(null);
        await WaitUntil(() => vm.ChatMessages.Count == 4 && !vm.IsThinking);
        // The workflow's header goes in the last message of the most recent request, the
        // continuation.
        Assert.Contains("WORKFLOW 'Release'", (string?)ai.Requests[^1]["messages"]!.AsArray()[^1]!["content"]);
        Assert.Contains("1. Step 1 — bump the version", vm.ChatMessages[2].Content);

        // Opening the same folder again brings the workflow back with its step.
        var restarted = await OpenAsync(Start(), folder);
        var saved = Assert.Single(restarted.Workflows);
        Assert.Equal(("Release", "bump the version"), (saved.Name, saved.Steps.Single().Directive));
        restarted.SelectWorkflowCommand.Execute(saved);
        await restarted.DeleteWorkflowCommand.ExecuteAsync(saved);
        Assert.Empty(restarted.Workflows);
        Assert.Null(restarted.ActiveWorkflow);
        // A further open confirms the deletion was stored, not only applied to the list.
        Assert.Empty((await OpenAsync(Start(), folder)).Workflows);
    }

    [Fact]
    public async Task Profile_saved_shows_its_initials_and_is_loaded_back_and_deleted()
    {
        var folder = NewFolder("profiles");
        var vm = await OpenAsync(Start(), folder);
        vm.EditingProfile.ProfileName = "work";
        vm.EditingProfile.FullName = "Ada King Lovelace";
        vm.EditingProfile.Organization = "Engines";
        await vm.SaveProfileCommand.ExecuteAsync(null);
        // The initials take the first and last words of the full name, skipping the middle one,
        // and the preview uses the current UTC year and the organization.
        Assert.Equal(("AL", $"Copyright (c) {DateTime.UtcNow.Year} Engines"), (vm.ProfileInitials, vm.CopyrightPreview));

        // A restart opens the active profile; a second one saved becomes the active one.
        var restarted = await OpenAsync(Start(), folder);
        Assert.Equal("Ada King Lovelace", restarted.EditingProfile.FullName);
        restarted.EditingProfile.ProfileName = "home";
        await restarted.SaveProfileCommand.ExecuteAsync(null);
        // Saving under a new name adds a second profile, which becomes active while the first
        // turns inactive.
        Assert.Equal([("work", false), ("home", true)], restarted.SavedProfiles.Select(p => (p.ProfileName, p.IsActive)));

        await restarted.LoadProfileCommand.ExecuteAsync(restarted.SavedProfiles[0]);
        // Loading a profile makes it the active one again.
        Assert.Equal(("work", true), (restarted.EditingProfile.ProfileName, restarted.SavedProfiles[0].IsActive));
        await restarted.DeleteProfileCommand.ExecuteAsync(restarted.SavedProfiles[1]);
        // After "home" is deleted, a fresh open lists only "work".
        Assert.Equal("work", Assert.Single((await OpenAsync(Start(), folder)).SavedProfiles).ProfileName);
    }
}
