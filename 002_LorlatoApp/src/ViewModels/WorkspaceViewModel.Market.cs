using System.Collections.ObjectModel;
using System.Text.Json;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>The MCP market's search and the context budget's export and import, over the state WorkspaceViewModel.8.cs declares.</summary>
public partial class WorkspaceViewModel
{
    private const string ContextBudgetSettingKey = "context-budget-config";

    /// <summary>The seeded MCP market narrowed by McpMarketSearch (name, category, description or a tool).</summary>
    private void ApplyMcpMarketFilter()
    {
        var query = McpMarketSearch?.Trim() ?? string.Empty;
        McpMarketCatalog = new ObservableCollection<McpMarketEntry>(McpMarketSeed.SeedEntries()
            .Where(e => WorkspaceHelpers.MatchesSearchWithTags(query, e.ExposedTools, e.Name, e.Category, e.Description)));
    }

    public string ExportContextBudgetConfigJson() => JsonSerializer.Serialize(ContextBudgetConfig, ConfigJsonOptions);

    /// <summary>Replaces the context budget; malformed JSON throws and changes nothing.</summary>
    public void ImportContextBudgetConfigJson(string json)
    {
        ContextBudgetConfig = JsonSerializer.Deserialize<ContextBudgetConfiguration>(json)
            ?? throw new JsonException("The file holds no context budget configuration.");
        PersistSetting(ContextBudgetSettingKey, ExportContextBudgetConfigJson());
        SetStatus($"Imported context budget ({ContextBudgetConfig.MaxContextTokens:N0} tokens).");
    }
}
