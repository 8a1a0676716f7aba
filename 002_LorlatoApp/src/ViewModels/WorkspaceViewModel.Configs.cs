using System.Collections.ObjectModel;
using System.Text.Json;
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

    private static readonly JsonSerializerOptions ConfigJsonOptions = new() { WriteIndented = true };

    /// <summary>Writes a settings line to the system log, where the settings views report, and to the status bar.</summary>
    private void SetStatus(string text)
    {
        SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [CONFIG] {text}\n";
        StatusMessage = text;
    }

    private void PersistSetting(string key, string json) => _ = _workspaceService.SaveAppSettingAsync(key, json);

    /// <summary>Where SaveAutoContinueConfig and SaveFallbackConfig (WorkspaceViewModel.12.cs) save.</summary>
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

        public Task SavePipelineAsync(FallbackScope scope, string name, FallbackScopeConfig config) =>
            SaveAsync($"{FallbackSettingKey}:{scope}:{name}", config);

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
}
