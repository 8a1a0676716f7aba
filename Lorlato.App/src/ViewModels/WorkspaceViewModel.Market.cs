using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The marketplace (the built-in catalogue, Open VSX extensions and local plugins), the MCP market's
/// search, and the context budget's export and import, over the state WorkspaceViewModel.ProfileDesignState and .ChangeHooks declare.
/// </summary>
public partial class WorkspaceViewModel
{
    private const string ContextBudgetSettingKey = "context-budget-config";

    private readonly IPluginHost _pluginHost;

    /// <summary>The seeded MCP market narrowed by McpMarketSearch (name, category, description or a tool).</summary>
    private void ApplyMcpMarketFilter()
    {
        var query = McpMarketSearch?.Trim() ?? string.Empty;
        McpMarketCatalog = new ObservableCollection<McpMarketEntry>(McpMarketSeed.SeedEntries()
            .Where(e => WorkspaceHelpers.MatchesSearchWithTags(query, e.ExposedTools, e.Name, e.Category, e.Description)));
    }

    /// <summary>The context budget with the compactor in use as its engine.</summary>
    public string ExportContextBudgetConfigJson()
    {
        ContextBudgetConfig.CompactorEngine = SelectedCompactorType.ToString();
        return JsonSerializer.Serialize(ContextBudgetConfig, ConfigJsonOptions);
    }

    /// <summary>
    /// Replaces the context budget and puts its engine in use; malformed JSON throws and changes
    /// nothing. The next workspace opened reads it back.
    /// </summary>
    public void ImportContextBudgetConfigJson(string json)
    {
        var budget = JsonSerializer.Deserialize<ContextBudgetConfiguration>(json)
            ?? throw new JsonException("The file holds no context budget configuration.");
        if (Enum.TryParse<CompactorType>(budget.CompactorEngine, out var engine))
        {
            SelectedCompactorType = engine;
        }

        ContextBudgetConfig = budget;
        PersistSetting(ContextBudgetSettingKey, ExportContextBudgetConfigJson());
        SetStatus($"Imported context budget ({ContextBudgetConfig.MaxContextTokens:N0} tokens).");
    }

    /// <summary>The token gauge measures against the budget in force.</summary>
    partial void OnContextBudgetConfigChanged(ContextBudgetConfiguration value) => UpdateTokenGauge();

    // ---- Built-in catalogue ---------------------------------------------------------------------

    /// <summary>The category filter's choices; null shows every category.</summary>
    public IReadOnlyList<MarketplaceCategory?> MarketplaceCategoryFilters { get; } =
        [null, .. Enum.GetValues<MarketplaceCategory>().Select(c => (MarketplaceCategory?)c)];

    /// <summary>Installs or removes the item; an installed skill or agent gives its directive to the next prompts.</summary>
    [RelayCommand]
    private void ToggleMarketplaceItemInstall(MarketplaceItem? item)
    {
        if (item is null)
        {
            return;
        }

        item.IsInstalled = !item.IsInstalled;
        item.IsEnabledInPrompt = item.IsInstalledPromptItem;
        SetStatus($"{item.Name} {(item.IsInstalled ? "installed" : "uninstalled")}.");
    }

    /// <summary>Makes the item's compactor the one prompts are compacted with.</summary>
    [RelayCommand]
    private void SetPrimaryCompactor(MarketplaceItem? item)
    {
        if (item?.AssociatedCompactorType is not { } compactor)
        {
            return;
        }

        SetCompactorType(compactor);
        SetStatus($"{item.Name} compacts the workspace context.");
    }

    // ---- Open VSX -------------------------------------------------------------------------------

    /// <summary>The extensions installed from the registry, as saved under InstalledExtensionsSettingKey.</summary>
    private List<ExternalMarketplaceItem> _installedExtensions = [];

    [RelayCommand]
    private async Task SearchExternalMarketplaceAsync()
    {
        IsSearchingExternalMarketplace = true;
        ExternalMarketplaceStatus = $"Searching {_externalMarketplace.SourceName}…";
        try
        {
            var found = await _externalMarketplace.SearchAsync(ExternalMarketplaceQuery?.Trim() ?? string.Empty, supportedOnly: ExternalMarketplaceSupportedOnly);
            foreach (var item in found)
            {
                item.IsInstalled = _installedExtensions.Any(e => string.Equals(e.ExtensionId, item.ExtensionId, StringComparison.OrdinalIgnoreCase));
            }

            ExternalMarketplaceItems = new ObservableCollection<ExternalMarketplaceItem>(found);
            ExternalMarketplaceStatus = $"{found.Count} extensions on {_externalMarketplace.SourceName}";
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
        {
            ExternalMarketplaceStatus = $"{_externalMarketplace.SourceName} could not be searched: {e.Message}";
        }
        finally
        {
            IsSearchingExternalMarketplace = false;
        }
    }

    /// <summary>
    /// Downloads, analyses and installs the extension, or uninstalls it; the language servers it
    /// brings serve the files of their language, and the list is saved for the next start.
    /// </summary>
    [RelayCommand]
    private async Task ToggleExternalMarketplaceInstallAsync(ExternalMarketplaceItem? item)
    {
        if (item is null)
        {
            return;
        }

        try
        {
            if (item.IsInstalled)
            {
                foreach (var server in _externalInstaller.Uninstall(item.Compatibility?.ExtensionId ?? item.ExtensionId))
                {
                    _lspServerRegistry.Remove(server);
                }

                // Its MCP servers are disconnected and leave the MCP view and the saved list with it.
                foreach (var server in _installedExtensions.Where(e => string.Equals(e.ExtensionId, item.ExtensionId, StringComparison.OrdinalIgnoreCase)).SelectMany(McpServersOf))
                {
                    await _mcpBridge.DisconnectServerAsync(server.Name);
                    McpServers.Remove(McpServers.FirstOrDefault(card => card.ServerName == server.Name)!);
                }

                OnPropertyChanged(nameof(FilteredMcpServers));
                if (SelectedMcpServer is not null && !McpServers.Contains(SelectedMcpServer))
                {
                    SelectMcpServerCore(null);
                }

                await _workspaceService.SaveAppSettingAsync(McpServersSettingKey, ExportMcpConfigJson());
                _installedExtensions.RemoveAll(e => string.Equals(e.ExtensionId, item.ExtensionId, StringComparison.OrdinalIgnoreCase));
                item.IsInstalled = false;
                ExternalMarketplaceStatus = $"{item.DisplayName} uninstalled.";
            }
            else
            {
                ExternalMarketplaceStatus = $"Installing {item.DisplayName}…";
                item.Compatibility = await _externalInstaller.InstallAsync(item);
                TakeInExtensionLanguageServers();
                _installedExtensions.Add(item);
                ListExtensionMcpServers();
                item.IsInstalled = true;
                ExternalMarketplaceStatus = $"{item.DisplayName} installed. {item.CompatibilityReason}";
            }

            await _workspaceService.SaveAppSettingAsync(InstalledExtensionsSettingKey, JsonSerializer.Serialize(_installedExtensions));
        }
        catch (Exception e) when (e is HttpRequestException or IOException or InvalidDataException or JsonException or UnauthorizedAccessException)
        {
            ExternalMarketplaceStatus = $"{item.DisplayName} failed: {e.Message}";
        }
    }

    private void TakeInExtensionLanguageServers()
    {
        foreach (var server in _externalInstaller.LanguageServers)
        {
            _lspServerRegistry.Add(server);
        }
    }

    private static IEnumerable<McpServerDefinition> McpServersOf(ExternalMarketplaceItem extension) =>
        extension.Compatibility?.Items.Select(i => i.McpServer).OfType<McpServerDefinition>() ?? [];

    /// <summary>Lists the installed extensions' MCP servers beside the saved ones (a saved one of the same name stays), to be connected.</summary>
    private void ListExtensionMcpServers()
    {
        foreach (var extension in _installedExtensions)
        {
            foreach (var server in McpServersOf(extension).Where(s => McpServers.All(card => card.ServerName != s.Name)))
            {
                McpServers.Add(new McpServerCard
                {
                    ServerName = server.Name,
                    Description = $"From the extension {extension.DisplayName}",
                    TransportType = server.Url is null ? "stdio" : "HTTP",
                    CommandOrEndpoint = server.Url ?? string.Join(' ', server.Arguments.Prepend(server.Command).Select(w => w.Contains(' ') ? $"\"{w}\"" : w)),
                });
            }
        }

        OnPropertyChanged(nameof(FilteredMcpServers));
    }

    /// <summary>
    /// The snippets the installed extensions bring for the file's language, as completion items:
    /// each prefix offers its snippet, with the body as the documentation; accepting one inserts the body
    /// with each tab stop's placeholder text in its place.
    /// </summary>
    private List<LspCompletionItem> ExtensionSnippets(string filePath)
    {
        var language = _lspServerRegistry.FindForFile(filePath)?.LanguageId;
        var items = new List<LspCompletionItem>();
        foreach (var (_, path) in _externalInstaller.Snippets.Where(s => string.Equals(s.Language, language, StringComparison.OrdinalIgnoreCase)))
        {
            // VS Code's snippet files: name → { prefix (one or several), body (a line or lines), description }.
            foreach (var (name, snippet) in JsonNode.Parse(File.ReadAllText(path), documentOptions: SnippetJsonOptions)!.AsObject())
            {
                var body = snippet?["body"] is JsonArray lines ? string.Join("\n", lines.Select(l => l!.GetValue<string>())) : snippet?["body"]?.GetValue<string>() ?? string.Empty;
                var prefixes = snippet?["prefix"] is JsonArray several ? several.Select(p => p!.GetValue<string>()) : [snippet?["prefix"]?.GetValue<string>() ?? name];
                items.AddRange(prefixes.Select(prefix => new LspCompletionItem
                {
                    Label = prefix, Kind = "Snippet", Detail = snippet?["description"]?.GetValue<string>() ?? name, Documentation = body,
                    InsertText = SnippetText(body), FilterText = prefix,
                }));
            }
        }

        return items;
    }

    private static readonly JsonDocumentOptions SnippetJsonOptions = new() { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

    /// <summary>
    /// A snippet body with each tab stop replaced by its placeholder text (with the text of the stops
    /// nested in it) or its choice's first option, a repeated stop by the same text.
    /// </summary>
    private static string SnippetText(string body)
    {
        var texts = new Dictionary<string, string>();
        foreach (Match stop in SnippetTabStop().Matches(body))
            if (stop.Groups[2].Success || stop.Groups[3].Success)
                texts.TryAdd(stop.Groups[1].Value, SnippetText(stop.Groups[2].Value) + stop.Groups[3].Value);
        return SnippetTabStop().Replace(body, stop => texts.GetValueOrDefault(stop.Groups[1].Value + stop.Groups[4].Value, string.Empty));
    }

    /// <summary>
    /// A snippet's tab stop: <c>${1:text}</c> (number, placeholder text, its braces balanced), <c>${1|a,b|}</c>
    /// (number, first option), <c>${1}</c>, or <c>$1</c> (its number is group 4).
    /// </summary>
    [GeneratedRegex(@"\$\{(\d+)(?::((?>[^{}]|\{(?<open>)|\}(?<-open>))*(?(open)(?!)))|\|([^,|}]*)[^}]*\|)?\}|\$(\d+)")]
    private static partial Regex SnippetTabStop();

    // ---- Local plugins --------------------------------------------------------------------------

    /// <summary>The plugins of the plugin folders: "plugins" beside the program and those lorlato.json names.</summary>
    public ObservableCollection<LocalPluginRow> LocalPlugins { get; } = [];

    [RelayCommand]
    private async Task ToggleLocalPluginAsync(LocalPluginRow? row)
    {
        if (row is null)
        {
            return;
        }

        if (row.IsRunning)
        {
            await _pluginHost.StopPluginAsync(row.Manifest.Id);
            row.IsRunning = false;
        }
        else
        {
            row.IsRunning = await _pluginHost.StartPluginAsync(row.Manifest);
        }

        SetStatus($"Plugin {row.Manifest.Name}: {(row.IsRunning ? "running" : "stopped")}.");
    }

    /// <summary>
    /// What the extension surfaces keep between runs: the installed Open VSX extensions (their
    /// language servers taken in again), the saved MCP servers with the extensions' ones, and the plugins of the plugin folders,
    /// each a folder holding its plugin.json.
    /// </summary>
    private async Task LoadExtensionsAsync()
    {
        try
        {
            if (await _workspaceService.LoadAppSettingAsync(InstalledExtensionsSettingKey) is { } installed)
            {
                var saved = JsonSerializer.Deserialize<List<ExternalMarketplaceItem>>(installed) ?? [];
                foreach (var extension in saved)
                {
                    extension.Compatibility = _externalInstaller.LoadInstalled(extension.Compatibility?.ExtensionId ?? extension.ExtensionId);
                    extension.IsInstalled = true;
                }

                // An extension whose folder is gone is no longer installed.
                _installedExtensions = saved.Where(e => e.Compatibility is not null).ToList();
                ExternalMarketplaceItems = new ObservableCollection<ExternalMarketplaceItem>(_installedExtensions);
                TakeInExtensionLanguageServers();
            }

            if (await _workspaceService.LoadAppSettingAsync(McpServersSettingKey) is { } servers)
            {
                McpServers = new ObservableCollection<McpServerCard>(JsonSerializer.Deserialize<List<McpServerCard>>(servers) ?? []);
                foreach (var server in McpServers)
                {
                    server.IsConnected = false;
                    server.ToolCount = 0;
                }
            }

            ListExtensionMcpServers();
            var config = await _projectStore.LoadInstallationConfigAsync();
            LocalPlugins.Clear();
            foreach (var folder in config.PluginDirectories.Prepend(Path.Combine(AppContext.BaseDirectory, "plugins")).Where(Directory.Exists))
            {
                foreach (var pluginFolder in Directory.EnumerateDirectories(folder).Where(d => File.Exists(Path.Combine(d, "plugin.json"))))
                {
                    var manifest = JsonSerializer.Deserialize<PluginManifest>(File.ReadAllText(Path.Combine(pluginFolder, "plugin.json")), PluginJsonOptions);
                    if (manifest is not { Id.Length: > 0 })
                    {
                        continue;
                    }

                    manifest.WorkingDirectory = string.IsNullOrEmpty(manifest.WorkingDirectory) ? pluginFolder : manifest.WorkingDirectory;
                    LocalPlugins.Add(new LocalPluginRow(manifest) { IsRunning = _pluginHost.GetActivePlugins().Any(p => p.Id == manifest.Id) });
                }
            }
        }
        catch (JsonException e)
        {
            SetStatus($"An extension setting could not be read: {e.Message}");
        }
    }

    private static readonly JsonSerializerOptions PluginJsonOptions = new() { PropertyNameCaseInsensitive = true };
}
