using System.Collections.ObjectModel;
using System.Text.Json;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// Export and import of the auto-continue, fallback, MCP and pipeline settings as JSON files, and
/// where the settings views save them. An imported configuration replaces the current one and is
/// saved as an app setting, so it holds on the next start.
/// </summary>
public partial class WorkspaceViewModel
{
    private const string AutoContinueSettingKey = "auto-continue-config";
    private const string FallbackSettingKey = "fallback-config";
    private const string McpServersSettingKey = "mcp-servers";
    private const string CustomPipelinesSettingKey = "custom-pipelines";
    private const string RouterSettingKey = "auto-router";
    private const string ChainPresetsSettingKey = "fallback-chain-presets";
    private const string FallbackPipelinesSettingKey = "fallback-pipelines";

    private static readonly JsonSerializerOptions ConfigJsonOptions = new() { WriteIndented = true };

    /// <summary>Writes a settings line to the system log, where the settings views report, and to the status bar.</summary>
    private void SetStatus(string text)
    {
        SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [CONFIG] {text}\n";
        StatusMessage = text;
    }

    private void PersistSetting(string key, string json) => _ = _workspaceService.SaveAppSettingAsync(key, json);

    /// <summary>Where SaveAutoContinueConfig and SaveFallbackConfig (WorkspaceViewModel.GitAndAiCommands.cs) save.</summary>
    private readonly ConfigStore _autoContinueConfigService, _fallbackConfigService;

    /// <summary>
    /// Saves the settings views' configs as the app settings the imports write: the auto-continue
    /// limits into the running configuration, the fallback chain in the export's shape, which the
    /// next start reads back; a custom pipeline's chain under a key of its own.
    /// </summary>
    private sealed class ConfigStore(WorkspaceViewModel owner)
    {
        public Task SaveAsync(AutoContinueConfig config)
        {
            owner.AutoContinueConfig.MaxIterations = owner._autoContinueCoordinator.MaxIterations = config.MaxTurns;
            owner.AutoContinueConfig.StuckThreshold = config.StuckThreshold;
            owner.OnPropertyChanged(nameof(AutoContinueConfig));
            return owner._workspaceService.SaveAppSettingAsync(AutoContinueSettingKey, owner.ExportAutoContinueConfigJson());
        }

        public Task SaveAsync(FallbackScopeConfig config) => SaveAsync(FallbackSettingKey, config);

        /// <summary>Saves the pipeline's chain and lists the pipeline, as the one in force.</summary>
        public Task SavePipelineAsync(FallbackScope scope, string name, FallbackScopeConfig config)
        {
            if (!owner.FallbackPipelineNames.Contains(name))
            {
                owner.FallbackPipelineNames.Add(name);
            }

            return Task.WhenAll(owner.SaveFallbackPipelinesAsync(), SaveAsync(PipelineSettingKey(scope, name), config));
        }

        private Task SaveAsync(string key, FallbackScopeConfig config)
        {
            owner.HasUnsavedFallbackChanges = false;
            return owner._workspaceService.SaveAppSettingAsync(key, JsonSerializer.Serialize(new FallbackConfiguration
            {
                ProfileName = config.PipelineName ?? new FallbackConfiguration().ProfileName,
                Enabled = config.Enabled,
                MaxRetries = config.MaxTotalSteps,
                TerminalStrategy = config.TerminalStrategy,
                Tiers = config.Tiers.Select(t => new FallbackTierDto
                {
                    TierNumber = t.Order,
                    ProviderName = t.Provider,
                    Model = t.Model,
                    BaseUrl = t.BaseUrl,
                    ApiKey = t.ApiKey,
                    TimeoutSeconds = t.TimeoutSeconds,
                    IsEnabled = t.Enabled,
                    Reasoning = t.Reasoning,
                    MaxAttempts = t.MaxAttempts,
                }).ToList(),
            }, ConfigJsonOptions));
        }
    }

    public string ExportAutoContinueConfigJson() => JsonSerializer.Serialize(AutoContinueConfig, ConfigJsonOptions);

    /// <summary>Replaces the auto-continue configuration; malformed JSON throws and changes nothing.</summary>
    public void ImportAutoContinueConfigJson(string json)
    {
        var config = JsonSerializer.Deserialize<AutoContinueConfiguration>(json)
            ?? throw new JsonException("The file holds no auto-continue configuration.");
        AutoContinueConfig = config;
        _autoContinueCoordinator.MaxIterations = AutoContinueMaxTurns = config.MaxIterations;
        AutoContinueStuckThreshold = config.StuckThreshold;
        PersistSetting(AutoContinueSettingKey, ExportAutoContinueConfigJson());
        SetStatus($"Imported auto-continue configuration ({config.MaxIterations} turns).");
    }

    public string ExportFallbackConfigJson() => JsonSerializer.Serialize(new FallbackConfiguration
    {
        MaxRetries = FallbackMaxRetries,
        Enabled = FallbackEnabled,
        TerminalStrategy = FallbackTerminalStrategy,
        Tiers = FallbackTiers.Select(t => new FallbackTierDto
        {
            TierNumber = t.TierNumber,
            ProviderName = t.ProviderName,
            Model = t.Model,
            BaseUrl = t.BaseUrl,
            ApiKey = t.ApiKey,
            TimeoutSeconds = t.TimeoutSeconds,
            IsEnabled = t.IsEnabled,
            Reasoning = t.Reasoning,
            MaxAttempts = t.MaxAttempts,
        }).ToList(),
    }, ConfigJsonOptions);

    /// <summary>Replaces the fallback tiers and retry count; malformed JSON throws and changes nothing.</summary>
    public void ImportFallbackConfigJson(string json)
    {
        var config = JsonSerializer.Deserialize<FallbackConfiguration>(json)
            ?? throw new JsonException("The file holds no fallback configuration.");
        FallbackMaxRetries = config.MaxRetries;
        FallbackEnabled = config.Enabled;
        FallbackTerminalStrategy = config.TerminalStrategy;
        // The selection never points at a tier that is no longer in the chain.
        SelectedFallbackTier = null;
        FallbackTiers = new ObservableCollection<FallbackTierItem>(config.Tiers.OrderBy(t => t.TierNumber).Select(t => new FallbackTierItem
        {
            TierNumber = t.TierNumber,
            ProviderName = t.ProviderName,
            Model = t.Model,
            BaseUrl = t.BaseUrl,
            ApiKey = t.ApiKey,
            TimeoutSeconds = t.TimeoutSeconds,
            IsEnabled = t.IsEnabled,
            Reasoning = t.Reasoning,
            MaxAttempts = t.MaxAttempts,
        }));
        SaveFallbackConfig();
        SetStatus($"Imported fallback configuration ({FallbackTiers.Count} tiers).");
    }

    public string ExportMcpConfigJson() => JsonSerializer.Serialize(McpServers, ConfigJsonOptions);

    /// <summary>Adds the file's servers, replacing any of the same name; they start disconnected.</summary>
    public void ImportMcpConfigJson(string json)
    {
        var servers = JsonSerializer.Deserialize<List<McpServerCard>>(json)
            ?? throw new JsonException("The file holds no MCP server list.");
        foreach (var server in servers.Where(s => !string.IsNullOrWhiteSpace(s.ServerName)))
        {
            server.IsConnected = false;
            AddMcpServer(server);
        }
        SetStatus($"Imported {servers.Count} MCP servers.");
    }

    public string ExportCustomPipelinesJson() => JsonSerializer.Serialize(CustomPipelines, ConfigJsonOptions);

    /// <summary>Adds the file's pipelines, replacing any with the same id.</summary>
    public void ImportCustomPipelinesJson(string json)
    {
        var pipelines = JsonSerializer.Deserialize<List<CustomPipelineDefinition>>(json)
            ?? throw new JsonException("The file holds no pipeline list.");
        foreach (var pipeline in pipelines)
        {
            if (CustomPipelines.FirstOrDefault(p => p.Id == pipeline.Id) is { } existing)
            {
                CustomPipelines.Remove(existing);
            }
            CustomPipelines.Add(pipeline);
        }
        PersistSetting(CustomPipelinesSettingKey, ExportCustomPipelinesJson());
        SetStatus($"Imported {pipelines.Count} pipelines.");
    }

    // ---- Routing views: presets, the router setting and the saved chains -------------------------

    /// <summary>The Auto router view's presets, one per router profile.</summary>
    public IReadOnlyList<RouterPreset> RouterPresets { get; } =
    [
        new("Fastest fallback", (int)AiRouterProfile.FastestFallback, 3),
        new("Cheapest from the best", (int)AiRouterProfile.CheapestFromTheBest, 3),
        new("Local only", (int)AiRouterProfile.LocalGpuOnly, 1),
    ];

    /// <summary>The preset of the router profile in force.</summary>
    public RouterPreset? ActiveRouterPreset => RouterPresets.FirstOrDefault(p => p.ProfileQuota == RouterProfileIndex);

    /// <summary>The presets ApplyAutoContinuePreset knows.</summary>
    public IReadOnlyList<AutoContinuePreset> AutoContinuePresets { get; } =
        [new("normal", "Normal"), new("long-haul", "Long haul"), new("short", "Short"), new("unlimited", "Unlimited"), new("off", "Off")];

    /// <summary>The presets ApplyFallbackPreset knows.</summary>
    public IReadOnlyList<FallbackPreset> FallbackPresets { get; } =
    [
        new("escalate_on_exhaust", "Escalate on exhaust", "Up to 8 steps, then stop; every tier on"),
        new("rescue_on_failure", "Rescue on failure", "Up to 3 steps, then ask; every tier on"),
        new("downgrade_as_needed", "Downgrade as needed", "Up to 32 steps, then stop; every tier on"),
        new("proactive_rescue", "Proactive rescue", "Up to 2 steps, then ask; every tier on"),
        new("disabled", "Disabled", "No fallback steps; every tier off"),
    ];

    private sealed record RouterSetting(bool Enabled, AiRouterProfile Profile);

    /// <summary>Saves the auto-router switch and profile; the next workspace opened reads them back.</summary>
    private void PersistRouterSetting() =>
        PersistSetting(RouterSettingKey, JsonSerializer.Serialize(new RouterSetting(AutoRouterEnabled, SelectedRouterProfile)));

    partial void OnAutoRouterEnabledChanged(bool value) => PersistRouterSetting();

    /// <summary>The fallback chains saved under a name, which the Fallback view applies or deletes.</summary>
    public ObservableCollection<FallbackChainPreset> FallbackChainPresets { get; } = [];

    /// <summary>
    /// Reads what the routing views saved: the fallback chain (a chosen custom pipeline's), the
    /// router, auto-continue, the context budget and the saved chains.
    /// </summary>
    private async Task LoadRoutingSettingsAsync()
    {
        try
        {
            if (await _workspaceService.LoadAppSettingAsync(FallbackPipelinesSettingKey) is { Length: > 0 } pipelinesJson
                && JsonSerializer.Deserialize<FallbackPipelinesSetting>(pipelinesJson) is { } pipelines)
            {
                FallbackPipelineNames.Clear();
                foreach (var name in pipelines.Names) FallbackPipelineNames.Add(name);
                FallbackSelectedPipelineName = pipelines.InForce;
            }

            await InitializeActiveModelAsync();
            if (await _workspaceService.LoadAppSettingAsync(RouterSettingKey) is { Length: > 0 } routerJson
                && JsonSerializer.Deserialize<RouterSetting>(routerJson) is { } router)
            {
                AutoRouterEnabled = router.Enabled;
                SelectedRouterProfile = router.Profile;
            }

            if (await _workspaceService.LoadAppSettingAsync(AutoContinueSettingKey) is { Length: > 0 } autoContinueJson)
            {
                ImportAutoContinueConfigJson(autoContinueJson);
            }

            if (await _workspaceService.LoadAppSettingAsync(ContextBudgetSettingKey) is { Length: > 0 } budgetJson)
            {
                ImportContextBudgetConfigJson(budgetJson);
            }

            FallbackChainPresets.Clear();
            if (await _workspaceService.LoadAppSettingAsync(ChainPresetsSettingKey) is { Length: > 0 } presetsJson)
            {
                foreach (var preset in JsonSerializer.Deserialize<List<FallbackChainPreset>>(presetsJson) ?? []) FallbackChainPresets.Add(preset);
            }
        }
        catch (JsonException)
        {
            // An unreadable setting keeps the defaults.
        }
    }

    // ---- Custom pipelines: the chains saved under a name of their own ---------------------------

    private static string PipelineSettingKey(FallbackScope scope, string name) => $"{FallbackSettingKey}:{scope}:{name}";

    /// <summary>Where the chain in force is saved: the chosen custom pipeline's key, else the plain chain's.</summary>
    private string FallbackChainSettingKey =>
        IsNamedPipeline ? PipelineSettingKey(FallbackScope.User, FallbackSelectedPipelineName) : FallbackSettingKey;

    /// <summary>The names of the custom pipelines saved, which the Fallback view chooses from.</summary>
    public ObservableCollection<string> FallbackPipelineNames { get; } = [];

    /// <summary>The saved pipelines and the one in force (empty for the plain chain).</summary>
    private sealed record FallbackPipelinesSetting(List<string> Names, string InForce);

    private Task SaveFallbackPipelinesAsync() => _workspaceService.SaveAppSettingAsync(FallbackPipelinesSettingKey,
        JsonSerializer.Serialize(new FallbackPipelinesSetting([.. FallbackPipelineNames], FallbackSelectedPipelineName)));

    /// <summary>
    /// Makes the named pipeline's saved chain, or for an empty name the plain chain, the one in
    /// force; the choice is saved, and the next workspace opened reads it back.
    /// </summary>
    [RelayCommand]
    private async Task ChooseFallbackPipelineAsync(string? name)
    {
        FallbackSelectedPipelineName = name ?? string.Empty;
        // A chain never saved is the empty one a first start has.
        ImportFallbackConfigJson(await _workspaceService.LoadAppSettingAsync(FallbackChainSettingKey)
            ?? JsonSerializer.Serialize(new FallbackConfiguration()));
        await InitializeActiveModelAsync();
        await SaveFallbackPipelinesAsync();
        SetStatus(IsNamedPipeline ? $"Fallback pipeline '{FallbackSelectedPipelineName}' is in force." : "The plain fallback chain is in force.");
    }

    /// <summary>Saves the active chain as a preset named NewFallbackPresetName, replacing one of that name.</summary>
    [RelayCommand]
    private void SaveFallbackChainPreset()
    {
        var name = NewFallbackPresetName.Trim();
        if (name.Length == 0) return;
        if (FallbackChainPresets.FirstOrDefault(p => p.Name == name) is { } existing) FallbackChainPresets.Remove(existing);
        FallbackChainPresets.Add(new FallbackChainPreset(name, JsonSerializer.Deserialize<FallbackConfiguration>(ExportFallbackConfigJson())!));
        PersistSetting(ChainPresetsSettingKey, JsonSerializer.Serialize(FallbackChainPresets));
        NewFallbackPresetName = string.Empty;
        SetStatus($"Fallback chain saved as preset '{name}'.");
    }

    /// <summary>Makes the preset's chain the active one and saves it, as an import does.</summary>
    [RelayCommand]
    private void ApplyFallbackChainPreset(FallbackChainPreset? preset)
    {
        if (preset is not null) ImportFallbackConfigJson(JsonSerializer.Serialize(preset.Chain));
    }

    [RelayCommand]
    private void DeleteFallbackChainPreset(FallbackChainPreset? preset)
    {
        if (preset is not null && FallbackChainPresets.Remove(preset))
        {
            PersistSetting(ChainPresetsSettingKey, JsonSerializer.Serialize(FallbackChainPresets));
        }
    }

    /// <summary>The models the catalogue recommends for the selected tier's provider.</summary>
    public IReadOnlyList<ProviderModelOption> ProviderModels =>
        FallbackProviderPreset.AllPresets.FirstOrDefault(p => string.Equals(p.Name, SelectedFallbackTier?.ProviderName, StringComparison.OrdinalIgnoreCase)) is { } preset
            ? [.. preset.RecommendedModels.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Select(id => new ProviderModelOption(id))]
            : [];

    partial void OnSelectedFallbackTierChanged(FallbackTierItem? value) => OnPropertyChanged(nameof(ProviderModels));

    /// <summary>Gives the selected tier the model.</summary>
    [RelayCommand]
    private void UseProviderModel(ProviderModelOption? model)
    {
        if (model is not null && SelectedFallbackTier is { } tier) tier.Model = model.Id;
    }

    /// <summary>
    /// The export and import failures the settings handlers logged, e.g. a file that is not JSON; an
    /// entry runs to the next timestamped one, as a parser's message may quote the file's lines.
    /// </summary>
    public IReadOnlyList<string> SettingsFileErrors =>
        [.. System.Text.RegularExpressions.Regex.Split(SystemLogsText, @"\n(?=\[\d\d:\d\d:\d\d\] )")
            .Where(e => e.Contains("ERROR] Import failed") || e.Contains("ERROR] Export failed"))
            .Select(e => e.TrimEnd())];

    partial void OnSystemLogsTextChanged(string value) => OnPropertyChanged(nameof(SettingsFileErrors));
}
