/*
 * Simulates restarts of the program: Start builds a fresh container each time over the config
 * folder the constructor set, and records it so Dispose can tear it down. Because separate
 * containers share no singletons, anything that survives a restart must pass through the saved
 * settings in that folder. ShellFolder is created lazily, once per test, with a C file and a
 * Markdown file. OpenAsync opens that folder in a view model, either from a new start or from a
 * container the test already holds. The tests check restored tabs and modes, per-folder resets,
 * pane and view flags, zoom, appearance, headless UI bindings, autosave, explorer actions and the
 * command palette.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.VisualTree;
using Lorlato.App.ViewModels;
using Lorlato.App.Views;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// The workspace shell, on the same fixture: each start is a fresh container over the same config
/// folder and one project folder, as a restart of the program.
/// </summary>
public sealed partial class WorkspaceFeatureTests
{
    private string? _shellFolder;

    /// <summary>
    /// Created on first use, so tests that never touch it create no project folder.
    /// </summary>
    private string ShellFolder => _shellFolder ??= CreateShellProject();

    private string CreateShellProject()
    {
        var folder = NewFolder("shell-project");
        File.WriteAllText(Path.Combine(folder, "main.c"), "int main(void) { return 0; }\n");
        File.WriteAllText(Path.Combine(folder, "notes.md"), "# notes\n");
        return folder;
    }

    /// <summary>A fresh container, as a new start of the program builds it; disposed with the test.</summary>
    private ServiceProvider Start()
    {
        var services = new ServiceCollection();
        Lorlato.App.App.ConfigureServicesForTesting(services);
        // A separate container per start, so two view models share only what is written under the
        // config folder.
        var provider = services.BuildServiceProvider();
        _startedProviders.Add(provider);
        return provider;
    }

    private readonly List<ServiceProvider> _startedProviders = [];

    private async Task<WorkspaceViewModel> OpenAsync(ServiceProvider? provider = null)
    {
        // With no provider given, the view model comes from a brand-new start.
        var viewModel = (provider ?? Start()).GetRequiredService<WorkspaceViewModel>();
        await viewModel.InitializeWorkspaceAsync(ShellFolder);
        return viewModel;
    }

    private ProjectFileItem ProjectFile(WorkspaceViewModel viewModel, string name) =>
        viewModel.ProjectRoot!.Children.Single(f => f.Name == name);

    [Fact]
    public async Task Workspace_reopens_with_its_tabs_the_one_in_front_and_its_mode()
    {
        var first = await OpenAsync();
        first.SelectProjectFile(ProjectFile(first, "main.c"));
        first.SelectProjectFile(ProjectFile(first, "notes.md"));
        // Bringing the first tab back to the front makes the restored front tab differ from the
        // last one opened.
        first.SelectFileTab(first.OpenTabs[0]);
        first.CurrentMode = AppMode.Developer;
        // Saved explicitly, so the next start reads both the tabs and the mode.
        await first.SaveOpenTabsAsync();

        // Kept so the test can query this start's store after closing a tab.
        var provider = Start();
        var second = await OpenAsync(provider);

        Assert.Equal(["main.c", "notes.md"], second.OpenTabs.Select(t => t.Title));
        Assert.Equal("main.c", second.SelectedTab?.Title);
        Assert.Equal("int main(void) { return 0; }\n", second.SelectedTab?.Content);
        Assert.Equal(AppMode.Developer, second.CurrentMode);

        // Closing a tab brings its neighbour to the front and is saved too.
        second.CloseTabCommand.Execute(second.SelectedTab);
        Assert.Equal("notes.md", Assert.Single(second.OpenTabs).Title);
        Assert.Same(second.OpenTabs[0], second.SelectedTab);
        var store = provider.GetRequiredService<IWorkspaceService>();
        // The closed tab is saved asynchronously, so the test waits until the store lists one tab
        // for this workspace.
        await UntilAsync(async () => (await store.GetOpenTabsAsync(second.Workspace!.Id)).Count == 1);
        Assert.Equal(["notes.md"], (await OpenAsync()).OpenTabs.Select(t => t.Title));
    }

    [Fact]
    public async Task Another_folder_opened_starts_from_its_own_build_dev_container_and_design()
    {
        var c = NewFolder("make-app");
        File.WriteAllText(Path.Combine(c, "Makefile"), "app:\n\tcc -o app main.c\n");
        File.WriteAllText(Path.Combine(c, "app"), "#!/bin/sh\n");
        // Marked executable so run detection can treat it as the app the Makefile builds.
        File.SetUnixFileMode(Path.Combine(c, "app"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
        Directory.CreateDirectory(Path.Combine(c, ".devcontainer"));
        File.WriteAllText(Path.Combine(c, ".devcontainer", "devcontainer.json"), """{ "name": "C", "image": "gcc" }""");
        var python = NewFolder("python-app");
        File.WriteAllText(Path.Combine(python, "main.py"), "print('hi')\n");
        // This project keeps its dev container file at the folder root, while the C project keeps
        // its file under .devcontainer; the test checks that both are picked up.
        File.WriteAllText(Path.Combine(python, ".devcontainer.json"), """{ "name": "Py", "image": "python" }""");
        var vm = await OpenAsync(Start(), c);
        vm.DetectRunProfileCommand.Execute(null);
        vm.ActiveMainView = MainViewMode.Containers;
        vm.HandleWidgetDrop("Button", null);
        await vm.SaveDesignCommand.ExecuteAsync(null);
        (vm.Problems, vm.References, vm.ReferencesStatusText) = ([new LspDiagnostic()], [new LspLocation()], "1 references");
        Assert.Equal((Path.Combine(c, "app"), "C"), (vm.RunTargetText, vm.DevContainer?.Name));

        // Reopened in the same view model, so every per-folder value must be reset rather than
        // rebuilt.
        await vm.InitializeWorkspaceAsync(python);
        // The Python project gets a profile with no build step, no run target, and its own dev
        // container name.
        Assert.Equal(("Python (no build step)", "Nothing to run", "Py"), (vm.BuildProfileText, vm.RunTargetText, vm.DevContainer?.Name));
        Assert.Empty(vm.CurrentDesign.Root.Children);
        Assert.Equal((0, 0, ""), (vm.Problems.Count, vm.References.Count, vm.ReferencesStatusText));
    }

    [Fact]
    public async Task File_tab_chosen_after_the_chat_tab_shows_its_file()
    {
        var viewModel = await OpenAsync();
        var tab = viewModel.OpenTab(Path.Combine(ShellFolder, "main.c"));
        // Selecting the chat tab hides the editor; choosing the file tab must bring the editor
        // pane back.
        viewModel.SelectChatTab();
        viewModel.SelectFileTab(tab);
        Assert.True(viewModel.IsEditorPaneVisible);

        viewModel.SelectChatTab();
        // Picking a file in the explorer also leaves the chat pane.
        viewModel.SelectProjectFile(ProjectFile(viewModel, "main.c"));
        Assert.False(viewModel.IsChatPaneVisible);
    }

    [Fact]
    public async Task Another_folder_opened_starts_a_new_conversation_and_the_last_one_stays_in_its_own_history()
    {
        // A stub AI provider answers the prompts, so sending completes without a real model.
        using var ai = new Lorlato.Stubs.AiProvider.AiProviderServer();
        var first = NewFolder("first");
        var vm = await ChatAsync(ai, first);
        vm.InputPrompt = "first folder";
        await vm.SendPromptCommand.ExecuteAsync(null);
        (vm.BuildOutput, vm.RunOutput) = (["built"], ["ran"]);
        vm.SetProjectSelection([new ProjectFileItem { Name = "main.c" }]);

        await vm.InitializeWorkspaceAsync(NewFolder("second"));
        Assert.Equal((0, "Chat", AgentActivity.Idle), (vm.ChatMessages.Count, vm.ChatTabTitle, vm.CurrentActivity));
        Assert.Equal((0, 0, "No selection"), (vm.BuildOutput.Count, vm.RunOutput.Count, vm.ProjectSelectionLabel));
        vm.InputPrompt = "second folder";
        await vm.SendPromptCommand.ExecuteAsync(null);
        // The history holds only this folder's conversation, titled by its first prompt.
        Assert.Equal(["second folder"], vm.ConversationHistory.Select(c => c.Title));

        await vm.InitializeWorkspaceAsync(first);
        // Going back to the first folder shows its own conversation, not the second one.
        Assert.Equal(["first folder"], vm.ConversationHistory.Select(c => c.Title));
    }

    [Fact]
    public async Task Switching_views_moves_every_flag_and_notifies_it()
    {
        var viewModel = await OpenAsync();
        var raised = new List<string?>();
        // Every property-change name is recorded, so the test can check that the flags the view
        // binds to were notified.
        viewModel.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        viewModel.SwitchToMcp();
        Assert.True(viewModel.IsMcpViewActive);
        Assert.False(viewModel.IsEditorAndChatViewActive);
        Assert.Contains(nameof(WorkspaceViewModel.IsEditorAndChatViewActive), raised);

        viewModel.SwitchViewCommand.Execute(nameof(MainViewMode.SubAgentPipeline));
        Assert.True(viewModel.IsDagPipelineViewActive);
        Assert.False(viewModel.IsMcpViewActive);
        Assert.Contains(nameof(WorkspaceViewModel.IsDagPipelineViewActive), raised);

        // All public IsXxxViewActive flags except the preview one are gathered by reflection, so a
        // newly added flag is checked too.
        var flags = typeof(WorkspaceViewModel).GetProperties()
            .Where(p => p.Name.StartsWith("Is") && p.Name.EndsWith("ViewActive") && p.Name != nameof(WorkspaceViewModel.IsPreviewViewActive));
        foreach (var view in Enum.GetValues<MainViewMode>().Where(v => v != MainViewMode.Server))
        {
            viewModel.ActiveMainView = view;
            // For each view except Server, exactly one of the gathered flags is true.
            Assert.Single(flags, p => (bool)p.GetValue(viewModel)!);
        }

        // A hidden nav section stays hidden after a restart; Settings cannot be hidden.
        viewModel.ToggleNavSection(NavSection.Git);
        // The Settings toggle is ignored, so Settings stays visible.
        viewModel.ToggleNavSection(NavSection.Settings);
        Assert.False(viewModel.NavSectionVisible[nameof(NavSection.Git)]);
        Assert.True(viewModel.NavSectionVisible[nameof(NavSection.Settings)]);
        await viewModel.PersistNavStripStateAsync();
        // A fresh start reads the saved strip state and keeps Git hidden.
        Assert.False((await OpenAsync()).IsNavSectionEnabled(NavSection.Git));
    }

    [Fact]
    public async Task Zoom_stops_at_its_bounds_and_scales_the_fonts()
    {
        var viewModel = await OpenAsync();
        // Thirty steps are more than needed to reach the maximum; every further step leaves the
        // level unchanged.
        for (var i = 0; i < 30; i++) viewModel.ZoomInCommand.Execute(null);
        Assert.Equal(FontScale.MaxZoom, viewModel.ZoomLevel);
        Assert.False(viewModel.CanZoomIn);
        // At maximum zoom, the editor font is exactly twice its base size.
        Assert.Equal(viewModel.BaseEditorFontSize * 2, viewModel.EditorFontSize);

        for (var i = 0; i < 30; i++) viewModel.ZoomOutCommand.Execute(null);
        Assert.Equal(FontScale.MinZoom, viewModel.ZoomLevel);
        Assert.False(viewModel.CanZoomOut);

        viewModel.ResetZoomCommand.Execute(null);
        Assert.Equal(FontScale.DefaultZoom, viewModel.ZoomLevel);
        // The default level lies strictly between the bounds, so both directions are enabled
        // again.
        Assert.True(viewModel.CanZoomIn && viewModel.CanZoomOut);
    }

    [Fact]
    public async Task Theme_and_fonts_are_saved_as_the_appearance_the_program_reads_at_start()
    {
        var provider = Start();
        var viewModel = await OpenAsync(provider);
        // The lowercase name still selects Nord, so theme names are matched regardless of case.
        // The unknown name that follows leaves Nord in place.
        viewModel.SwitchThemeCommand.Execute("nord");
        viewModel.SwitchThemeCommand.Execute("No such theme");
        // The last listed code font is chosen, so the saved value can be compared with what was
        // picked.
        viewModel.CodeFontName = Lorlato.App.Themes.AppFontManager.CodeFontNames[^1];
        viewModel.PersistAppearance();

        // Read from the same start's store that PersistAppearance wrote to.
        var json = await provider.GetRequiredService<IWorkspaceService>().LoadAppSettingAsync(AppearanceSettings.SettingKey);
        var saved = JsonSerializer.Deserialize<AppearanceSettings>(json!)!;
        Assert.Equal("Nord", saved.Theme);
        Assert.Equal(viewModel.CodeFontName, saved.CodeFont);

        // A new start applies the saved appearance: a dark Nord theme and the chosen code font.
        var reopened = await OpenAsync();
        Assert.Equal("Nord", reopened.CurrentThemeName);
        Assert.False(reopened.IsLightThemeSelected);
        Assert.Equal(viewModel.CodeFontName, reopened.CodeFontName);
    }

    [Fact]
    public async Task Settings_theme_box_lists_every_theme_and_shows_the_one_in_use()
    {
        var viewModel = await OpenAsync();
        var session = HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
        var (count, selected) = await session.Dispatch(() =>
        {
            viewModel.SwitchThemeCommand.Execute("Nord");
            // The window is never shown; the combo box takes its items and selection from the
            // DataContext binding alone.
            var box = new SettingsWindow { DataContext = viewModel }.FindControl<ComboBox>("ThemeComboBox")!;
            return (box.ItemCount, (box.SelectedItem as ComboBoxItem)?.Content);
        }, CancellationToken.None);

        Assert.Equal(Lorlato.App.Themes.ThemeManager.AvailableThemes.Length, count);
        // The selected item is labelled with both the theme name and its light or dark kind.
        Assert.Equal("Nord (Dark)", selected);
    }

    [Fact]
    public async Task Each_listed_theme_shows_colours_of_its_own()
    {
        var viewModel = await OpenAsync();
        var session = HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
        var shown = await session.Dispatch(() => Lorlato.App.Themes.ThemeManager.AvailableThemes.Select(theme =>
        {
            viewModel.SwitchThemeCommand.Execute(theme);
            Avalonia.Application.Current!.TryGetResource("LorlatoBgDeep", null, out var background);
            Avalonia.Application.Current!.TryGetResource("LorlatoCyan", null, out var accent);
            // A missing resource formats as empty, so a theme defining neither colour gives " ",
            // which the Trim check drops.
            return $"{background} {accent}";
        }).Distinct().Count(pair => pair.Trim().Length > 0), CancellationToken.None);

        // Every theme must give a distinct, non-empty background and accent pair; two themes with
        // equal colours would lower the count.
        Assert.Equal(Lorlato.App.Themes.ThemeManager.AvailableThemes.Length, shown);
    }

    [Fact]
    public async Task Status_bar_chip_names_the_provider_in_use()
    {
        var viewModel = await OpenAsync();
        var session = HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
        var (before, after) = await session.Dispatch(async () =>
        {
            var window = new WorkspaceWindow { DataContext = viewModel };
            window.Show();
            var chip = window.FindControl<TextBlock>("ProviderChipText")!;
            var first = chip.Text;
            viewModel.ActiveProviderName = "Local";
            // The chip updates through its binding, so the test waits for its text to change from
            // the first value.
            await WaitUntil(() => chip.Text != first);
            window.Close();
            return (first, chip.Text);
        }, CancellationToken.None);

        // Before any provider is set, the chip reads "Disconnected"; afterwards it names the
        // provider that was set.
        Assert.Equal(("Lorlato + Disconnected", "Lorlato + Local"), (before, after));
    }

    [Fact]
    public async Task Edited_tab_is_saved_to_disk_after_enough_edits_or_by_the_timer()
    {
        var viewModel = await OpenAsync();
        var path = Path.Combine(ShellFolder, "main.c");
        var tab = viewModel.OpenTab(path);

        // The editor writes the text back and marks the tab, then tells the view model.
        tab.Content = "int main(void) { return 1; }\n";
        tab.IsDirty = true;
        viewModel.RegisterEditorChange();
        // A single registered edit stays below the threshold, so the file on disk still holds the
        // old text.
        Assert.Equal("int main(void) { return 0; }\n", File.ReadAllText(path));

        // The scheduled save writes every dirty tab, whatever the edit count, and clears its dirty
        // mark.
        await viewModel.AutoSaveByScheduleAsync();
        Assert.Equal("int main(void) { return 1; }\n", File.ReadAllText(path));
        Assert.False(tab.IsDirty);

        tab.Content = "// edited\n";
        tab.IsDirty = true;
        // Reaching the threshold starts a save without the timer, and the save finishes
        // asynchronously.
        for (var i = 0; i < WorkspaceViewModel.AutoSaveEditThreshold; i++) viewModel.RegisterEditorChange();
        await WaitUntil(() => !tab.IsDirty);
        Assert.Equal("// edited\n", File.ReadAllText(path));
    }

    [Fact]
    public async Task Explorer_selection_opens_goes_into_the_AI_context_and_a_markup_file_opens_as_a_design()
    {
        File.WriteAllText(Path.Combine(ShellFolder, "form.axaml"),
            "<UserControl xmlns=\"https://github.com/avaloniaui\"><StackPanel><TextBox Text=\"hi\" /></StackPanel></UserControl>");
        var viewModel = await OpenAsync();
        viewModel.SetProjectSelection([ProjectFile(viewModel, "main.c"), ProjectFile(viewModel, "form.axaml")]);

        viewModel.OpenSelectedProjectFilesCommand.Execute(null);
        // Tabs open in the order the files were selected.
        Assert.Equal(["main.c", "form.axaml"], viewModel.OpenTabs.Select(t => Path.GetFileName(t.FilePath)));
        viewModel.AddSelectionToContextCommand.Execute(null);
        // Both selected files are added to the AI context, and removing the selection takes both
        // out again.
        Assert.Equal(2, viewModel.IncludedContextFiles.Count);
        viewModel.RemoveSelectionFromContextCommand.Execute(null);
        Assert.Empty(viewModel.IncludedContextFiles);

        viewModel.SetProjectSelection([ProjectFile(viewModel, "form.axaml")]);
        // The markup file is parsed into the design, and the view switches to Design with the
        // StackPanel's TextBox as the root's only child.
        viewModel.OpenSelectedInDesignViewCommand.Execute(null);
        Assert.Equal(MainViewMode.Design, viewModel.ActiveMainView);
        Assert.Equal("TextBox", Assert.Single(viewModel.CurrentDesign.Root.Children).Type);

        // A file no designer reads is reported and the design stays.
        viewModel.SetProjectSelection([ProjectFile(viewModel, "notes.md")]);
        viewModel.OpenSelectedInDesignViewCommand.Execute(null);
        Assert.StartsWith("notes.md holds no design", viewModel.DesignStatusText);
        // The earlier design stays loaded when the chosen file cannot be read as a design.
        Assert.Equal("TextBox", Assert.Single(viewModel.CurrentDesign.Root.Children).Type);
    }

    [Fact]
    public async Task Palette_finds_an_item_by_its_letters_and_runs_it()
    {
        var viewModel = await OpenAsync();
        viewModel.ToggleCommandPalette();
        Assert.True(viewModel.IsCommandPaletteOpen);
        Assert.NotEmpty(viewModel.PaletteItems);

        viewModel.CommandPaletteQuery = "zoom in";
        // The query matches regardless of case, and the top match becomes the selection without
        // any key press.
        Assert.Equal("Zoom in", viewModel.PaletteItems[0].Title);
        Assert.Same(viewModel.PaletteItems[0], viewModel.SelectedCommandPaletteItem);

        await viewModel.ExecuteSelectedPaletteItemCommand.ExecuteAsync(null);
        Assert.False(viewModel.IsCommandPaletteOpen);
        // Running the item closes the palette and zooms in one step from the default.
        Assert.Equal(FontScale.DefaultZoom + FontScale.ZoomStep, viewModel.ZoomLevel);

        viewModel.ToggleCommandPalette();
        // Up from the first row wraps to the last.
        viewModel.SelectPreviousPaletteItemCommand.Execute(null);
        Assert.Same(viewModel.PaletteItems[^1], viewModel.SelectedCommandPaletteItem);
        viewModel.CommandPaletteQuery = "Show Usage";
        await viewModel.ExecuteSelectedPaletteItemCommand.ExecuteAsync(null);
        Assert.True(viewModel.IsUsageViewActive);
    }

    [Fact]
    public async Task Palette_show_server_opens_settings_at_the_paired_servers()
    {
        using var server = new Lorlato.Stubs.SessionServer.SessionServerStandIn("secret");
        var viewModel = await OpenAsync();
        // Pairing happens before the window exists, so the settings window lists a server that is
        // already paired.
        viewModel.NewServerUrl = server.PairingLink("lab");
        await viewModel.PairServerCommand.ExecuteAsync(null);
        var session = HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
        var listed = await session.Dispatch(async () =>
        {
            var window = new WorkspaceWindow { DataContext = viewModel };
            window.Show();
            viewModel.CommandPaletteQuery = "Show Server";
            await viewModel.ExecuteSelectedPaletteItemCommand.ExecuteAsync(null);
            // Runs the pending UI jobs, so the settings window opened by the command is already
            // owned by the workspace window.
            Avalonia.Threading.Dispatcher.UIThread.RunJobs();
            var settings = window.OwnedWindows.OfType<SettingsWindow>().Single();
            // Counts the text blocks in the settings window that show the paired server's base
            // URL.
            var urls = settings.GetVisualDescendants().OfType<TextBlock>().Count(t => t.Text == server.BaseUrl);
            settings.Close();
            window.Close();
            return urls;
        }, CancellationToken.None);

        // The server appears once in the settings window, and the main view stays on EditorAndChat
        // because Settings opens in its own window.
        Assert.Equal((1, MainViewMode.EditorAndChat), (listed, viewModel.ActiveMainView));
    }
}
