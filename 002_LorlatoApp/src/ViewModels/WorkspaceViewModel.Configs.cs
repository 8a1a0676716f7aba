using System.Collections.ObjectModel;
using System.Text.Json;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// Export and import of the auto-continue, fallback, MCP and pipeline settings as JSON files,
/// and the presets the settings views offer. An imported configuration replaces the current one
/// and is saved as an app setting, so it holds on the next start.
/// </summary>
public partial class WorkspaceViewModel
{
    // The preset shapes of WorkspaceViewModel.12.cs (out of the build), which the settings views
    // put in their buttons' Tag.
    public sealed record AutoContinuePreset(string Id, string Label);

    public sealed record RouterPreset(string Label, int ProfileQuota, int MaxRetries);

    public sealed record FallbackPreset(string Id, string Label, string Description);

    private const string AutoContinueSettingKey = "auto-continue-config";
    private const string FallbackSettingKey = "fallback-config";
    private const string McpServersSettingKey = "mcp-servers";
    private const string CustomPipelinesSettingKey = "custom-pipelines";

    private static readonly JsonSerializerOptions ConfigJsonOptions = new() { WriteIndented = true };

    /// <summary>Writes a settings line to the system log, where the settings views report.</summary>
    private void SetStatus(string text) => SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [CONFIG] {text}\n";

    private void PersistSetting(string key, string json) => _ = _workspaceService.SaveAppSettingAsync(key, json);

    public string ExportAutoContinueConfigJson() => JsonSerializer.Serialize(AutoContinueConfig, ConfigJsonOptions);

    /// <summary>Replaces the auto-continue configuration; malformed JSON throws and changes nothing.</summary>
    public void ImportAutoContinueConfigJson(string json)
    {
        var config = JsonSerializer.Deserialize<AutoContinueConfiguration>(json)
            ?? throw new JsonException("The file holds no auto-continue configuration.");
        AutoContinueConfig = config;
        _autoContinueCoordinator.MaxIterations = config.MaxIterations;
        PersistSetting(AutoContinueSettingKey, ExportAutoContinueConfigJson());
        SetStatus($"Imported auto-continue configuration ({config.MaxIterations} turns).");
    }

    public string ExportFallbackConfigJson() => JsonSerializer.Serialize(new FallbackConfiguration
    {
        MaxRetries = FallbackMaxRetries,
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
        }).ToList(),
    }, ConfigJsonOptions);

    /// <summary>Replaces the fallback tiers and retry count; malformed JSON throws and changes nothing.</summary>
    public void ImportFallbackConfigJson(string json)
    {
        var config = JsonSerializer.Deserialize<FallbackConfiguration>(json)
            ?? throw new JsonException("The file holds no fallback configuration.");
        FallbackMaxRetries = config.MaxRetries;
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
        }));
        PersistSetting(FallbackSettingKey, ExportFallbackConfigJson());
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
            if (McpServers.FirstOrDefault(s => s.ServerName == server.ServerName) is { } existing)
            {
                McpServers.Remove(existing);
            }
            McpServers.Add(server);
        }
        OnPropertyChanged(nameof(FilteredMcpServers));
        PersistSetting(McpServersSettingKey, ExportMcpConfigJson());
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

    /// <summary>
    /// Sets the auto-continue turn limit from a preset; 0 means no limit (unlimited) or, for
    /// "off", no auto-continue. An unknown preset changes nothing.
    /// </summary>
    public void ApplyAutoContinuePreset(AutoContinuePreset? preset)
    {
        int? turns = preset?.Id switch
        {
            "normal" => 50,
            "long-haul" => 150,
            "short" => 8,
            "unlimited" or "off" => 0,
            _ => null,
        };
        if (turns is null)
        {
            return;
        }
        AutoContinueConfig.MaxIterations = turns.Value;
        _autoContinueCoordinator.MaxIterations = turns.Value;
        OnPropertyChanged(nameof(AutoContinueConfig));
        SetStatus(preset!.Id == "off"
            ? "Auto-continue disabled. Save config when ready."
            : $"Applied {preset.Id} auto-continue preset. Save config when ready.");
    }

    /// <summary>Sets the router profile (by index) and the retry count from a preset.</summary>
    public void ApplyRouterPreset(RouterPreset? preset)
    {
        if (preset is null)
        {
            return;
        }
        RouterProfileIndex = preset.ProfileQuota;
        FallbackMaxRetries = preset.MaxRetries;
        SetStatus($"Applied router preset '{preset.Label}'.");
    }

    /// <summary>
    /// Sets the fallback step budget and turns every tier on, or, for "disabled", turns the
    /// chain and every tier off.
    /// </summary>
    public void ApplyFallbackPreset(FallbackPreset? preset)
    {
        int? steps = preset?.Id switch
        {
            "escalate_on_exhaust" => 8,
            "rescue_on_failure" => 3,
            "downgrade_as_needed" => 32,
            "proactive_rescue" => 2,
            "disabled" => 0,
            _ => null,
        };
        if (steps is null)
        {
            return;
        }
        var enabled = preset!.Id != "disabled";
        FallbackMaxRetries = steps.Value;
        FallbackEnabled = enabled;
        foreach (var tier in FallbackTiers)
        {
            tier.IsEnabled = enabled;
        }
        SetStatus($"Applied {preset.Label} preset.");
    }
}
