/*
 * Drives the workspace view model from the production container through design editing, fallback
 * routing config, prompt recall, git status, the terminal and the SQLite browser. xUnit makes a
 * new instance for each test, so each test gets its own temp root. The constructor points
 * XDG_CONFIG_HOME into that root before building the container, so settings written during the
 * test land under it. Dispose takes down this container and every one created by Start in the
 * shell half of the class, then puts the variable back. The collection attribute shares
 * ProgramStartTests' collection, so xUnit never runs these tests in parallel with those.
 */
using System.Diagnostics;
using Avalonia.Controls;
using Lorlato.App.ViewModels;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// The features behind the workspace window, through the view model the production container
/// builds (its settings under a throwaway config folder).
/// </summary>
[Collection(nameof(ProgramStartTests))]
public sealed partial class WorkspaceFeatureTests : IDisposable
{
    /// <summary>
    /// Per-test scratch root holding the config folder, git repos, the SQLite file and the shell
    /// project.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("lorlato-features-").FullName;
    /// <summary>
    /// Kept so Dispose can restore the caller's value; a null here makes the restore remove the
    /// variable again.
    /// </summary>
    private readonly string? _savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly ServiceProvider _provider;

    public WorkspaceFeatureTests()
    {
        // Set before any service is built or resolved, so everything the container reads or writes
        // as settings goes under this test's root.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_root, "config"));
        var services = new ServiceCollection();
        Lorlato.App.App.ConfigureServicesForTesting(services);
        _provider = services.BuildServiceProvider();
    }

    public void Dispose()
    {
        // DisposeAsync is blocked on because Dispose is synchronous; disposing a ServiceProvider
        // synchronously throws when a resolved service implements only IAsyncDisposable.
        _provider.DisposeAsync().AsTask().GetAwaiter().GetResult();
        foreach (var started in _startedProviders) started.DisposeAsync().AsTask().GetAwaiter().GetResult();
        // Restored last, after every container built over the temp config is gone.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _savedConfigHome);
    }

    /// <summary>
    /// The fallback test treats each call as a separate view model, all sharing this container's
    /// settings store.
    /// </summary>
    private WorkspaceViewModel NewViewModel() => _provider.GetRequiredService<WorkspaceViewModel>();

    private string NewFolder(string name) => Directory.CreateDirectory(Path.Combine(_root, name)).FullName;

    /// <summary>
    /// The name and email are passed with -c, ahead of the subcommand as git requires, so git
    /// commands work without any user-level git config.
    /// </summary>
    private static void Git(string dir, params string[] args)
    {
        var start = new ProcessStartInfo("git") { WorkingDirectory = dir };
        foreach (var a in new[] { "-c", "user.name=t", "-c", "user.email=t@t" }.Concat(args)) start.ArgumentList.Add(a);
        using var p = Process.Start(start)!;
        // Blocks until git finishes, so the repo state exists before the next step reads it.
        p.WaitForExit();
    }

    [Fact]
    public void Dropped_widget_takes_a_property_edit_that_undoes_and_shows_in_the_preview()
    {
        var vm = NewViewModel();
        // A drop with a null second argument puts the widget under the design root, and the new
        // node becomes the selection.
        vm.HandleWidgetDrop("Button", null);
        var button = Assert.Single(vm.CurrentDesign.Root.Children);
        Assert.Same(button, vm.SelectedDesignNode);
        Assert.Contains(vm.DesignPropertyRows, r => r.Key == "Text");

        vm.ApplyDesignProperty("Text", "Send");
        Assert.Equal("Send", button.GetProperty("Text"));
        Assert.Contains("Send", vm.DesignPreviewCode);

        // A palette colour lands on the row it was opened for.
        var row = new DesignPropertyRow { Key = "Background", IsColor = true, Value = "#336699" };
        vm.ShowPaletteFor(row);
        // Index 1 is any palette entry; the assertion only needs the stored value to match that
        // entry's hex.
        vm.ApplyDesignPaletteColour(vm.DesignPalette.Colours[1], row);
        Assert.Equal(vm.DesignPalette.Colours[1].Hex, button.GetProperty("Background"));
        // Another node selected, the palette closes with the selection.
        vm.SelectDesignNode(vm.CurrentDesign.Root);
        Assert.False(vm.HasSelectedDesignColourRow);

        // The editor comes from the same container as the view model, so it holds that design's
        // undo history. The first Undo reverts the Background colour and the second reverts the
        // Text edit.
        var editor = _provider.GetRequiredService<IDesignTreeEditor>();
        Assert.True(editor.Undo(vm.CurrentDesign));
        Assert.True(editor.Undo(vm.CurrentDesign));
        // After both undos the text is back to "Button", the value a fresh Button drop carries.
        Assert.Equal("Button", button.GetProperty("Text"));

        // An unknown widget type adds nothing.
        vm.HandleWidgetDrop("NoSuchWidget", null);
        Assert.Single(vm.CurrentDesign.Root.Children);
    }

    [Fact]
    public async Task Fallback_config_exported_and_imported_into_a_new_view_model_is_saved_for_the_next_start()
    {
        var vm = NewViewModel();
        // Tiers are added out of order, tier 2 first, to show the import orders them by
        // TierNumber.
        vm.FallbackTiers.Add(new FallbackTierItem { TierNumber = 2, ProviderName = "Local", Model = "small", BaseUrl = "http://127.0.0.1:11434/v1" });
        vm.FallbackTiers.Add(new FallbackTierItem { TierNumber = 1, ProviderName = "Cloud", Model = "large", IsEnabled = false });
        // The preset sets the router profile and a retry limit of 5, both of which must travel
        // through the exported JSON.
        vm.ApplyRouterPreset(new WorkspaceViewModel.RouterPreset("Careful", (int)AiRouterProfile.LocalGpuOnly, 5));
        var json = vm.ExportFallbackConfigJson();

        var other = NewViewModel();
        other.ImportFallbackConfigJson(json);
        Assert.Equal(5, other.FallbackMaxRetries);
        // Sorted by tier number: Cloud (tier 1) comes before Local (tier 2), even though Local was
        // added first.
        Assert.Equal(["Cloud", "Local"], other.FallbackTiers.Select(t => t.ProviderName));
        Assert.False(other.FallbackTiers[0].IsEnabled);

        other.ApplyFallbackPreset(new WorkspaceViewModel.FallbackPreset("disabled", "Disabled", string.Empty));
        Assert.All(other.FallbackTiers, t => Assert.False(t.IsEnabled));
        // Malformed input surfaces as a JsonException from the import.
        Assert.Throws<System.Text.Json.JsonException>(() => other.ImportFallbackConfigJson("not json"));

        // The import was saved: a fresh view model on the local-only profile picks the local tier from it.
        using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
        {
            while (await _provider.GetRequiredService<IWorkspaceService>().LoadAppSettingAsync("fallback-config") is null) await Task.Delay(50, timeout.Token);
        }
        var third = NewViewModel();
        third.SelectedRouterProfile = AiRouterProfile.LocalGpuOnly;
        // With the local-only profile, the active provider and model are taken from the saved
        // config's Local tier.
        await third.InitializeActiveModelAsync();
        Assert.Equal(("Local", "small"), (third.ActiveProviderName, third.ActiveModelName));
    }

    [Fact]
    public void Prompts_are_recalled_newest_first_and_the_draft_comes_back()
    {
        var vm = NewViewModel();
        vm.RememberPrompt("first");
        vm.RememberPrompt("second");
        // The unsent draft is not added to the history; it is held so recall can return to it.
        vm.InputPrompt = "draft";

        Assert.Equal("second", vm.RecallPreviousPrompt());
        Assert.Equal("first", vm.RecallPreviousPrompt());
        // Past the oldest prompt, recall gives null and stays on "first", so the next forward step
        // yields "second" and then the draft.
        Assert.Null(vm.RecallPreviousPrompt());
        Assert.Equal("second", vm.RecallNextPrompt());
        Assert.Equal("draft", vm.RecallNextPrompt());
    }

    [Fact]
    public async Task Source_control_from_the_View_menu_lists_the_staged_and_unstaged_files_of_the_open_workspace()
    {
        var folder = NewFolder("repo");
        // The branch is named trunk so CurrentBranch can be checked against a known name. a.txt
        // gets staged, and b.txt stays untracked.
        Git(folder, "init", "-q", "-b", "trunk");
        File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
        File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
        Git(folder, "add", "a.txt");

        var vm = NewViewModel();
        await vm.InitializeWorkspaceAsync(folder);
        vm.SwitchViewCommand.Execute("SourceControl");
        // The status list fills asynchronously after the view switch, so the test spins for up to
        // 10 s until the untracked b.txt shows as unstaged.
        Assert.True(SpinWait.SpinUntil(() => vm.UnstagedChanges.Any(c => c.FileName == "b.txt"), TimeSpan.FromSeconds(10)));
        Assert.Equal("trunk", vm.CurrentBranch);
        Assert.Contains(vm.StagedChanges, c => c.FileName == "a.txt");
    }

    [Fact]
    public async Task Terminal_line_sent_before_the_shell_starts_runs_in_it_once_the_terminal_view_shows()
    {
        var folder = NewFolder("terminal");
        File.WriteAllText(Path.Combine(folder, "marker.txt"), "");

        // The session is left running: stopping its UI thread hangs the test host.
        var session = Avalonia.Headless.HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
        var printed = await session.Dispatch(async () =>
        {
            // Resolved from the container the headless app built, not from this test's _provider.
            var vm = Lorlato.App.App.Services.GetRequiredService<WorkspaceViewModel>();
            var window = new Lorlato.App.Views.WorkspaceWindow { DataContext = vm };
            window.Show();
            await vm.InitializeWorkspaceAsync(folder);
            var output = new System.Text.StringBuilder();
            // Subscribing before the view switch captures everything the shell prints from its
            // start.
            window.FindControl<Iciclecreek.Terminal.TerminalControl>("ShellTerminal")!.OutputReceived += (_, e) => output.Append(e.Output);

            // The terminal starts its shell when its view first shows; the line waits for it.
            vm.TerminalInput = "ls";
            await vm.SendTerminalInputCommand.ExecuteAsync(null);
            // An emptied input box shows the line was accepted and queued while no shell was
            // running yet.
            Assert.True(string.IsNullOrEmpty(vm.TerminalInput));
            vm.SwitchViewCommand.Execute("Terminal");
            // Polls every 100 ms, at most 300 times (about 30 s), until the queued ls has listed
            // marker.txt.
            for (var wait = 0; wait < 300 && !output.ToString().Contains("marker.txt"); wait++) await Task.Delay(100);
            window.Close();
            return output.ToString();
        }, CancellationToken.None);

        Assert.Contains("marker.txt", printed);
    }

    [Fact]
    public async Task Saved_sqlite_connection_lists_its_tables_and_runs_a_query()
    {
        var file = Path.Combine(_root, "shop.db");
        var profile = new DatabaseConnectionProfile { Name = "shop", Engine = DatabaseEngine.Sqlite, FilePath = file };
        // The database is created and the connection disposed before the view model opens the same
        // file.
        await using (var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={file}"))
        {
            await connection.OpenAsync();
            using var create = connection.CreateCommand();
            create.CommandText = "CREATE TABLE items (id INTEGER PRIMARY KEY, name TEXT); INSERT INTO items (name) VALUES ('pen'), ('ink');";
            await create.ExecuteNonQueryAsync();
        }
        // The profile is stored as a JSON array of file entries under the browser's own setting
        // key, which is where ReloadConnections reads it.
        await _provider.GetRequiredService<IWorkspaceService>().SaveAppSettingAsync(DatabaseBrowserViewModel.ConnectionsSettingKey,
            System.Text.Json.JsonSerializer.Serialize(new[] { DatabaseConnectionFileEntry.FromProfile(profile) }));

        var databases = NewViewModel().Databases;
        await databases.ReloadConnectionsCommand.ExecuteAsync(null);
        await databases.OpenConnectionCommand.ExecuteAsync(Assert.Single(databases.Connections, c => c.Name == "shop"));
        var items = Assert.Single(databases.Tables, t => t.TableName == "items");
        // Column nodes under a table carry their schema; id is declared INTEGER PRIMARY KEY, so it
        // is reported as the primary key.
        Assert.Contains(items.Children, c => c.Column!.Name == "id" && c.Column.IsPrimaryKey);

        databases.QueryText = "SELECT name FROM items ORDER BY name";
        await databases.RunQueryCommand.ExecuteAsync(null);
        // ORDER BY name puts "ink" before "pen", and the first cell of each grid row holds that
        // name.
        Assert.Equal(["ink", "pen"], databases.Grid.Rows.Select(r => r.Cells[0].Text));

        databases.QueryText = "SELECT * FROM missing";
        await databases.RunQueryCommand.ExecuteAsync(null);
        // A failing query is reported through Grid.Error, which carries SQLite's "no such table"
        // text, rather than thrown.
        Assert.Contains("no such table", databases.Grid.Error);
    }
}
