using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text.Json;
using Avalonia.Input.Platform;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The composer (prompt text, recall of earlier prompts, files attached to the AI context), the
/// reasoning dial, the active model, the terminal line and the marketplace list.
/// </summary>
public partial class WorkspaceViewModel
{
    /// <summary>The composer's text.</summary>
    [ObservableProperty] public partial string InputPrompt { get; set; } = string.Empty;

    /// <summary>Prompts sent in this session, walked with Up and Down in the composer.</summary>
    private readonly PromptHistory _promptHistory = new();

    /// <summary>The files of the project tree marked for the AI context.</summary>
    [ObservableProperty] public partial ObservableCollection<ProjectFileItem> IncludedContextFiles { get; set; } = [];

    [ObservableProperty] public partial ThinkingMode SelectedThinkingMode { get; set; } = ThinkingMode.Auto;

    [ObservableProperty] public partial ReasoningEffort SelectedReasoningEffort { get; set; } = ReasoningEffort.Medium;

    /// <summary>Every marketplace item, the built-in catalog first; FilteredMarketplaceItems is what the list shows.</summary>
    public ObservableCollection<MarketplaceItem> MarketplaceItems => _marketplaceItems ??= SeedMarketplace();

    private ObservableCollection<MarketplaceItem>? _marketplaceItems;

    /// <summary>MarketplaceItems narrowed by category and search text; all of them until a filter is set.</summary>
    public IReadOnlyList<MarketplaceItem> FilteredMarketplaceItems => (IReadOnlyList<MarketplaceItem>?)_filteredMarketplaceItems ?? MarketplaceItems;

    private List<MarketplaceItem>? _filteredMarketplaceItems;

    private ObservableCollection<MarketplaceItem> SeedMarketplace()
    {
        var items = new ObservableCollection<MarketplaceItem>(MarketplaceCatalog.SeedMarketplaceItems());
        items.CollectionChanged += (_, _) => ApplyMarketplaceFilter();
        return items;
    }

    [ObservableProperty] public partial string MarketplaceSearchQuery { get; set; } = string.Empty;

    /// <summary>Records a sent prompt so the composer can recall it.</summary>
    public void RememberPrompt(string prompt) => _promptHistory.Add(prompt);

    /// <summary>The prompt before the one shown (the composer's draft is kept); null at the oldest.</summary>
    public string? RecallPreviousPrompt() => _promptHistory.Previous(InputPrompt);

    /// <summary>The prompt after the one shown, then the draft; null when not walking.</summary>
    public string? RecallNextPrompt() => _promptHistory.Next();

    /// <summary>Marks a file for the AI context: in the project tree when it is there, else as a loose entry.</summary>
    public void AttachFilePathToContext(string path)
    {
        var full = Path.GetFullPath(path);
        var node = ProjectRoot is null ? null : FindProjectItem(ProjectRoot, full);
        if (node is not null)
        {
            node.IsIncludedInContext = true;
        }
        else if (IncludedContextFiles.All(f => f.FullPath != full))
        {
            IncludedContextFiles.Add(new ProjectFileItem { Name = Path.GetFileName(full), FullPath = full, RelativePath = full, IsIncludedInContext = true });
        }
        RefreshIncludedContextFiles();
    }

    /// <summary>Takes a file out of the AI context (its chip's remove button).</summary>
    [RelayCommand]
    private void RemoveFromContext(ProjectFileItem? file)
    {
        if (file is null) return;
        file.IsIncludedInContext = false;
        RefreshIncludedContextFiles();
    }

    /// <summary>Puts a message's text on the clipboard of the window showing this view model.</summary>
    [RelayCommand]
    private async Task CopyChatMessageAsync(ChatMessage? message)
    {
        if (message is not null && ShowingWindow?.Clipboard is { } clipboard)
        {
            await clipboard.SetTextAsync(message.Content);
        }
    }

    private static ProjectFileItem? FindProjectItem(ProjectFileItem item, string fullPath)
        => item.FullPath == fullPath ? item : item.Children.Select(c => FindProjectItem(c, fullPath)).FirstOrDefault(f => f is not null);

    /// <summary>Rebuilds the included list from the tree, keeping attached files from outside it.</summary>
    private void RefreshIncludedContextFiles()
    {
        var included = new List<ProjectFileItem>();
        ProjectRoot?.CollectIncludedFiles(included);
        var outside = IncludedContextFiles.Where(f => f.IsIncludedInContext && (ProjectRoot is null || FindProjectItem(ProjectRoot, f.FullPath) is null));
        IncludedContextFiles = new ObservableCollection<ProjectFileItem>(included.Concat(outside.ToList()));
    }

    /// <summary>Saves the reasoning dial under its app setting.</summary>
    private Task PersistReasoningDialAsync() => _workspaceService.SaveAppSettingAsync(ReasoningSettingKey,
        JsonSerializer.Serialize(new ReasoningSetting { Thinking = SelectedThinkingMode, Effort = SelectedReasoningEffort }));

    /// <summary>
    /// Picks the model the identity tile shows from the fallback tiers (loading the saved tiers of
    /// the chain in force when none are set): the first enabled tier, or for LocalGpuOnly the first
    /// on this machine.
    /// </summary>
    public async Task InitializeActiveModelAsync()
    {
        if (FallbackTiers.Count == 0 && await _workspaceService.LoadAppSettingAsync(FallbackChainSettingKey) is { Length: > 0 } saved)
        {
            ImportFallbackConfigJson(saved);
        }
        var tiers = FallbackTiers.Where(t => t.IsEnabled);
        if (SelectedRouterProfile == AiRouterProfile.LocalGpuOnly)
        {
            tiers = tiers.Where(t => WorkspaceHelpers.IsLocalProvider(t.ProviderName, t.BaseUrl));
        }
        var tier = tiers.OrderBy(t => t.TierNumber).FirstOrDefault();
        ActiveProviderName = tier?.ProviderName ?? string.Empty;
        ActiveModelName = tier?.Model ?? string.Empty;
    }

    /// <summary>True while the terminal line takes a line: false only while one is handed to the Terminal view's shell.</summary>
    [ObservableProperty] public partial bool IsTerminalInputPending { get; set; } = true;

    /// <summary>Runs a command line through the system shell in the workspace folder and returns its exit code.</summary>
    private async Task<int> RunShellCommandAsync(string command)
    {
        var start = OperatingSystem.IsWindows()
            ? new ProcessStartInfo("cmd.exe") { ArgumentList = { "/c", command } }
            : new ProcessStartInfo("/bin/sh") { ArgumentList = { "-c", command } };
        start.WorkingDirectory = Workspace?.RootPath ?? Environment.CurrentDirectory;
        start.RedirectStandardOutput = start.RedirectStandardError = true;
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        TerminalOutput += await output + await error;
        return process.ExitCode;
    }

    // ---- Agents ---------------------------------------------------------------------------

    /// <summary>The agent catalogue; the built-in chat agent is the primary one at start.</summary>
    public ObservableCollection<AgentCard> Agents => _agents ??=
        new(AgentCatalog.All().Select(agent => agent.Id == PrimaryAgent.Id ? PrimaryAgent : new AgentCard(agent)));

    private ObservableCollection<AgentCard>? _agents;

    /// <summary>Runs the agent's planned install command; the agent's probe then says whether its runtime is there.</summary>
    private async Task<(bool Success, bool RuntimeBinaryAvailable)> InstallRuntimeAsync(ExternalAgentDefinition agent)
    {
        var (command, _) = AgentInstallPlanner.PlanInstall(agent);
        var success = command.Length > 0 && await RunShellCommandAsync(command) == 0;
        return (success, agent.ProbeCommand.Length > 0 && await RunShellCommandAsync(agent.ProbeCommand) == 0);
    }

    /// <summary>Marks each agent with a probe command installed when the probe succeeds.</summary>
    private async Task RefreshRuntimeStatusesAsync()
    {
        foreach (var card in Agents.Where(card => card.Definition.ProbeCommand.Length > 0))
        {
            card.IsInstalled = await RunShellCommandAsync(card.Definition.ProbeCommand) == 0;
        }
    }

    // ---- Questions and approvals of the chat ---------------------------------------------------

    /// <summary>True while the composer holds a prompt.</summary>
    public bool CanSend => !string.IsNullOrWhiteSpace(InputPrompt);

    /// <summary>The reply whose question card still waits for an answer; null when none does.</summary>
    public ChatMessage? PendingAgentQuestion => ChatMessages.LastOrDefault(message => message.Question is not null && !message.QuestionDismissed);

    /// <summary>The last reply while diff chunks of it wait to be accepted or rejected; null otherwise.</summary>
    private ChatMessage? PendingApproval => ChatMessages.LastOrDefault() is { } reply && reply.DiffChunks.Any(chunk => !chunk.IsApplied && !chunk.IsRejected) ? reply : null;

    /// <summary>The reply waiting for its diff chunks to be decided; null when none is.</summary>
    [ObservableProperty] public partial ChatMessage? ApprovalRequest { get; set; }

    /// <summary>Shows the diff review panel; deciding a chunk closes it.</summary>
    [ObservableProperty] public partial bool IsDiffPanelVisible { get; set; }

    /// <summary>Closes the open question card, with the answer given or as skipped.</summary>
    private void FinishPendingQuestion(bool skipped, string? userResponse)
    {
        if (PendingAgentQuestion is not { } message)
        {
            return;
        }
        message.QuestionDismissed = true;
        message.QuestionChosenAnswer = skipped ? string.Empty : userResponse ?? string.Empty;
    }

    /// <summary>
    /// Sends the answer through the prompt pipeline as the next turn; a skipped question (null)
    /// lets the agent pick up where it stopped.
    /// </summary>
    private Task ResumeAfterAnswerAsync(ChatMessage question, string? answer)
    {
        InputPrompt = answer ?? _autoContinueCoordinator.GetNextContinuationPrompt();
        return SendPromptAsync();
    }

    /// <summary>Names the chat tab after the first line of a new chat's first prompt.</summary>
    private Task TryAutoGenerateChatTitleAsync()
    {
        if (ChatMessages.Count == 0 && !string.IsNullOrWhiteSpace(InputPrompt))
        {
            var firstLine = InputPrompt.Trim().Split('\n')[0].Trim();
            ChatTabTitle = firstLine.Length > 40 ? firstLine[..40] + "…" : firstLine;
        }
        return Task.CompletedTask;
    }

    /// <summary>Narrows the marketplace list to the chosen category and the search text.</summary>
    private void ApplyMarketplaceFilter()
    {
        var query = MarketplaceSearchQuery?.Trim() ?? string.Empty;
        _filteredMarketplaceItems = MarketplaceItems.Where(i =>
            (SelectedMarketplaceCategoryFilter is null || i.Category == SelectedMarketplaceCategoryFilter)
            && WorkspaceHelpers.MatchesSearchWithTags(query, i.Tags, i.Name, i.Description)).ToList();
        OnPropertyChanged(nameof(FilteredMarketplaceItems));
    }

    private const string ContainerRefreshSettingKey = "container-refresh-seconds";

    /// <summary>Lists the containers of the first detected runtime every ContainerRefreshSeconds while the Containers view shows.</summary>
    private void StartContainerAutoRefresh()
    {
        if (!AutoRefreshContainers || _containerRefreshTimer is not null)
        {
            return;
        }
        var seconds = Math.Clamp(ContainerRefreshSeconds, ContainerRefreshSecondsMin, ContainerRefreshSecondsMax);
        _containerRefreshTimer = new Avalonia.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
        _containerRefreshTimer.Tick += async (_, _) => await RefreshContainersCommand.ExecuteAsync(null);
        _containerRefreshTimer.Start();
        _ = RefreshContainersCommand.ExecuteAsync(null);
    }

    /// <summary>Turning auto-refresh on in the Containers view starts the timer; turning it off stops it.</summary>
    partial void OnAutoRefreshContainersChanged(bool value)
    {
        _containerRefreshTimer?.Stop();
        _containerRefreshTimer = null;
        if (value && IsContainersViewActive) StartContainerAutoRefresh();
    }

    private Task PersistContainerRefreshSettingAsync()
        => _workspaceService.SaveAppSettingAsync(ContainerRefreshSettingKey, ContainerRefreshSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>The Databases view's model; built on first use from the program's database services.</summary>
    public DatabaseBrowserViewModel Databases => _databases ??= new DatabaseBrowserViewModel(_databaseService, _workspaceService, _databaseDiscovery);

    private DatabaseBrowserViewModel? _databases;
    private readonly IDatabaseService _databaseService;
    private readonly Lorlato.Infrastructure.Databases.DatabaseDiscoveryService _databaseDiscovery;
}
