/*
 * Tests drive WorkspaceViewModel commands for catalogue marketplace items, Open VSX extensions,
 * folder plugins, MCP servers and the UI designer, and check the results through the view model
 * and the services in the same container. Many tests call Start() again and open a new view model
 * to show that an install, removal or saved design is read back from storage. The Open VSX test
 * points two process-wide environment variables at a fresh data folder and a local registry. It
 * restores them in a finally block, so later tests in the same process do not see them.
 */
using Lorlato.App.ViewModels;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Lsp;
using Lorlato.Stubs.AiProvider;
using Lorlato.Tests.Infrastructure.Marketplace;
using Lorlato.Tests.Infrastructure.McpAndPlugins;
using Microsoft.Extensions.DependencyInjection;
using OpenVsxStandIn;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>
/// The marketplace, Open VSX, plugin, MCP and designer commands on the same fixture; a restart is
/// a fresh container over the same config and data folders.
/// </summary>
public sealed partial class WorkspaceFeatureTests
{
    [Fact]
    public async Task Catalogue_skill_installed_gives_its_directive_to_the_next_prompt()
    {
        using var ai = new AiProviderServer();
        var vm = await ChatAsync(ai, NewFolder("skill"));
        // The security skill from the built-in catalogue is looked up by its id.
        var skill = vm.MarketplaceItems.Single(i => i.Id == "skill-security");

        // A single toggle both installs the skill and enables it in the prompt, as the tuple
        // assertion below shows.
        vm.ToggleMarketplaceItemInstallCommand.Execute(skill);
        Assert.Equal((true, true), (skill.IsInstalled, skill.IsEnabledInPrompt));
        vm.InputPrompt = "check it";
        await vm.SendPromptCommand.ExecuteAsync(null);

        // The directive must appear in the content of the first message of the only request the AI
        // server received, which means it was placed into the outgoing prompt.
        Assert.Contains(skill.PromptDirective, Assert.Single(ai.Requests)["messages"]![0]!["content"]!.GetValue<string>());
    }

    [Fact]
    public void Compactor_item_set_primary_becomes_the_compactor()
    {
        var vm = NewViewModel();
        // Making the gitingest catalogue item primary switches the view model's compactor type. No
        // prompt is needed to show this.
        vm.SetPrimaryCompactorCommand.Execute(vm.MarketplaceItems.Single(i => i.Id == "gitingest"));
        Assert.Equal(CompactorType.Gitingest, vm.SelectedCompactorType);
    }

    [Fact]
    public async Task Open_vsx_extension_installed_serves_its_language_snippets_and_mcp_server_after_a_restart_and_uninstalls()
    {
        var registryFolder = NewFolder("vsix");
        // The package is written into the folder the local registry serves, so a search can find
        // it and the install can download it.
        MarketplaceTests.WriteVsix(Path.Combine(registryFolder, "acme.yaml-tools-1.2.0.vsix"), MarketplaceTests.YamlTools);
        using var registry = new OpenVsxServer(registryFolder, MarketplaceTests.FreePort());
        registry.Start();
        // Both variables are saved before they are changed because they are process-wide. The
        // finally block puts back the earlier values, including null.
        var saved = (Environment.GetEnvironmentVariable("XDG_DATA_HOME"), Environment.GetEnvironmentVariable("LORLATO_OPENVSX_API"));
        // The data home points at a fresh folder, so the extension is installed there and a later
        // Start() finds only this install.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", NewFolder("vsx-data"));
        Environment.SetEnvironmentVariable("LORLATO_OPENVSX_API", registry.ApiBaseUrl);
        try
        {
            var vm = await OpenAsync(Start(), NewFolder("vsx"));
            vm.ExternalMarketplaceQuery = "yaml";
            vm.ExternalMarketplaceSupportedOnly = true;
            await vm.SearchExternalMarketplaceCommand.ExecuteAsync(null);
            // The search returns exactly one hit, and toggling it installs it.
            await vm.ToggleExternalMarketplaceInstallCommand.ExecuteAsync(Assert.Single(vm.ExternalMarketplaceItems));

            // A new container reads the installed extension from the data folder. It registers the
            // extension's language server, MCP server and snippets.
            var restart = Start();
            var restarted = await OpenAsync(restart, NewFolder("vsx"));
            var installed = Assert.Single(restarted.ExternalMarketplaceItems);
            Assert.True(installed.IsInstalled);
            // The extension's language server is registered for .yml files under the name the
            // extension declares.
            Assert.Equal("YAML Tools (yaml)", restart.GetRequiredService<LspServerRegistry>().FindForFile("a.yml")?.Name);
            var card = Assert.Single(restarted.McpServers);
            Assert.Equal(("yaml", "yaml-mcp --stdio"), (card.ServerName, card.CommandOrEndpoint));
            // Its snippet is offered for a YAML file, though its language server cannot start here.
            var tab = new EditorTab { FilePath = Path.Combine(NewFolder("vsx"), "a.yml"), Content = "k", CaretLine = 1, CaretColumn = 2 };
            restarted.OpenTabs.Add(tab);
            restarted.SelectedTab = tab;
            await restarted.RequestCompletionsCommand.ExecuteAsync(null);
            var snippet = Assert.Single(restarted.CompletionItems);
            Assert.Equal(("kv", "A key and its value", "${1:key}: ${2:[${3:value}]} # $1 ${4|fast,slow|}"), (snippet.Label, snippet.Detail, snippet.Documentation));
            // Accepting expands the snippet body: each placeholder takes its default, $1 repeats
            // "key", and the choice takes its first option "fast". The result is "key: [value] #
            // key fast", and the tab is marked dirty.
            restarted.AcceptCompletionCommand.Execute(snippet);
            Assert.Equal(("key: [value] # key fast", true), (tab.Content, tab.IsDirty));

            // Connected, and saved with a server installed beside it, it is disconnected and stays gone after a restart.
            var bridge = restart.GetRequiredService<IMcpServerBridge>();
            // A live server named "yaml" is registered and connected. Uninstalling must then
            // disconnect it and drop its "yaml."-prefixed tools.
            bridge.RegisterServer(new McpServerDefinition { Name = "yaml", Command = "python3", Arguments = [McpAndPluginTests.Script(McpAndPluginTests.McpServer)] });
            await bridge.ConnectServerAsync("yaml");
            restarted.SelectMcpServerCommand.Execute(card);
            // A seed server is installed beside it, so the check can show that only the
            // extension's card is removed.
            restarted.InstallMcpFromMarketCommand.Execute(McpMarketSeed.SeedEntries()[0]);
            await restarted.ToggleExternalMarketplaceInstallCommand.ExecuteAsync(installed);
            // The uninstall also clears the selected MCP server, which pointed at the removed
            // card.
            Assert.Equal((false, null), (installed.IsInstalled, restarted.SelectedMcpServer));
            Assert.Equal(McpMarketSeed.SeedEntries()[0].Name, Assert.Single(restarted.McpServers).ServerName);
            Assert.Empty(bridge.GetRegisteredTools().Where(t => t.Name.StartsWith("yaml.")));
            Assert.Null(restart.GetRequiredService<LspServerRegistry>().FindForFile("a.yml"));
            // A third container shows that the removal itself was saved.
            var third = await OpenAsync(Start(), NewFolder("vsx"));
            Assert.Empty(third.ExternalMarketplaceItems);
            Assert.Equal(McpMarketSeed.SeedEntries()[0].Name, Assert.Single(third.McpServers).ServerName);
        }
        finally
        {
            // Restored in finally so a failed assertion cannot leave the variables pointing at
            // this test's folders.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved.Item1);
            Environment.SetEnvironmentVariable("LORLATO_OPENVSX_API", saved.Item2);
        }
    }

    [Fact]
    public async Task Plugin_of_the_plugin_folder_is_started_and_stopped()
    {
        // The plugin lives in plugins/shout. Its parent folder is what gets registered as a plugin
        // directory.
        var plugin = NewFolder(Path.Combine("plugins", "shout"));
        // The $$ raw string keeps single braces as JSON, and {{...}} interpolates the path of the
        // test MCP script.
        File.WriteAllText(Path.Combine(plugin, "plugin.json"),
            $$"""{ "id": "shout", "name": "Shout", "entryPointExecutable": "python3", "arguments": "{{McpAndPluginTests.Script(McpAndPluginTests.McpServer)}}" }""");
        var provider = Start();
        // The installation config is saved before the workspace opens, so initialization already
        // lists the plugin.
        await provider.GetRequiredService<ILorlatoProjectStore>().SaveInstallationConfigAsync(new LorlatoInstallationConfig { PluginDirectories = [Path.GetDirectoryName(plugin)!] });
        var vm = await OpenAsync(provider, NewFolder("plugged"));
        var row = Assert.Single(vm.LocalPlugins);

        // The first toggle starts the plugin process, and the second toggle stops it.
        await vm.ToggleLocalPluginCommand.ExecuteAsync(row);
        Assert.Equal("shout", Assert.Single(provider.GetRequiredService<IPluginHost>().GetActivePlugins()).Id);
        await vm.ToggleLocalPluginCommand.ExecuteAsync(row);
        Assert.Equal(("Stopped", 0), (row.StatusText, provider.GetRequiredService<IPluginHost>().GetActivePlugins().Count));
    }

    [Fact]
    public async Task Mcp_server_without_a_command_is_refused_and_an_installed_one_is_listed_after_a_restart()
    {
        var provider = Start();
        var vm = await OpenAsync(provider, NewFolder("mcp"));
        // A name without a command is refused, so no card is added.
        vm.NewMcpName = "empty";
        vm.InstallCustomMcpServerCommand.Execute(null);
        Assert.Empty(vm.McpServers);

        vm.InstallMcpFromMarketCommand.Execute(McpMarketSeed.SeedEntries()[0]);
        // The install is saved in the background, so the loop polls the stored "mcp-servers"
        // setting. After 30 seconds the token cancels Task.Delay, which throws and fails the test
        // instead of hanging.
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        while (await provider.GetRequiredService<IWorkspaceService>().LoadAppSettingAsync("mcp-servers") is null) await Task.Delay(50, timeout.Token);
        Assert.Equal(McpMarketSeed.SeedEntries()[0].Name, Assert.Single((await OpenAsync(Start(), NewFolder("mcp"))).McpServers).ServerName);
    }

    [Fact]
    public void Palette_widget_is_added_into_the_selected_container_and_its_layer_selects_it()
    {
        var vm = NewViewModel();
        // Dropping a Border with no target selects the new node, and the next add goes into it.
        vm.HandleWidgetDrop("Border", null);
        var border = vm.SelectedDesignNode!;

        // The Button goes into the selected Border, not into Root. The layer list shows the
        // nesting depth-first.
        vm.AddWidgetToDesignCommand.Execute(vm.FilteredWidgets.Single(w => w.Type == "Button"));
        var button = Assert.Single(border.Children);
        Assert.Equal(["Root", "Border", "Button"], vm.DesignLayers.Select(l => l.Name));

        // Layer 1 is the Border. Selecting it moves the selection flag off the Button.
        vm.SelectDesignLayerCommand.Execute(vm.DesignLayers[1]);
        Assert.Same(border, vm.SelectedDesignNode);
        Assert.Equal((true, false), (border.IsSelected, button.IsSelected));
    }

    [Fact]
    public async Task Design_edit_is_undone_and_redone_and_the_saved_design_reopens_after_a_restart()
    {
        var folder = NewFolder("designed");
        var vm = await OpenAsync(Start(), folder);
        vm.HandleWidgetDrop("Button", null);
        // Text is set on the dropped Button, which is the selected node.
        vm.ApplyDesignProperty("Text", "Send");

        // Undo removes the Text edit from the preview code, and redo brings it back.
        vm.UndoDesignEditCommand.Execute(null);
        Assert.DoesNotContain("Send", vm.DesignPreviewCode);
        vm.RedoDesignEditCommand.Execute(null);
        Assert.Contains("Send", vm.DesignPreviewCode);
        // The target framework is saved with the design and restored on reopen.
        vm.DesignTargetFramework = "React";
        await vm.SaveDesignCommand.ExecuteAsync(null);

        var reopened = await OpenAsync(Start(), folder);
        Assert.Equal(("React", "Send"), (reopened.DesignTargetFramework, reopened.CurrentDesign.Root.Children.Single().GetProperty("Text")));
        Assert.Contains("Send", reopened.DesignPreviewCode);
    }
}
