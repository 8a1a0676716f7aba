using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Input;
#if WORKSPACE_WINDOW_FOREIGN // another product's window; only ExecutionModeCardTemplate below is built
using AvaloniaEdit.TextMate;
using Lorlato.App.Services;
using Textmate = AvaloniaEdit.TextMate.TextMateTextEditor;
using TmGrammar = TextMateSharp.Grammars;
using Lorlato.App.ViewModels.Workspace;
using Lorlato.Application.AI;
using System.Linq;
using System;
using Lorlato.Core.Domain.AI;
using Lorlato.Core.Domain.Execution;
using Avalonia.Threading;
using Lorlato.App.Renderer;
using System.IO;
#endif

namespace Lorlato.App.Views;

/// <summary>
/// VS Code Secondary Side Bar para Workspace IDE.
/// Usa nativamente ExecutionTabsView para máxima robustez operativa.
/// </summary>
public partial class WorkspaceWindow : Window
{
#if WORKSPACE_WINDOW_FOREIGN // another product's window; only ExecutionModeCardTemplate below is built
    public WorkspaceWindow(Lorlato.App.ViewModels.Workspace.WorkspacePreferencesState? prefs = null)
    {
        InitializeComponent();
        // Missing preferences fall back to a default state, so every panel flag and path below
        // comes from a single object.
        var preferences = prefs ?? new Lorlato.App.ViewModels.Workspace.WorkspacePreferencesState();
        _explorerVisible = preferences.ExplorerVisible;
        _agentPanelVisible = preferences.AgentPanelVisible;
        _editorVisible = preferences.EditorVisible;
        _inspectorVisible = preferences.InspectorVisible;
        _terminalVisible = preferences.TerminalVisible;
        var modePath = preferences.LegacyWorkspaceModePath;
        var modeLogs = preferences.LegacyWorkspaceModeLogs;
        
        Title = $"Lorlato IDE — {modePath}";
        WorkspacePathText.Text = modePath;
        PreviewDiagnostics = new Services.Preview.IacAutoPreviewController(preferences, new AvaloniaWebViewCacheCleaner(this));
        // Diagnostics events can fire from any thread, so each UI update is posted to the
        // dispatcher.
        PreviewDiagnostics.DiagnosticsChanged += () => Dispatcher.UIThread.Post(UpdatePreviewDiagnostics);
        GitHubDiagnostics = new Services.GitHub.GitHubConnectionController(preferences);
        GitHubDiagnostics.DiagnosticsChanged += () => Dispatcher.UIThread.Post(UpdateGitHubDiagnostics);
        AutonomousLoop = new Services.Operations.AutonomousTaskLoopController(preferences);
        AutonomousLoop.DiagnosticsChanged += () => Dispatcher.UIThread.Post(UpdateAutonomousLoopUi);

        _globalFilesModel = new Lorlato.App.Models.Files.OperationalFilesModel(
            modePath,
            new Lorlato.App.Services.Files.LocalOperationalFileReader());
        
        // Permitir cerrar también con Ctrl+Backspace (en Windows) además de Escape.
        KeyDown += (_, ev) =>
        {
            if (ev.Key == Avalonia.Input.Key.Escape ||
                (ev.Key == Avalonia.Input.Key.Back && ev.KeyModifiers.HasFlag(Avalonia.Input.KeyModifiers.Control)))
            {
                // The session is saved before the window swap and Close, so the layout is stored
                // while the controls still exist.
                Services.Governance.WorkspaceSession.Current.Save(GetWorkspaceSessionState());
                if (Avalonia.Application.Current?.ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime d)
                {
                    var startupWindow = new Views.StartupWindow();
                    d.MainWindow = startupWindow;
                    startupWindow.Show();
                }
                Close();
                ev.Handled = true;
            }
        };
        
        _modeClient = new Lorlato.Client.ModePilotClient(Services.Workspace.LorlatoHost.McpServer.GetTaskService());
        
        try
        {
            // Only assigning the log callback is inside the try; a failure while building the
            // client above is not caught here.
            _modeClient.OnLog = m => Console.WriteLine($"[Client] {m}");
        }
        catch { /* Silently ignore client init errors */ }
        
        EventLogsList.ItemsSource = _logs;
        
        // Iniciamos en estado Preview Activo
        WorkspaceViewModel.IsPreReportStateActive = true;

        var commandPalette = new Services.CommandPalette.ExecutionCommandPaletteController();
        commandPalette.Attach(this, ExecutePaletteCommand);
        AttachWorkspacePollingLifecycle();

        Services.TerminalThemeService.Current.Changed += OnTerminalThemeChanged;
        Closed += (_, _) => Services.TerminalThemeService.Current.Changed -= OnTerminalThemeChanged;
        GlobalTerminal.Icon = Assets.Terminal.IconSource.Create(18, new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF16222F")), new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FF39D0E8")), new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#FFA8B1BD")));
        ApplyWorkspaceTerminalSkin();
        
        // Cargar logo
        if (LogoImage != null)
            LogoImage.Source = Assets.Logo.LorlatoLogoFactory.CreateBitmap(96);
        UpdateLayoutVisibility();
        for (int i = 0; i < 15; i++) Logo.AddHommageHistory();
        GlobalTerminal.Start("Lorlato AI Runtime v" + GetRuntimeVersion() + "\r\nType 'help' for available commands.\r\n\r\n> ");
        AddLogHistory("[INIT]", "MODEPILOT WORKSPACE INITIALIZATION INITIATED.");
        AddLogHistory("[HOST]", $"WIN32 KERNEL TUNED FOR {modePath}");
        _ = LoadDashboardMetrics();

        // Inicializar controlador de chat
        InitChatController();
        
        // Cargar estado de MCPs
        LoadMcpStatus();
        LoadBackendDiagnostics();
        LoadEthicsDiagnostics();
        LoadOperationalLedgerDiagnostics();
        LoadEvidenceBundleDiagnostics();
        LoadLocalHttpDiagnostics();
        LoadMonitorLocalDiagnostics();
        GitHubDiagnostics.NotifyChanged();
        PreviewDiagnostics.Refresh();
        AutonomousLoop.NotifyChanged();
        
        // Inject Settings ViewModel
        _viewModel.Settings = new Lorlato.App.ViewModels.SettingsViewModel();
        SettingsOverlay.DataContext = _viewModel.Settings;

        SetContextualPlaceholder(Policy);
        ApplyGlobalTerminalStyle();
        RefreshGlobalMetrics();
        RefreshGlobalExecutionState();

        // Operational Files V1: wire click handler once the tree view is available
        // and trigger the first load from the operational source of truth.
        if (OperationalFiles != null)
        {
            OperationalFiles.FileOpenRequested += (_, node) =>
            {
                // A file is opened only if the node carries a path that still exists on disk;
                // directories and files removed since the tree loaded are ignored.
                if (node.AbsolutePath is string path && File.Exists(path))
                    _ = ShowFileInEditor(path);
            };
        }
        _ = RefreshGlobalFilesAsync();

        // Handle mode changes from pills - re-runs evidence summary with new mode
        WorkspaceViewModel.PropertyChanged += (s, e) =>
        {
            // Only a change to the Summary mode, matched case-insensitively, reloads the report;
            // other mode changes do nothing here.
            if (e.PropertyName == nameof(Lorlato.App.ViewModels.Workspace.WorkspaceViewModel.CurrentMode)
             && global::System.MemoryExtensions.Equals(WorkspaceViewModel.CurrentMode, "Summary", global::System.StringComparison.OrdinalIgnoreCase))
            {
                _ = LoadGlobalReport();
            }
        };
        
        // Screens and Panel Icons
        InitializeWorkspaceScreens();
        
        // Cargar Reporte Automático Inicial
        _ = LoadGlobalReport();
        
        // Restaurar Overlay
        UpdateTreeVisibility();

            // ── Workspace Density Setup (Phase S12 UI) ─────────────────────────────
            TopTabEditor.Click    += (_, _) => TopTabsContainer.IsVisible = !TopTabsContainer.IsVisible;
            TopTabPreview.Click   += (_, _) => PreviewScreen.IsVisible   = !PreviewScreen.IsVisible;
            TopTabReports.Click   += (_, _) => ExecutionReportScreen.IsVisible = !ExecutionReportScreen.IsVisible;
            TopTabGovernance.Click += (_, _) => GovernanceScreen.IsVisible = !GovernanceScreen.IsVisible;
            
            // Sidebar Nav Constraints
            SidebarNavEditor.Click    += (_, _) => TopTabsContainer.IsVisible = true;
            SidebarNavPreview.Click   += (_, _) => PreviewScreen.IsVisible   = true;
            SidebarNavReports.Click   += (_, _) => ExecutionReportScreen.IsVisible = true;
            SidebarNavGovernance.Click += (_, _) => GovernanceScreen.IsVisible = true;

            // Panel Controls
            ExplorerToggleBtn.Click += (_, _) => { _explorerVisible = !_explorerVisible; UpdateLayoutVisibility(); };
            AgentToggleBtn.Click += (_, _) => { _agentPanelVisible = !_agentPanelVisible; UpdateLayoutVisibility(); };
            EditorToggleBtn.Click += (_, _) => { _editorVisible = !_editorVisible; UpdateLayoutVisibility(); };
            TerminalToggleBtn.Click += (_, _) => { _terminalVisible = !_terminalVisible; UpdateLayoutVisibility(); };
            InspectorToggleBtn.Click += (_, _) => { _inspectorVisible = !_inspectorVisible; UpdateLayoutVisibility(); };
            // The reset restores every panel and the default splitter sizes, 520 and 460, which
            // are the same values the double-tap handlers below use.
            ResetLayoutBtn.Click += (_, _) => { _explorerVisible = true; _agentPanelVisible = true; _editorVisible = true; _inspectorVisible = true; _terminalVisible = true; AgentLeft = 520; CenterWidth = 460; UpdateLayoutVisibility(); };
            AgentLeftSplitter.DoubleTapped += (_, _) => AgentLeft = 520;
            CenterPaneSplitter.DoubleTapped += (_, _) => CenterWidth = 460;
            
            ToggleExpandBtn.Click += (sender, args) => { ToggleFullscreenPanel("AgentDock"); };
            
            // Populate settings view + panels
            _ = LoadTokenUsage();
            LoadPluginsRegistry();
            _ = RefreshPanelsAsync();
            
            AttachExecutionListeners();
            // The session is restored after all handlers and listeners are attached, so the
            // restored state passes through the same wiring as user actions.
            Services.Governance.WorkspaceSession.Current.Restore(this);

            InitializeGlobalSearch();
            InitializeNotifications();
           }

    // Search State
    private System.Collections.Generic.List<(double intensity, int index)> _searchResults = new();
    private int _currentSearchIndex = -1;
    private bool _searchCaseSensitive = false;

    private void AttachTerminalEvents(ConsoleBackends.WorkspaceTerminalSession term, bool isGlobal)
    {
        // Terminal events can arrive off the UI thread, so log updates are posted to the
        // dispatcher.
        term.CommandExecuted += (cmd, ex) => Dispatcher.UIThread.Post(() =>
        {
            var status = ex ? "[ERROR]" : "[OK]";
            AddLogHistory("[CLI]", $"{status} Exec: {cmd}");
        });

        term.OutputReceived += (s) => Dispatcher.UIThread.Post(() =>
        {
            string? tag = null;
            // Tagging is a plain substring check, so words such as "token" or "book" also match
            // "ok"; error and fail are tested first, so output containing both kinds of word gets
            // the error tag.
            if (s.Contains("error", StringComparison.OrdinalIgnoreCase) || s.Contains("fail", StringComparison.OrdinalIgnoreCase))
                tag = "tag-err";
            else if (s.Contains("success", StringComparison.OrdinalIgnoreCase) || s.Contains("ok", StringComparison.OrdinalIgnoreCase))
                tag = "tag-ok";
            
            AddLogHistory("[STDOUT]", s.TrimEnd(), tag);
        });
        
        if (isGlobal)
        {
            // These metric refreshes run on whichever thread raises the event, without going
            // through the dispatcher.
            term.CommandExecuted += (cmd, ex) => RefreshGlobalMetrics();
            term.OutputReceived += (s) => RefreshGlobalMetrics();
        }
        else
        {
            term.CommandExecuted += (cmd, ex) => RefreshAuxMetrics();
            term.OutputReceived += (s) => RefreshAuxMetrics();
        }
    }

    private void InitializeGlobalSearch()
    {
        var bindings = Services.UiPreferencesService.Current.EditorKeyBindings;
        
        // MCU -> Event on TextView.PointerOverTextView (Hover coordinate search)
        GlobalTerminal.OutputTextView.PointerOverTextView += (s, e) =>
        {
            if (_searchResults.Count == 0 || GlobalTerminal.OutputTextView.Document == null) return;

            var pos = e.GetPosition(GlobalTerminal.OutputTextView);
            // The pointer's Y is relative to the viewport, so the scroll offset is added to reach
            // document coordinates before the visual line lookup.
            var visualLine = GlobalTerminal.OutputTextView.GetVisualLineFromVisualTop(pos.Y + GlobalTerminal.OutputTextView.VerticalOffset);
            if (visualLine == null) return;
            
            int lineIndex = visualLine.FirstDocumentLine.LineNumber - 1;
            
            // A hit is found by line index alone; if a line has several hits, only the first one
            // listed is used.
            var match = _searchResults.FirstOrDefault(r => r.index == lineIndex);
            if (match != default)
            {
                // Hover shows only the single hit on the hovered line, with the same
                // intensity-to-heat mapping PerformSearch uses, so the strip's points stay
                // consistent between hover and search.
                double intensity = 1.0 - (match.intensity / 4.0);
                SearchHeatmapStrip.HeatmapPoints = new[] { new Controls.HeatmapPoint { Ratio = match.intensity / 5.0, Intensity = intensity } };
            }
            else
            {
                // Moving the pointer over a line with no hit clears the strip, so after hovering,
                // the full set of points from PerformSearch is no longer shown until the next
                // search.
                SearchHeatmapStrip.HeatmapPoints = Array.Empty<Controls.HeatmapPoint>();
            }
        };

        SearchHeatmapStrip.PointRequested += (point) =>
        {
            double documentHeight = GlobalTerminal.OutputTextView.DocumentHeight;
            // The point's Ratio is scaled by the current document height to get a scroll offset,
            // so a Ratio of 0.4 scrolls to 40% of the document's height.
            double offset = point.Ratio * documentHeight;
            GlobalTerminal.OutputTextView.ScrollToVerticalOffset(offset);
        };

        GlobalSearchCloseBtn.Click += (_, _) => GlobalSearchOverlay.IsVisible = false;
        
        GlobalTerminal.OutputTextView.KeyDown += (_, e) =>
        {
            // The configured find shortcut is compared against the key's enum name only, with no
            // modifiers; Ctrl+F always opens search as well.
            if (e.Key.ToString() == bindings.FindShortcut || (e.Key == Avalonia.Input.Key.F && e.KeyModifiers.HasFlag(Avalonia.Input.KeyModifiers.Control)))
            {
                GlobalSearchOverlay.IsVisible = true;
                GlobalSearchInput.Focus();
                e.Handled = true;
            }
        };

        GlobalSearchNextBtn.Click += (_, _) => NextSearchResult();
        GlobalSearchPrevBtn.Click += (_, _) => PrevSearchResult();
        GlobalSearchCaseBtn.Click += (_, _) => ToggleCaseSensitivity();
        GlobalSearchActionBtn.Click += (_, _) => PerformSearch(GlobalSearchInput.Text ?? "");

        GlobalSearchInput.KeyDown += (_, e) =>
        {
            if (e.Key == Avalonia.Input.Key.Enter)
            {
                if (_searchResults.Count > 0 && (e.KeyModifiers & KeyModifiers.Shift) != 0)
                    PrevSearchResult();
                else if (_searchResults.Count > 0)
                    NextSearchResult();
                else
                    PerformSearch(GlobalSearchInput.Text ?? "");
                e.Handled = true;
            }
            else if (e.Key == Avalonia.Input.Key.Escape)
            {
                GlobalSearchOverlay.IsVisible = false;
                GlobalTerminal.OutputTextView.Focus();
                e.Handled = true;
            }
        };

        // Asynchronous Dirty-Line Optimization (Debounced)
        global::Avalonia.Threading.DispatcherTimer? _searchDebounce = null;
        // Each keystroke stops and replaces the pending timer, so a search runs only once typing
        // has paused for 250 ms; typing "abc" quickly triggers a single search for "abc".
        GlobalSearchInput.TextChanged += (_, _) =>
        {
            _searchDebounce?.Stop();
            _searchDebounce = new global::Avalonia.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(250)
            };
            _searchDebounce.Tick += (_, _) =>
            {
                // The timer stops itself on its first tick, so each pause in typing runs at most
                // one search.
                _searchDebounce.Stop();
                PerformSearch(GlobalSearchInput.Text ?? "");
            };
            _searchDebounce.Start();
        };
    }

    private void PerformSearch(string query)
    {
        var engine = GlobalTerminal.Assets.SearchEngine;
        var doc = GlobalTerminal.OutputTextView.Document;
        if (doc == null) return;

        var rules = new System.Collections.Generic.List<Lorlato.App.Services.Terminal.TerminalHighlightRule>();
        // An empty or whitespace query leaves the rule list empty; compiling that empty list is
        // what clears earlier highlights and yields no results.
        if (!string.IsNullOrWhiteSpace(query))
        {
            rules.Add(new Lorlato.App.Services.Terminal.TerminalHighlightRule
            {
                Foreground = "#FFE5C07B",
                Background = "#4050FA7B",
                IsCaseSensitive = _searchCaseSensitive,
                RegexPattern = _searchCaseSensitive ? query : "(?i)" + query
            });
        }
        
        engine.PrecompileRules(rules);

        var globalRes = engine.Evaluate(doc.Text);
        _searchResults.Clear();
        foreach (var res in globalRes)
        {
            // Engine line numbers are 1-based while stored indices are 0-based, to match the
            // document line lookup in the hover handler and ScrollToSearchLine.
            _searchResults.Add((res.Intensity, res.LineNumber - 1));
        }
        // A new search always resets the cursor to the first hit, or to -1 when nothing matched,
        // so Next and Prev start from a known position.
        _currentSearchIndex = _searchResults.Count > 0 ? 0 : -1;
        
        // Each hit's strip position comes from its intensity, not its line: intensity 2 gives
        // Ratio 0.4 and heat 1 - 2/4 = 0.5. Intensity 0 gives heat 1.0, and intensity 4 or above
        // gives 0 or less.
        SearchHeatmapStrip.HeatmapPoints = _searchResults.Select(r => new Controls.HeatmapPoint
        {
            Ratio = r.intensity / 5.0,
            // Mapping hit intensity to heat: lower intensity = higher heat (intense red), higher intensity = normal cyan
            Intensity = 1.0 - (r.intensity / 4.0) 
        }).ToArray();
    }

    private void ToggleCaseSensitivity()
    {
        _searchCaseSensitive = !_searchCaseSensitive;
        GlobalSearchCaseBtn.Opacity = _searchCaseSensitive ? 1.0 : 0.6;
        PerformSearch(GlobalSearchInput.Text ?? "");
    }

    private void NextSearchResult()
    {
        if (_searchResults.Count == 0) return;
        // Wraps from the last hit back to the first; the Count check above keeps the modulo from
        // dividing by zero.
        _currentSearchIndex = (_currentSearchIndex + 1) % _searchResults.Count;
        ScrollToSearchLine(_searchResults[_currentSearchIndex].index);
    }

    private void PrevSearchResult()
    {
        if (_searchResults.Count == 0) return;
        _currentSearchIndex--;
        // Wraps from the first hit to the last, mirroring NextSearchResult.
        if (_currentSearchIndex < 0) _currentSearchIndex = _searchResults.Count - 1;
        ScrollToSearchLine(_searchResults[_currentSearchIndex].index);
    }

    private void ScrollToSearchLine(int lineIndex)
    {
        // The index can be stale if the terminal output changed after the search, so it is
        // bounds-checked against the live document before scrolling.
        if (lineIndex >= 0 && lineIndex < GlobalTerminal.OutputTextView.Document.Lines.Count)
        {
            var line = GlobalTerminal.OutputTextView.Document.Lines[lineIndex];
            // ScrollToLine takes a 1-based line number, hence the +1 on the stored 0-based index.
            GlobalTerminal.OutputTextView.ScrollToLine(lineIndex + 1);
        }
    }

    private void OnTerminalThemeChanged(object? sender, object? e) => ApplyWorkspaceTerminalSkin();

    private void ApplyWorkspaceTerminalSkin()
    {
        var appearance = new Lorlato.App.Renderer.TerminalAppearanceSkinService().GetCurrent();
        var workspaceSkin = new Lorlato.App.Renderer.TerminalSkinPolicy().CreateAppProfile(appearance);
        var accentProfile = new XtermThemeProfileApplier()
            .ApplyAccent(workspaceSkin.Profile, appearance.AccentColor);

        GlobalTerminal.TerminalProfile = accentProfile;
        GlobalTerminal.ScrollbackLines = appearance.ScrollbackLines;
        GlobalTerminal.BellAudio = appearance.BellAudio;
        GlobalTerminal.GpuAcceleration = appearance.GpuAcceleration;

        // Either semantic or selection badges keep the decoration header visible.
        ApplyTerminalBadgePolicy(appearance.SemanticBadges || appearance.SelectionBadges);
    }

    private void ApplyTerminalBadgePolicy(bool badgesEnabled)
    {
        DecoHeader.IsVisible = badgesEnabled;

        // When badges are disabled, the header is hidden and the OK, error and counter texts are
        // cleared so old values don't reappear when badges are turned back on.
        if (badgesEnabled)
            return;

        DecoOk.Text = string.Empty;
        DecoErr.Text = string.Empty;
        LogErrCounter.Text = string.Empty;
    }

    private void AttachWorkspacePollingLifecycle()
    {
        // Workspace polling follows this window's presence in the visual tree, switching on when
        // attached and off when detached.
        AttachedToVisualTree += (_, _) => Lorlato.App.Services.Governance.EventLogsService.Instance.SetWorkspacePollingVisible(true);
        DetachedFromVisualTree += (_, _) => Lorlato.App.Services.Governance.EventLogsService.Instance.SetWorkspacePollingVisible(false);
    }


        /// <summary>Right Panel Inspector Dashboard — single dynamic mode indicator row (no duplication).</summary>
        private void UpdateRightInspectorPanel(Lorlato.Core.Domain.Execution.ExecutionStatus status)
        {
            // Update mode indicator — single row phase indicator (no duplicate status box)
            switch (status)
            {
                case Lorlato.Core.Domain.Execution.ExecutionStatus.Created:
                    ModeStatusIndicatorText.Text = "Estado: Preview Activo";
                    ModeStatusIndicatorText.Foreground = Lorlato.App.Services.UiPreferencesService.Current.HtmlTemplateColors.Warning;
                    // The two columns are toggled as a pair: while the run is idle or still in
                    // preview, the contracts column fills the width and the generated column is
                    // collapsed; while running or completed, it is the reverse.
                    ColContratos.Width = new GridLength(1, GridUnitType.Star);
                    ColGenerado.Width = new GridLength(0);
                    break;
                case Lorlato.Core.Domain.Execution.ExecutionStatus.Running:
                    ModeStatusIndicatorText.Text = "Estado: Ejecutando...";
                    ModeStatusIndicatorText.Foreground = Lorlato.App.Services.UiPreferencesService.Current.HtmlTemplateColors.Info;
                    ColContratos.Width = new GridLength(0);
                    ColGenerado.Width = new GridLength(1, GridUnitType.Star);
                    break;
                case Lorlato.Core.Domain.Execution.ExecutionStatus.Completed:
                    ModeStatusIndicatorText.Text = "Estado: Reporte Completado";
                    ModeStatusIndicatorText.Foreground = Lorlato.App.Services.UiPreferencesService.Current.HtmlTemplateColors.Success;
                    ColContratos.Width = new GridLength(0);
                    ColGenerado.Width = new GridLength(1, GridUnitType.Star);
                    break;
                default:
                    ModeStatusIndicatorText.Text = "Estado: Idle";
                    ModeStatusIndicatorText.Foreground = Lorlato.App.Services.UiPreferencesService.Current.HtmlTemplateColors.TextSecondary;
                    ColContratos.Width = new GridLength(1, GridUnitType.Star);
                    ColGenerado.Width = new GridLength(0);
                    break;
            }
        }
#endif

    /// <summary>Card for an execution mode: icon, title, role and model badges, description and status.</summary>
    private static class ExecutionModeCardTemplate
    {
        /// <summary>
        /// Text values are bound by name through reflection to the data context's Title,
        /// AssignedRole, AssignedModel, Description and Status; a missing property leaves its text
        /// empty without failing.
        /// </summary>
        public static Control Build()
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(14, 12, 14, 12),
                Margin = new Thickness(0, 0, 0, 8)
            };
            BindResource(card, Border.BackgroundProperty, "LorlatoBgPanel");
            BindResource(card, Border.BorderBrushProperty, "LorlatoBorder");

            // The grid has three columns: the icon sits in column 0, the details stretch in column
            // 1, and the status pill sits in column 2.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            card.Child = grid;

            // Icon bubble
            var iconBorder = new Border
            {
                Width = 36,
                Height = 36,
                CornerRadius = new CornerRadius(18),
                BorderThickness = new Thickness(1),
                Margin = new Thickness(0, 0, 12, 0)
            };
            Grid.SetColumn(iconBorder, 0);
            BindResource(iconBorder, Border.BackgroundProperty, "LorlatoSurface2");
            BindResource(iconBorder, Border.BorderBrushProperty, "LorlatoBorder");
            var iconText = new TextBlock
            {
                Text = "",
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            BindResource(iconText, TextBlock.FontSizeProperty, "LorlatoFontSize14");
            BindResource(iconText, TextBlock.ForegroundProperty, "LorlatoCyan");
            iconBorder.Child = iconText;
            grid.Children.Add(iconBorder);

            // Title, badges and description
            var details = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(details, 1);
            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };

            var titleText = new TextBlock { FontWeight = FontWeight.Bold };
            titleText.Bind(TextBlock.TextProperty, new ReflectionBinding("Title"));
            BindResource(titleText, TextBlock.FontSizeProperty, "LorlatoFontSize12");
            BindResource(titleText, TextBlock.ForegroundProperty, "LorlatoTextPrimary");
            header.Children.Add(titleText);

            var roleBadge = new Border { CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 1, 6, 1) };
            BindResource(roleBadge, Border.BackgroundProperty, "LorlatoSurface3");
            var roleText = new TextBlock();
            roleText.Bind(TextBlock.TextProperty, new ReflectionBinding("AssignedRole"));
            BindResource(roleText, TextBlock.FontSizeProperty, "LorlatoFontSize10");
            BindResource(roleText, TextBlock.ForegroundProperty, "LorlatoCyan");
            roleBadge.Child = roleText;
            header.Children.Add(roleBadge);

            var modelBadge = new Border { CornerRadius = new CornerRadius(4), Padding = new Thickness(6, 1, 6, 1) };
            BindResource(modelBadge, Border.BackgroundProperty, "LorlatoSurface1");
            var modelText = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 220
            };
            modelText.Bind(TextBlock.TextProperty, new ReflectionBinding("AssignedModel"));
            BindResource(modelText, TextBlock.FontSizeProperty, "LorlatoFontSize9");
            BindResource(modelText, TextBlock.ForegroundProperty, "LorlatoNeonGreen");
            ToolTip.SetTip(modelText, "Model assigned for this execution mode");
            modelBadge.Child = modelText;
            header.Children.Add(modelBadge);

            details.Children.Add(header);

            var descriptionText = new TextBlock { Margin = new Thickness(0, 3, 0, 0) };
            descriptionText.Bind(TextBlock.TextProperty, new ReflectionBinding("Description"));
            BindResource(descriptionText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(descriptionText, TextBlock.ForegroundProperty, "LorlatoTextMuted");
            details.Children.Add(descriptionText);

            grid.Children.Add(details);

            // Status pill
            var statusBorder = new Border
            {
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(8, 4, 8, 4),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(statusBorder, 2);
            BindResource(statusBorder, Border.BackgroundProperty, "LorlatoSurface3");
            var statusText = new TextBlock { FontWeight = FontWeight.SemiBold };
            statusText.Bind(TextBlock.TextProperty, new ReflectionBinding("Status"));
            BindResource(statusText, TextBlock.FontSizeProperty, "LorlatoFontSize11");
            BindResource(statusText, TextBlock.ForegroundProperty, "LorlatoCyan");
            statusBorder.Child = statusText;
            grid.Children.Add(statusBorder);

            return card;
        }

        private static void BindResource(Control control, AvaloniaProperty property, string key)
            => control.Bind(property, control.GetResourceObservable(key));
    }
}
