/*
 * Exercises a workspace view model's routing settings: Auto router presets, auto-continue limits,
 * saved fallback chains and pipelines, per-role model assignments, and importing a fallback chain
 * from the file menu. Most tests change settings through commands, then open another workspace
 * through OpenAsync to check that the values were stored and read back. The first test polls the
 * stored app settings before it reopens. The import test runs a headless window whose file pickers
 * are served by PickedFile, a DispatchProxy that always answers with one chosen file.
 */
using System.Reflection;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Platform.Storage;
using Lorlato.App.ViewModels;
using Lorlato.App.Views;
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
        // Picks the preset whose ProfileQuota equals the integer value of
        // AiRouterProfile.LocalGpuOnly.
        var localOnly = vm.RouterPresets.Single(p => p.ProfileQuota == (int)AiRouterProfile.LocalGpuOnly);
        vm.ApplyRouterPresetCommand.Execute(localOnly);
        Assert.Same(localOnly, vm.ActiveRouterPreset);
        vm.ApplyAutoContinuePresetCommand.Execute(vm.AutoContinuePresets.Single(p => p.Id == "short"));
        vm.SaveAutoContinueConfigCommand.Execute(null);
        vm.AddFallbackTierCommand.Execute(null);
        vm.NewFallbackPresetName = "one tier";
        vm.SaveFallbackChainPresetCommand.Execute(null);

        var settings = _provider.GetRequiredService<IWorkspaceService>();
        // Waits until both settings have been written: the stored auto-router JSON contains
        // "Profile":1 and the fallback chain presets key exists. Reopening sooner could read
        // earlier values.
        await UntilAsync(async () => await settings.LoadAppSettingAsync("auto-router") is { } router && router.Contains("\"Profile\":1")
            && await settings.LoadAppSettingAsync("fallback-chain-presets") is not null);

        var reopened = await OpenAsync(Start(), NewFolder("routing"));
        Assert.Equal((AiRouterProfile.LocalGpuOnly, "Local only"), (reopened.SelectedRouterProfile, reopened.ActiveRouterPreset?.Label));
        // 8 turns and a stuck threshold of 3 are the limits left by the short auto-continue preset
        // that was saved above.
        Assert.Equal((8, 3), (reopened.AutoContinueMaxTurns, reopened.AutoContinueStuckThreshold));
        // The single saved chain holds the one tier added by AddFallbackTier, and the Summary is
        // built from that tier's default provider and model.
        Assert.Equal(("one tier", "OpenAI/gpt-5.5"), (Assert.Single(reopened.FallbackChainPresets).Name, reopened.FallbackChainPresets[0].Summary));
    }

    [Fact]
    public void Saved_chain_is_applied_again_and_a_catalogue_model_goes_to_the_selected_tier()
    {
        var vm = NewViewModel();
        vm.AddFallbackTierCommand.Execute(null);
        vm.NewFallbackPresetName = "cloud";
        vm.SaveFallbackChainPresetCommand.Execute(null);
        // Removing the only tier empties the live chain, while the saved preset keeps its own
        // tier.
        vm.RemoveFallbackTierCommand.Execute(vm.FallbackTiers[0]);
        Assert.Empty(vm.FallbackTiers);

        // Applying the saved preset brings back exactly one tier.
        vm.ApplyFallbackChainPresetCommand.Execute(vm.FallbackChainPresets[0]);
        var tier = Assert.Single(vm.FallbackTiers);
        vm.SelectFallbackTierCommand.Execute(tier);
        // Choosing a catalogue provider fills ProviderModels with that provider's models, in the
        // order the assertion lists.
        vm.SelectedFallbackPreset = FallbackProviderPreset.AllPresets.Single(p => p.Name == "Groq");
        Assert.Equal(["llama-3.3-70b-versatile", "deepseek-r1-distill-llama-70b", "qwen-2.5-coder-32b"], vm.ProviderModels.Select(m => m.Id));
        // ProviderModels[2] is the third model. Using it writes both the provider name and the
        // model into the selected tier.
        vm.UseProviderModelCommand.Execute(vm.ProviderModels[2]);
        Assert.Equal(("Groq", "qwen-2.5-coder-32b"), (tier.ProviderName, tier.Model));

        vm.DeleteFallbackChainPresetCommand.Execute(vm.FallbackChainPresets[0]);
        Assert.Empty(vm.FallbackChainPresets);

    }

    /// <summary>The headless program whose file pickers hand out one file, as a user picking it would.</summary>
    public class PickedFile : DispatchProxy
    {
        /// <summary>
        /// Static, so every proxy that Invoke creates opens the same path. It has to be set before
        /// a picker is used.
        /// </summary>
        public static string Chosen = string.Empty;

        /// <summary>
        /// Builds the headless app with a proxy as its storage provider factory, so file picking
        /// goes through Invoke.
        /// </summary>
        public static AppBuilder BuildAvaloniaApp() => HeadlessProgram.BuildAvaloniaApp().With(Create<IStorageProviderFactory, PickedFile>());

        /// <summary>
        /// Dispatches by method name across the proxied interfaces: the factory creates a provider,
        /// the provider's open picker returns one file, and that file opens Chosen and reports its
        /// file name. Any other member throws NotSupportedException, so an unexpected call fails
        /// the test.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            nameof(IStorageProviderFactory.CreateProvider) => Create<IStorageProvider, PickedFile>(),
            nameof(IStorageProvider.OpenFilePickerAsync) => Task.FromResult<IReadOnlyList<IStorageFile>>([Create<IStorageFile, PickedFile>()]),
            nameof(IStorageFile.OpenReadAsync) => Task.FromResult<Stream>(File.OpenRead(Chosen)),
            "get_Name" => Path.GetFileName(Chosen),
            _ => throw new NotSupportedException(method.Name),
        };
    }

    [Fact]
    public async Task File_that_is_not_json_imported_from_the_file_menu_is_listed_under_the_tiers()
    {
        PickedFile.Chosen = Path.Combine(_root, "chain.json");
        File.WriteAllText(PickedFile.Chosen, "not json\nat all");
        var vm = NewViewModel();
        // The expected message comes from calling the view model's own importer on the same text,
        // so the parser's wording is not written into the test.
        var expected = Assert.Throws<JsonException>(() => vm.ImportFallbackConfigJson(File.ReadAllText(PickedFile.Chosen))).Message;

        // The session is left running: stopping its UI thread hangs the test host.
        var session = HeadlessUnitTestSession.StartNew(typeof(PickedFile));
        var errors = await session.Dispatch(async () =>
        {
            var window = new WorkspaceWindow { DataContext = vm };
            window.Show();
            // Menus are found by their header strings, including the access-key underscore and the
            // ellipsis character.
            var import = window.GetLogicalDescendants().OfType<MenuItem>().Single(m => "_Import Settings".Equals(m.Header));
            import.Items.OfType<MenuItem>().Single(m => "Fallback Chain…".Equals(m.Header)).RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
            // Polls at most 100 times at 100 ms each, about ten seconds, for the error that the
            // import adds.
            for (var wait = 0; wait < 100 && vm.SettingsFileErrors.Count == 0; wait++) await Task.Delay(100);
            window.Close();
            return vm.SettingsFileErrors;
        }, CancellationToken.None);

        // The parser's message may quote the file's line break; the error entry keeps it whole.
        Assert.EndsWith($"[FALLBACK ERROR] Import failed: {expected}", Assert.Single(errors));
    }

    [Fact]
    public async Task Saved_pipeline_is_listed_chosen_in_place_of_the_plain_chain_and_read_back_when_a_workspace_opens()
    {
        var vm = NewViewModel();
        vm.AddFallbackTierCommand.Execute(null);
        // The plain chain gets a model of its own and is saved before any pipeline exists.
        vm.FallbackTiers[0].Model = "plain-model";
        vm.SaveFallbackConfigCommand.Execute(null);
        vm.NewCustomPipelineName = "fast";
        // Creating a pipeline switches editing to it, so the model change and save that follow
        // belong to fast and not to the plain chain, as the checks below show.
        vm.CreateCustomPipelineCommand.Execute(null);
        vm.FallbackTiers[0].Model = "fast-model";
        vm.SaveFallbackConfigCommand.Execute(null);
        Assert.Equal(["fast"], vm.FallbackPipelineNames);

        // An empty name chooses the plain chain again, with its own model.
        await vm.ChooseFallbackPipelineCommand.ExecuteAsync("");
        Assert.Equal((false, "plain-model"), (vm.IsCustomPipeline, Assert.Single(vm.FallbackTiers).Model));
        await vm.ChooseFallbackPipelineCommand.ExecuteAsync("fast");
        Assert.Equal((true, "fast-model"), (vm.IsCustomPipeline, Assert.Single(vm.FallbackTiers).Model));

        var reopened = await OpenAsync(Start(), NewFolder("pipelines"));
        Assert.Equal(["fast"], reopened.FallbackPipelineNames);
        // The reopened workspace starts on fast, the pipeline chosen last, with that pipeline's
        // tier.
        Assert.Equal(("fast", "fast-model"), (reopened.FallbackSelectedPipelineName, Assert.Single(reopened.FallbackTiers).Model));
    }

    [Fact]
    public async Task Model_picker_search_narrows_only_its_own_list_and_a_role_model_goes_to_every_role()
    {
        var vm = NewViewModel();
        vm.ModelPickerSearch = "gpt-4o";
        // Every entry that the search leaves in FilteredModelPicker contains the query, while
        // AssignableModels still offers the entry for inheriting from the Auto router.
        Assert.All(vm.FilteredModelPicker, m => Assert.Contains("gpt-4o", m));
        Assert.Contains(WorkspaceHelpers.InheritFromAutoRouter, vm.AssignableModels);

        var coder = vm.ModelAssignments.Single(a => a.RoleName == "Coder");
        coder.ModelName = "gpt-4o-mini";
        // Copies the Coder role's model to every assignment and stores it, as the workspace opened
        // afterwards shows.
        await vm.ApplyModelToAllModesCommand.ExecuteAsync(coder);
        Assert.All(vm.ModelAssignments, a => Assert.Equal("gpt-4o-mini", a.ModelName));

        var restarted = await OpenAsync(Start(), NewFolder("all-roles"));
        Assert.All(restarted.ModelAssignments, a => Assert.Equal("gpt-4o-mini", a.ModelName));
    }
}
