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
    public string ReasoningSummary { get; set; } = "Inherit";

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

/// <summary>The toolbox widgets of one category.</summary>
public sealed class WidgetCategoryGroup
{
    public string Category { get; init; } = string.Empty;
    public IReadOnlyList<WidgetDefinition> Widgets { get; init; } = [];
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
