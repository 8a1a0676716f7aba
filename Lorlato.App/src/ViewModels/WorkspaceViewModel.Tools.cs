using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// What the source-control, MCP, fallback and model-assignment commands of WorkspaceViewModel.GitAndAiCommands.cs
/// work on: the repository's status and the diff on show, outside MCP servers, the fallback
/// chain's order and custom pipelines, and the model each agent role runs on.
/// </summary>
public partial class WorkspaceViewModel
{
    // ---- Source control -------------------------------------------------------------------------

    /// <summary>The last read of the repository; the branch, the change lists and a log line follow it.</summary>
    [ObservableProperty] private GitStatus? _gitStatus;

    partial void OnGitStatusChanged(GitStatus? value)
    {
        CurrentBranch = value?.Branch ?? string.Empty;
        StagedChanges = new ObservableCollection<GitChangeItem>(value?.StagedChanges ?? []);
        UnstagedChanges = new ObservableCollection<GitChangeItem>(value?.UnstagedChanges ?? []);
        SystemLogsText += $"[{DateTime.UtcNow:HH:mm:ss}] [GIT] {CurrentBranch}: staged [{string.Join(", ", StagedChanges.Select(c => c.FilePath))}], changed [{string.Join(", ", UnstagedChanges.Select(c => c.FilePath))}]\n";
    }

    [ObservableProperty] private string? _selectedGitFilePath;

    [ObservableProperty] private string _originalGitDiffContent = string.Empty;

    [ObservableProperty] private string _modifiedGitDiffContent = string.Empty;

    private string ResolveGitWorkingDirectory() => Workspace?.RootPath ?? string.Empty;

    // ---- MCP servers --------------------------------------------------------------------------

    /// <summary>The registered tool McpTestToolName names.</summary>
    private McpToolDefinition? _selectedMcpTool;

    partial void OnMcpTestToolNameChanged(string value) =>
        _selectedMcpTool = _mcpBridge.GetRegisteredTools().FirstOrDefault(t => t.Name == value);

    /// <summary>The tools of the selected server, while it is connected.</summary>
    public IReadOnlyList<string> SelectedMcpServerTools => SelectedMcpServer is { } card
        ? _mcpBridge.GetRegisteredTools().Where(t => t.Name.StartsWith(card.ServerName + ".", StringComparison.Ordinal)).Select(t => t.Name).ToList()
        : [];

    /// <summary>Shows the server and puts its first tool up for a test.</summary>
    private void SelectMcpServerCore(McpServerCard? card)
    {
        SelectedMcpServer = card;
        OnPropertyChanged(nameof(SelectedMcpServerTools));
        McpTestToolName = SelectedMcpServerTools.FirstOrDefault() ?? string.Empty;
    }

    /// <summary>Connects the server (registering it from its card) and lists its tools, or disconnects it.</summary>
    private async void ToggleMcpServerConnectionCore(McpServerCard? card)
    {
        if (card is null)
        {
            return;
        }

        try
        {
            if (card.IsConnected)
            {
                await _mcpBridge.DisconnectServerAsync(card.ServerName);
                card.IsConnected = false;
                card.ToolCount = 0;
                SetStatus($"MCP server '{card.ServerName}' disconnected.");
            }
            else
            {
                // A server an extension registered keeps the environment it asks for.
                var definition = ToServerDefinition(card);
                definition.Environment = _mcpBridge.GetRegisteredServers().FirstOrDefault(s => s.Name == card.ServerName)?.Environment ?? [];
                _mcpBridge.RegisterServer(definition);
                card.ToolCount = (await _mcpBridge.ConnectServerAsync(card.ServerName)).Count;
                card.IsConnected = true;
                SetStatus($"MCP server '{card.ServerName}' connected ({card.ToolCount} tools).");
            }
        }
        catch (Exception ex)
        {
            SetStatus($"MCP server '{card.ServerName}' failed: {ex.Message}");
        }

        // The selected server's tool list follows its connection.
        if (ReferenceEquals(card, SelectedMcpServer))
        {
            SelectMcpServerCore(card);
        }
    }

    /// <summary>A URL is reached over HTTP; anything else is a command line started on stdio.</summary>
    private static McpServerDefinition ToServerDefinition(McpServerCard card)
    {
        if (Uri.TryCreate(card.CommandOrEndpoint, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http", StringComparison.Ordinal))
        {
            return new McpServerDefinition { Name = card.ServerName, Url = card.CommandOrEndpoint };
        }

        var words = Regex.Matches(card.CommandOrEndpoint, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
        return new McpServerDefinition { Name = card.ServerName, Command = words.FirstOrDefault() ?? string.Empty, Arguments = words.Skip(1).ToList() };
    }

    private async Task TestMcpToolCore(McpToolDefinition tool)
    {
        var result = await _mcpBridge.ExecuteToolAsync(new McpToolCall
        {
            ToolName = tool.Name,
            ArgumentsJson = string.IsNullOrWhiteSpace(McpTestArguments) ? "{}" : McpTestArguments,
        });
        McpTestResult = result.IsError ? $"Error: {result.Content}" : result.Content;
    }

    /// <summary>Lists the server (replacing one of the same name) and saves the list.</summary>
    private void AddMcpServer(McpServerCard card)
    {
        if (McpServers.FirstOrDefault(s => s.ServerName == card.ServerName) is { } existing)
        {
            McpServers.Remove(existing);
        }

        McpServers.Add(card);
        OnPropertyChanged(nameof(FilteredMcpServers));
        PersistSetting(McpServersSettingKey, ExportMcpConfigJson());
        SetStatus($"MCP server '{card.ServerName}' installed.");
    }

    private void InstallMcpFromSpec()
    {
        if (string.IsNullOrWhiteSpace(NewMcpName) || string.IsNullOrWhiteSpace(NewMcpCommand))
        {
            SetStatus("An MCP server needs a name and a command or URL.");
            return;
        }

        AddMcpServer(new McpServerCard
        {
            ServerName = NewMcpName.Trim(),
            Description = NewMcpDescription,
            TransportType = NewMcpTransport,
            CommandOrEndpoint = NewMcpCommand.Trim(),
        });
        NewMcpName = NewMcpCommand = NewMcpDescription = string.Empty;
    }

    private void InstallMcpFromMarketCore(McpMarketEntry entry) => AddMcpServer(new McpServerCard
    {
        ServerName = entry.Name,
        Description = entry.Description,
        TransportType = entry.TransportType,
        CommandOrEndpoint = entry.CommandOrEndpoint,
    });

    /// <summary>A repository the market lists installs as listed; another runs as its npm package from GitHub.</summary>
    private void InstallMcpFromGitHubCore()
    {
        var url = NewMcpGitHubUrl.Trim().TrimEnd('/');
        if (McpMarketSeed.SeedEntries().FirstOrDefault(e => string.Equals(e.GitHubUrl, url, StringComparison.OrdinalIgnoreCase)) is { } entry)
        {
            InstallMcpFromMarketCore(entry);
        }
        else if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Host == "github.com" && uri.AbsolutePath.Trim('/').Split('/') is [var owner, var repo])
        {
            AddMcpServer(new McpServerCard { ServerName = repo, Description = url, CommandOrEndpoint = $"npx -y github:{owner}/{repo}" });
        }
        else
        {
            SetStatus("Not a GitHub repository URL.");
            return;
        }

        NewMcpGitHubUrl = string.Empty;
    }

    // ---- Fallback chain and custom pipelines ------------------------------------------------------

    [ObservableProperty] private FallbackTerminalStrategy _fallbackTerminalStrategy;

    /// <summary>The custom pipeline being edited; empty for the plain chain.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNamedPipeline), nameof(IsCustomPipeline))]
    private string _fallbackSelectedPipelineName = string.Empty;

    public bool IsNamedPipeline => !string.IsNullOrWhiteSpace(FallbackSelectedPipelineName);

    public bool IsCustomPipeline => IsNamedPipeline;

    [ObservableProperty] private bool _hasUnsavedFallbackChanges;

    /// <summary>The steps of the pipeline being edited.</summary>
    public ObservableCollection<FallbackPipelineItem> FallbackPipelineEntries { get; } = [];

    [ObservableProperty] private FallbackPipelineItem? _selectedPipelineEntry;

    /// <summary>Called after the fallback config was saved.</summary>
    public Action? OnFallbackConfigSaved { get; set; }

    /// <summary>Keeps each tier's number its place in the chain.</summary>
    private void ReindexFallbackTierOrders()
    {
        for (var i = 0; i < FallbackTiers.Count; i++)
        {
            FallbackTiers[i].TierNumber = i + 1;
        }
    }

    private void MoveFallbackTier(FallbackTierItem? tier, int direction)
    {
        var from = tier is null ? -1 : FallbackTiers.IndexOf(tier);
        var to = WorkspaceHelpers.ResolveStepMoveTarget(from, FallbackTiers.Count, direction);
        if (to < 0)
        {
            return;
        }

        FallbackTiers.Move(from, to);
        ReindexFallbackTierOrders();
        SelectedFallbackTier = tier;
    }

    /// <summary>Lists the chain's tiers as the pipeline's steps.</summary>
    private void RefreshPipelinesList()
    {
        FallbackPipelineEntries.Clear();
        foreach (var tier in FallbackTiers)
        {
            FallbackPipelineEntries.Add(new FallbackPipelineItem
            {
                Order = tier.TierNumber,
                Enabled = tier.IsEnabled,
                MaxAttempts = tier.MaxAttempts,
                LeaderTemplate = new ModelTemplate { ProviderId = tier.ProviderName, Name = tier.Model, ReasoningEffort = tier.Reasoning?.Effort.ToString() ?? string.Empty },
            });
        }
    }

    private void SelectPipeline(string name)
    {
        FallbackSelectedPipelineName = name;
        SelectedPipelineEntry = null;
    }

    /// <summary>Makes the pipeline's steps the active chain, each on its provider's preset endpoint.</summary>
    private void SyncActiveFallbackWithPipeline()
    {
        FallbackTiers = new ObservableCollection<FallbackTierItem>(FallbackPipelineEntries.OrderBy(e => e.Order).Select(e => new FallbackTierItem
        {
            TierNumber = e.Order,
            ProviderName = e.LeaderTemplate.ProviderId,
            Model = e.LeaderTemplate.Name,
            BaseUrl = FallbackProviderPreset.AllPresets.FirstOrDefault(p => string.Equals(p.Name, e.LeaderTemplate.ProviderId, StringComparison.OrdinalIgnoreCase))?.BaseUrl ?? string.Empty,
            IsEnabled = e.Enabled,
            MaxAttempts = e.MaxAttempts,
            Reasoning = Enum.TryParse<ReasoningEffort>(e.LeaderTemplate.ReasoningEffort, true, out var effort) ? new ReasoningSetting { Effort = effort } : null,
        }));
        ReindexFallbackTierOrders();
    }

    // ---- Model per agent role ---------------------------------------------------------------------

    private const string ModelAssignmentsSettingKey = "model-assignments";

    /// <summary>One row per agent role: the model its sub-agent tasks run on and its reasoning effort.</summary>
    public ObservableCollection<AgentModelAssignment> ModelAssignments { get; } = new(Enum.GetValues<AgentRole>()
        .Select(WorkspaceHelpers.MapRoleToAssignmentName).Distinct()
        .Select(name => new AgentModelAssignment
        {
            RoleName = name,
            RoleDescription = WorkspaceHelpers.DescribeDagNode(name).Description,
            ModelName = WorkspaceHelpers.InheritFromAutoRouter,
        }));

    /// <summary>The model picked in the model picker.</summary>
    [ObservableProperty] private string? _selectedModel;

    /// <summary>The models a role can run on: the auto-router, the tiers' and the presets'.</summary>
    public IReadOnlyList<string> AssignableModels =>
    [
        .. new[] { WorkspaceHelpers.InheritFromAutoRouter }
            .Concat(FallbackTiers.Select(t => t.Model))
            .Concat(FallbackProviderPreset.AllPresets.SelectMany(p => p.RecommendedModels.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)))
            .Distinct(StringComparer.OrdinalIgnoreCase),
    ];

    /// <summary>
    /// The assignable models the model picker lists, narrowed by ModelPickerSearch; a list of its
    /// own, so narrowing it leaves the role rows' pickers (bound to AssignableModels) their models.
    /// </summary>
    public IReadOnlyList<string> FilteredModelPicker => [.. AssignableModels.Where(m => WorkspaceHelpers.MatchesSearch(ModelPickerSearch, m))];

    private void ApplyModelPickerFilter() => OnPropertyChanged(nameof(FilteredModelPicker));

    /// <summary>Opens the model picker for the role.</summary>
    private Task InvokeOpenModelPickRequestedAsync(AgentModelAssignment? assignment)
    {
        PendingModelAssignment = assignment;
        ApplyModelPickerFilter();
        return Task.CompletedTask;
    }

    /// <summary>Gives the named role (or the role the picker is open for) the picked model.</summary>
    private void AssignModelToModeCore(string? mode)
    {
        var assignment = ModelAssignments.FirstOrDefault(a => a.RoleName == mode) ?? PendingModelAssignment;
        if (assignment is null || string.IsNullOrWhiteSpace(SelectedModel))
        {
            return;
        }

        assignment.ModelName = SelectedModel;
        PendingModelAssignment = null;
        _ = SaveModelAssignmentsAsync();
        SetStatus($"{assignment.RoleName} runs on {SelectedModel}.");
    }

    /// <summary>Steps the role's reasoning effort: Inherit, then each effort from Minimal up, then Inherit again.</summary>
    private async Task CycleAgentReasoningEffortAsync(AgentModelAssignment? assignment)
    {
        if (assignment is null)
        {
            return;
        }

        var efforts = Enum.GetNames<ReasoningEffort>();
        var next = Array.IndexOf(efforts, assignment.ReasoningSummary) + 1;
        assignment.ReasoningSummary = next < efforts.Length ? efforts[next] : "Inherit";
        await SaveModelAssignmentsAsync();
    }

    /// <summary>The kinds of media a role's model can be asked to read.</summary>
    public IReadOnlyList<MediaInputKind> MediaInputKinds { get; } = Enum.GetValues<MediaInputKind>();

    /// <summary>Gives every role the role's model.</summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task ApplyModelToAllModesAsync(AgentModelAssignment? assignment)
    {
        if (assignment is null)
        {
            return;
        }

        foreach (var row in ModelAssignments)
        {
            row.ModelName = assignment.ModelName;
        }
        await SaveModelAssignmentsAsync();
        SetStatus($"Every role runs on {assignment.ModelName}.");
    }

    private Task SaveModelAssignmentsAsync() => _workspaceService.SaveAppSettingAsync(ModelAssignmentsSettingKey,
        JsonSerializer.Serialize(ModelAssignments.Select(a => new SavedModelAssignment(a.RoleName, a.ModelName, a.ReasoningSummary))));

    private async Task LoadModelAssignmentsAsync()
    {
        if (await _workspaceService.LoadAppSettingAsync(ModelAssignmentsSettingKey) is not { } json)
        {
            return;
        }

        foreach (var saved in JsonSerializer.Deserialize<List<SavedModelAssignment>>(json) ?? [])
        {
            if (ModelAssignments.FirstOrDefault(a => a.RoleName == saved.RoleName) is { } row)
            {
                row.ModelName = saved.ModelName;
                row.ReasoningSummary = saved.ReasoningSummary;
            }
        }
    }

    private sealed record SavedModelAssignment(string RoleName, string ModelName, string ReasoningSummary);

    /// <summary>
    /// The sub-agent pipeline's hooks: its task updates reach this view model's task list, and each
    /// task gets its role's system prompt (with the running workflow's directive) and router options
    /// from this window's router state, pinned to the model its role is assigned and run at the
    /// role's reasoning effort; each task's model call goes to the activity log.
    /// </summary>
    private void HookSubAgentOrchestrator()
    {
        _subAgentOrchestrator.TaskUpdated += OnSubAgentTaskUpdated;
        if (_subAgentOrchestrator is not Lorlato.Infrastructure.Services.SubAgentOrchestrator orchestrator)
        {
            return;
        }

        orchestrator.TaskAnswered = (task, decision) =>
            RecordModelCallAsync(decision.SelectedProvider, decision.SelectedModel, task.Description, task.ExecutionLogs[^1]);
        orchestrator.SystemPromptFor = task => WorkspaceHelpers.BuildRoleSystemPrompt(task, ActiveWorkflow);
        orchestrator.RouterOptionsFor = task =>
        {
            var assignment = ModelAssignments.FirstOrDefault(a => a.RoleName == WorkspaceHelpers.MapRoleToAssignmentName(task.AssignedRole));
            if (assignment is not null && task.AssignedModel == WorkspaceHelpers.InheritFromAutoRouter)
            {
                task.AssignedModel = assignment.ModelName;
            }

            var tiers = FallbackTiers.Where(t => t.IsEnabled).GroupBy(t => t.Model)
                .ToDictionary(g => g.Key, g => (g.First().ProviderName, g.First().Model, g.First().BaseUrl, (string?)g.First().ApiKey));
            var reasoning = Enum.TryParse<ReasoningEffort>(assignment?.ReasoningSummary, out var effort)
                ? new ReasoningSetting { Effort = effort }
                : EffectiveReasoning();
            return WorkspaceHelpers.BuildTaskRouterOptions(task, AutoRouterEnabled, SelectedRouterProfile, tiers, reasoning);
        };
    }
}
