using System.Text.Json;
using Lorlato.App.ViewModels;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>The Auto router, Fallback and Auto-continue views' commands, on the same fixture.</summary>
public sealed partial class WorkspaceFeatureTests
{
    [Fact]
    public async Task Router_preset_auto_continue_limits_and_saved_chains_are_read_back_when_a_workspace_opens()
    {
        var vm = NewViewModel();
        var localOnly = vm.RouterPresets.Single(p => p.ProfileQuota == (int)AiRouterProfile.LocalGpuOnly);
        vm.ApplyRouterPresetCommand.Execute(localOnly);
        Assert.Same(localOnly, vm.ActiveRouterPreset);
        vm.ApplyAutoContinuePresetCommand.Execute(vm.AutoContinuePresets.Single(p => p.Id == "short"));
        vm.SaveAutoContinueConfigCommand.Execute(null);
        vm.AddFallbackTierCommand.Execute(null);
        vm.NewFallbackPresetName = "one tier";
        vm.SaveFallbackChainPresetCommand.Execute(null);

        var settings = _provider.GetRequiredService<IWorkspaceService>();
        await UntilAsync(async () => await settings.LoadAppSettingAsync("auto-router") is { } router && router.Contains("\"Profile\":1")
            && await settings.LoadAppSettingAsync("fallback-chain-presets") is not null);

        var reopened = await OpenAsync(Start(), NewFolder("routing"));
        Assert.Equal((AiRouterProfile.LocalGpuOnly, "Local only"), (reopened.SelectedRouterProfile, reopened.ActiveRouterPreset?.Label));
        Assert.Equal((8, 3), (reopened.AutoContinueMaxTurns, reopened.AutoContinueStuckThreshold));
        Assert.Equal(("one tier", "OpenAI/gpt-5.5"), (Assert.Single(reopened.FallbackChainPresets).Name, reopened.FallbackChainPresets[0].Summary));
    }

    [Fact]
    public void Saved_chain_is_applied_again_and_a_catalogue_model_goes_to_the_selected_tier()
    {
        var vm = NewViewModel();
        vm.AddFallbackTierCommand.Execute(null);
        vm.NewFallbackPresetName = "cloud";
        vm.SaveFallbackChainPresetCommand.Execute(null);
        vm.RemoveFallbackTierCommand.Execute(vm.FallbackTiers[0]);
        Assert.Empty(vm.FallbackTiers);

        vm.ApplyFallbackChainPresetCommand.Execute(vm.FallbackChainPresets[0]);
        var tier = Assert.Single(vm.FallbackTiers);
        vm.SelectFallbackTierCommand.Execute(tier);
        vm.SelectedFallbackPreset = FallbackProviderPreset.AllPresets.Single(p => p.Name == "Groq");
        Assert.Equal(["llama-3.3-70b-versatile", "deepseek-r1-distill-llama-70b", "qwen-2.5-coder-32b"], vm.ProviderModels.Select(m => m.Id));
        vm.UseProviderModelCommand.Execute(vm.ProviderModels[2]);
        Assert.Equal(("Groq", "qwen-2.5-coder-32b"), (tier.ProviderName, tier.Model));

        vm.DeleteFallbackChainPresetCommand.Execute(vm.FallbackChainPresets[0]);
        Assert.Empty(vm.FallbackChainPresets);

        // A failed import is logged as the window's handler logs it; the parser's message quotes
        // the file's line break, and the error entry keeps it whole.
        var error = Assert.Throws<JsonException>(() => vm.ImportFallbackConfigJson("not json\nat all"));
        vm.SystemLogsText += $"[10:00:00] [FALLBACK ERROR] Import failed: {error.Message}\n[10:00:01] [CONFIG] Fallback config saved.\n";
        Assert.Equal($"[10:00:00] [FALLBACK ERROR] Import failed: {error.Message}", Assert.Single(vm.SettingsFileErrors));
    }

    [Fact]
    public async Task Model_picker_search_narrows_only_its_own_list_and_a_role_model_goes_to_every_role()
    {
        var vm = NewViewModel();
        vm.ModelPickerSearch = "gpt-4o";
        Assert.All(vm.FilteredModelPicker, m => Assert.Contains("gpt-4o", m));
        Assert.Contains(WorkspaceHelpers.InheritFromAutoRouter, vm.AssignableModels);

        var coder = vm.ModelAssignments.Single(a => a.RoleName == "Coder");
        coder.ModelName = "gpt-4o-mini";
        await vm.ApplyModelToAllModesCommand.ExecuteAsync(coder);
        Assert.All(vm.ModelAssignments, a => Assert.Equal("gpt-4o-mini", a.ModelName));

        var restarted = await OpenAsync(Start(), NewFolder("all-roles"));
        Assert.All(restarted.ModelAssignments, a => Assert.Equal("gpt-4o-mini", a.ModelName));
    }
}
