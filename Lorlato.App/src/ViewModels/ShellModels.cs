using CommunityToolkit.Mvvm.ComponentModel;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>A connected or configured MCP server, as the MCP view lists it.</summary>
public partial class McpServerCard : ObservableObject
{
    public string ServerName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string TransportType { get; set; } = "Stdio";
    public string CommandOrEndpoint { get; set; } = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusBadgeText), nameof(StatusBadgeColor))]
    private bool _isConnected;

    [ObservableProperty] private int _toolCount;

    public string StatusBadgeText => IsConnected ? "Connected" : "Disconnected";
    public string StatusBadgeColor => IsConnected ? "#23D18B" : "#8B949E";
}

/// <summary>One row of the design inspector: a property of the selected widget.</summary>
public partial class DesignPropertyRow : ObservableObject
{
    public string Key { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public bool IsColor { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SwatchHex))]
    private string _value = string.Empty;

    /// <summary>The colour shown in the swatch; empty for rows that are not colours.</summary>
    public string SwatchHex => IsColor ? Value : string.Empty;
}

/// <summary>Which model an agent role runs on, as the model-assignment list edits it.</summary>
public partial class AgentModelAssignment : ObservableObject
{
    public string RoleName { get; set; } = string.Empty;
    public string RoleDescription { get; set; } = string.Empty;

    [ObservableProperty] private string _modelName = string.Empty;

    public bool NeedsMediaInput { get; set; }
    public MediaInputKind MediaKinds { get; set; } = MediaInputKind.Any;
    public bool NeedsPrivateModel { get; set; }
    [ObservableProperty] private string _reasoningSummary = "Inherit";

    public string WantsMedia => NeedsMediaInput ? MediaCapability.Label(MediaKinds) : string.Empty;

    /// <summary>A role that needs a private model but is assigned a cloud one.</summary>
    public bool HasPrivacyConflict => NeedsPrivateModel && !string.IsNullOrWhiteSpace(ModelName) && !LocalAccelerator.IsLocal(string.Empty, ModelName);
}

/// <summary>A prompt waiting to be sent while the assistant is still busy.</summary>
public sealed class QueuedMessage
{
    public string Content { get; set; } = string.Empty;
    public DateTime QueuedAt { get; set; } = DateTime.Now;
    public List<string> Attachments { get; set; } = [];
}

/// <summary>A prompt of the conversation on show, as the request history card lists it.</summary>
public sealed record UserRequestRow(string Sender, DateTime Timestamp, string Content)
{
    public string FormattedTimestamp => Timestamp.ToLocalTime().ToString("MMM dd HH:mm");

    public static UserRequestRow From(ChatMessage message) => new("You", message.Timestamp, message.Content);
}

/// <summary>The toolbox widgets of one category.</summary>
public sealed class WidgetCategoryGroup
{
    public string Category { get; init; } = string.Empty;
    public IReadOnlyList<WidgetDefinition> Widgets { get; init; } = [];
    public string CountText => Widgets.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

/// <summary>A plugin found in a plugin folder, started and stopped through the plugin host.</summary>
public partial class LocalPluginRow(PluginManifest manifest) : ObservableObject
{
    public PluginManifest Manifest { get; } = manifest;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ActionText), nameof(StatusText))]
    public partial bool IsRunning { get; set; }

    public string ActionText => IsRunning ? "Stop" : "Start";
    public string StatusText => IsRunning ? "Running" : "Stopped";
}

/// <summary>The agent personas the chat can run as; the built-in one is the IDE's own agent.</summary>
public static class AgentPersonaManager
{
    public static AgentCard BuiltInChatAgent { get; } = new(AgentCatalog.Find(AgentCatalog.DefaultAgentId)!) { IsPrimary = true, IsInstalled = true };
}

/// <summary>The appearance choices saved between runs, as one app setting.</summary>
public sealed class AppearanceSettings
{
    public const string SettingKey = "appearance";

    public string Theme { get; set; } = Themes.ThemeManager.DefaultTheme;
    public string EditorTheme { get; set; } = string.Empty;
    public string UiFont { get; set; } = Themes.AppFontManager.DefaultUiFontName;
    public string CodeFont { get; set; } = Themes.AppFontManager.DefaultCodeFontName;
    public double Zoom { get; set; } = FontScale.DefaultZoom;
}

/// <summary>The program's version, as the assembly carries it.</summary>
public static class AppVersion
{
    public static string Number => typeof(AppVersion).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
}

/// <summary>One row of the spend breakdown: a provider's or model's calls, tokens, cost and credits.</summary>
public sealed class SpendSummaryRow
{
    public string Name { get; init; } = string.Empty;
    public int Calls { get; init; }
    public int InputTokens { get; init; }
    public int OutputTokens { get; init; }
    public decimal CostUsd { get; init; }
    public decimal CreditsUsd { get; init; }
    public string CostText => $"${CostUsd:0.0000}";
    /// <summary>What is left of the credit after the spend.</summary>
    public string BalanceText => $"${CreditsUsd - CostUsd:N2}";
}

/// <summary>A provider's credit and spend as the last fetch of the balance found them.</summary>
public sealed record ProviderBalanceRow(string Provider, string FetchedText, decimal UsedUsd, string RemainingText);

/// <summary>A fallback chain saved under a name; applying it makes it the active chain.</summary>
public sealed record FallbackChainPreset(string Name, FallbackConfiguration Chain)
{
    [System.Text.Json.Serialization.JsonIgnore]
    public string Summary => string.Join(" → ", Chain.Tiers.OrderBy(t => t.TierNumber).Select(t => $"{t.ProviderName}/{t.Model}"));
}

/// <summary>A model a tier's provider offers; ContextWindow is 0 where the catalogue does not say.</summary>
public sealed record ProviderModelOption(string Id, int ContextWindow = 0);

/// <summary>Credit the user bought from a provider, counted against that provider's spend.</summary>
public sealed class ProviderCredit
{
    public string Provider { get; init; } = string.Empty;
    public decimal AmountUsd { get; init; }
    public DateTime Timestamp { get; init; } = DateTime.UtcNow;
}

/// <summary>A TODO, FIXME, HACK or NOTE marker found in a source file.</summary>
public sealed class TodoItem
{
    public string Tag { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public string FilePath { get; init; } = string.Empty;
    public int Line { get; init; } = 1;
    public string LocationText => $"{Path.GetFileName(FilePath)}:{Line}";

    public string TagColor => Tag switch
    {
        "TODO" => "#58A6FF",
        "FIXME" => "#F85149",
        "HACK" => "#F5A524",
        _ => "#8B949E",
    };
}

/// <summary>A file a queued message carries, attached to the AI context when the message is sent.</summary>
public sealed record AttachmentDraft(string FilePath)
{
    public static AttachmentDraft FromQueueAttachment(string filePath) => new(filePath);
}

/// <summary>The auto-continue limits as the settings view saves them.</summary>
public sealed record AutoContinueConfig(int MaxTurns, int StuckThreshold);

/// <summary>Whose fallback chain a config is.</summary>
public enum FallbackScope
{
    User
}

/// <summary>One tier of a saved fallback chain, in chain order.</summary>
public sealed record FallbackTierConfigEntry(
    int Order, string Provider, string Model, ReasoningSetting? Reasoning, bool Enabled, int MaxAttempts,
    string BaseUrl, string ApiKey, int TimeoutSeconds);

/// <summary>A fallback chain as the fallback view saves it; PipelineName names a custom pipeline's chain.</summary>
public sealed record FallbackScopeConfig(
    FallbackScope Scope, bool Enabled, int MaxTotalSteps, FallbackTerminalStrategy TerminalStrategy,
    IReadOnlyList<FallbackTierConfigEntry> Tiers, string? PipelineName = null);

/// <summary>One step of a custom fallback pipeline: the model that leads it, its turn budget and attempts.</summary>
public sealed class FallbackPipelineItem
{
    public int Order { get; set; }
    public bool Enabled { get; set; }
    public ModelTemplate LeaderTemplate { get; set; } = new();
    public int TurnBudgetPerTurn { get; set; }
    public int MaxAttempts { get; set; }
}

/// <summary>A provider's model with the reasoning effort it runs at.</summary>
public sealed class ModelTemplate
{
    public string ProviderId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ReasoningEffort { get; set; } = string.Empty;
}
