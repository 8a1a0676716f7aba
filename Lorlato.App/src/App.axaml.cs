/*
 * Builds the dependency injection container when the framework finishes initializing, then uses it
 * to start up and choose the first window. Before any window exists it hooks global exception
 * handlers, applies the saved appearance and starts loading the bug-tracker key in the background.
 * The static Services provider is the shared state: every later step, including the exception
 * handlers, resolves from it. If the most recent workspace's folder still exists, a workspace
 * window opens on it; otherwise a welcome window opens and, when a folder is picked, hands over to
 * a workspace window. Every unhandled exception is routed into a bug report window that is posted
 * to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Compactors;
using Lorlato.Infrastructure.Databases;
using Lorlato.Infrastructure.Design;
using Lorlato.Infrastructure.Lsp;
using Lorlato.Infrastructure.Debugging;
using Lorlato.Infrastructure.Containers;
using Lorlato.Infrastructure.Marketplace;
using Lorlato.Infrastructure.Network;
using Lorlato.Infrastructure.Git;
using Lorlato.Infrastructure.Plugins;
using Lorlato.Infrastructure.Routing;
using Lorlato.Infrastructure.Search;
using Lorlato.Infrastructure.Security;
using Lorlato.Infrastructure.Services;
using Lorlato.Infrastructure.Storage;
using Lorlato.Infrastructure.Terminal;
using Lorlato.Infrastructure.Testing;
using Lorlato.McpServer;

namespace Lorlato.App;

/// <summary>
/// Main Lorlato application class with dependency injection service provider.
/// </summary>
public partial class App : Avalonia.Application
{
    /// <summary>Gets the application's service provider for dependency injection.</summary>
    public static IServiceProvider Services { get; private set; } = null!;

    public override void Initialize()
    {
        // Loads the XAML markup paired with this class, so its resources and styles exist before
        // the framework reports initialization complete.
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // The provider must be built before anything below runs, since every later step and
        // handler reads the static Services property.
        var services = new ServiceCollection();
        ConfigureServices(services);
        Services = services.BuildServiceProvider();

        // The task is discarded on purpose; its body catches everything, so nothing goes
        // unobserved. The key may arrive after the first window appears.
        _ = LoadBugTrackerKeyAsync();
        // Hooked before any window is built, so errors while the first window is constructed also
        // reach the bug report dialog.
        HookGlobalExceptionHandlers();
        // Runs before the first window is created, so that window opens with the saved theme and
        // fonts instead of the defaults.
        ApplySavedAppearance();

        // Only the classic desktop lifetime gets a window here; any other lifetime goes straight
        // to the base call.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var recentWorkspacesTask = Services.GetRequiredService<IWorkspaceService>().GetRecentWorkspacesAsync();
            // The wait is capped at 1.5 seconds, so a slow settings store cannot hold up the first
            // window. On timeout or failure the result is treated as null and the welcome screen
            // is shown; WhenAny does not rethrow the lookup's own failure.
            Task.WhenAny(recentWorkspacesTask, Task.Delay(1500)).Wait();
            // IsCompletedSuccessfully is false both on timeout and on failure, so Result is read
            // only when it cannot throw.
            var recentWorkspaces = recentWorkspacesTask.IsCompletedSuccessfully ? recentWorkspacesTask.Result : null;

            // Only the first entry is tried. If the list is non-empty but that entry's folder has
            // been deleted, the welcome screen opens rather than an older entry.
            if (recentWorkspaces is { Count: > 0 } && Directory.Exists(recentWorkspaces[0].RootPath))
            {
                var viewModel = Services.GetRequiredService<ViewModels.WorkspaceViewModel>();
                var mainWindow = new Views.WorkspaceWindow
                {
                    DataContext = viewModel
                };
                desktop.MainWindow = mainWindow;
                // The window becomes MainWindow before the workspace has loaded, and the load is
                // not awaited, so the window shows while initialization is still running.
                _ = viewModel.InitializeWorkspaceAsync(recentWorkspaces[0].RootPath);
            }
            else
            {
                var welcomeViewModel = Services.GetRequiredService<ViewModels.WelcomeViewModel>();
                var welcomeWindow = new Views.WelcomeWindow
                {
                    DataContext = welcomeViewModel
                };
                desktop.MainWindow = welcomeWindow;

                // A new WorkspaceViewModel is resolved for each request, since it is registered as
                // transient. The workspace window is shown before loading and the welcome window
                // closes only afterwards, so a window stays open throughout. If initialization
                // throws, Close is never reached and the welcome window stays open.
                welcomeViewModel.OpenWorkspaceRequested += async (folderPath) =>
                {
                    var workspaceViewModel = Services.GetRequiredService<ViewModels.WorkspaceViewModel>();
                    var workspaceWindow = new Views.WorkspaceWindow
                    {
                        DataContext = workspaceViewModel
                    };
                    workspaceWindow.Show();

                    await workspaceViewModel.InitializeWorkspaceAsync(folderPath);
                    welcomeWindow.Close();
                };
            }
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Applies the saved theme (or the default one) with its light or dark variant, and the default
    /// font sizes and fonts, before the first window shows. A missing or unreadable setting keeps
    /// the defaults.
    /// </summary>
    private void ApplySavedAppearance()
    {
        // These defaults are kept on every failure path: timeout, a missing setting, bad JSON or a
        // JSON null.
        var appearance = new ViewModels.AppearanceSettings();
        try
        {
            var load = Services.GetRequiredService<IWorkspaceService>().LoadAppSettingAsync(ViewModels.AppearanceSettings.SettingKey);
            // This 1.5-second wait runs before the recent-workspaces wait, so startup can block
            // for up to about 3 seconds across both lookups. The WhenAny result is compared with
            // load, so a timeout is told apart from completion.
            if (Task.WhenAny(load, Task.Delay(1500)).Result == load && load.IsCompletedSuccessfully && load.Result is { } json)
            {
                // A JSON null deserializes to null and keeps the defaults; malformed JSON throws
                // and is caught by the empty catch below.
                appearance = System.Text.Json.JsonSerializer.Deserialize<ViewModels.AppearanceSettings>(json) ?? appearance;
            }
        }
        catch
        {
        }

        Themes.ThemeManager.ApplyTheme(appearance.Theme);
        // The variant is derived from the same theme name that was just applied, so a light theme
        // also gets light built-in controls.
        RequestedThemeVariant = Themes.ThemeManager.IsLightTheme(appearance.Theme)
            ? Avalonia.Styling.ThemeVariant.Light
            : Avalonia.Styling.ThemeVariant.Dark;
        Themes.FontSizeScaler.Apply(appearance.Zoom);
        Themes.AppFontManager.Apply(appearance.UiFont, appearance.CodeFont);
    }

    private static async Task LoadBugTrackerKeyAsync()
    {
        try
        {
            var services = Services;
            // Services starts as null!, so this check covers a call made before the provider has
            // been assigned.
            if (services is null)
            {
                return;
            }

            var workspaceService = services.GetRequiredService<IWorkspaceService>();
            var keyJson = await workspaceService.LoadAppSettingAsync("bugtracker-app-key");
            // Settings are stored as JSON text, so the saved key is a JSON string.
            var key = keyJson is null ? null : System.Text.Json.JsonSerializer.Deserialize<string>(keyJson);
            // AppKey is only set on the concrete BugReportService. A blank or whitespace key
            // leaves whatever key that service already holds.
            if (services.GetRequiredService<IBugReportService>() is BugReportService bugReportService && !string.IsNullOrWhiteSpace(key))
            {
                bugReportService.AppKey = key.Trim();
            }
        }
        catch
        {
        }
    }

    private void HookGlobalExceptionHandlers()
    {
        Dispatcher.UIThread.UnhandledException += (_, args) =>
        {
            // Marking the exception handled stops the dispatcher from rethrowing it, so the app
            // keeps running after a UI-thread error.
            args.Handled = true;
            ShowBugReportDialog(args.Exception, "UI thread error");
        };

        AppDomain.CurrentDomain.UnhandledException += (_, args) =>
        {
            // ExceptionObject is typed as object, so a thrown non-Exception value is skipped. In
            // .NET the process still terminates after this event, so the posted dialog may never
            // appear.
            if (args.ExceptionObject is Exception exception)
            {
                ShowBugReportDialog(exception, "Background thread error");
            }
        };

        TaskScheduler.UnobservedTaskException += (_, args) =>
        {
            // This event is raised when a faulted task is collected, usually on the finalizer
            // thread; the dialog itself is posted to the UI thread in ShowBugReportDialog.
            args.SetObserved();
            ShowBugReportDialog(args.Exception, "Unobserved task error");
        };
    }

    private static void ShowBugReportDialog(Exception exception, string source)
    {
        // Every step is wrapped in catch-all blocks, so a failure while reporting never raises a
        // new unhandled exception that would re-enter these handlers.
        try
        {
            var services = Services;
            if (services is null)
            {
                return;
            }

            var bugReportService = services.GetRequiredService<IBugReportService>();
            // For example: "[UI thread error] System.InvalidOperationException: message", then a
            // blank line, then the stack trace.
            var details = $"[{source}] {exception.GetType().FullName}: {exception.Message}\n\n{exception.StackTrace}";
            var report = bugReportService.CreateReport(
                "Lorlato IDE encountered an unexpected error. Please describe what you were doing when it happened.",
                details,
                attachLogs: true);

            // The handlers can fire on background or finalizer threads, and windows may only be
            // created on the UI thread.
            Dispatcher.UIThread.Post(() =>
            {
                try
                {
                    var window = new Views.BugReportWindow(bugReportService, report);
                    var owner = (Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
                    // The dialog is modal only over a visible main window. Otherwise it opens on
                    // its own, for example when an error happens before the first window is shown.
                    if (owner is not null && owner.IsVisible)
                    {
                        window.ShowDialog(owner);
                    }
                    else
                    {
                        window.Show();
                    }
                }
                catch
                {
                }
            });
        }
        catch
        {
        }
    }

    /// <summary>
    /// Constructs the complete production infrastructure dependency injection container.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        // ── Core Infrastructure ──
        services.AddSingleton(new System.Net.Http.HttpClient());
        services.AddSingleton<ISecretRedactor, SecretRedactionService>();
        services.AddSingleton<ITokenizerService, TokenizerService>();
        services.AddSingleton<IContainerInspector, DockerContainerInspector>();
        // The factory uses GetService, so a missing inspector is passed in as null instead of
        // failing resolution.
        services.AddSingleton(sp => new DatabaseDiscoveryService(sp.GetService<IContainerInspector>()));
        services.AddSingleton<IDatabaseService, DatabaseService>();
        services.AddSingleton<IPacketCaptureSource, NpcapPacketCaptureSource>();
        services.AddSingleton<ILorlatoProjectStore, LorlatoProjectStore>();
        // This single instance backs the settings lookups that startup relies on: recent
        // workspaces, appearance and the bug-tracker key.
        services.AddSingleton<IWorkspaceService>(sp => new SqliteEncryptedDatabase(string.Empty));

        // ── Infrastructure Services ──
        services.AddSingleton<ITransactionalGitService, LibGit2SharpGitService>();
        services.AddSingleton<IPtyTerminalService, ConPtyTerminalService>();
        services.AddSingleton<IAiRouter, HybridAiRouter>();

        // ── Context Compactors ──
        services.AddSingleton<RepomixCompactor>();
        services.AddSingleton<Code2PromptCompactor>();
        services.AddSingleton<UniversalCtagsCompactor>();
        services.AddSingleton<GitingestCompactor>();
        services.AddSingleton<LspNativeCompactor>();
        // Anything asking for IEnumerable<IContextCompactor> receives these four singletons in
        // this order. LspNativeCompactor is resolved only on its own.
        services.AddSingleton<IEnumerable<IContextCompactor>>(sp =>
        [
            sp.GetRequiredService<RepomixCompactor>(),
            sp.GetRequiredService<Code2PromptCompactor>(),
            sp.GetRequiredService<UniversalCtagsCompactor>(),
            sp.GetRequiredService<GitingestCompactor>()
        ]);
        services.AddSingleton<ICompactorPipeline, CompactorPipeline>();

        // ── AI Services ──
        services.AddSingleton<IPromptOptimizerService, PromptOptimizerService>();
        services.AddSingleton<ISubAgentOrchestrator, SubAgentOrchestrator>();
        services.AddSingleton<IMcpServerBridge, LorlatoMcpBridge>();
        services.AddSingleton<IAutoContinueCoordinator, AutoContinueCoordinator>();
        services.AddSingleton<IPluginHost, PluginHostService>();
        services.AddSingleton<ISemanticSearchService, SemanticSearchService>();

        // ── Diff, Command And Design Services ──
        services.AddSingleton<IDiffApplierService, DiffApplierService>();
        services.AddSingleton<ICommandPaletteService, CommandPaletteService>();
        services.AddSingleton<IActivityLogService, SqliteActivityLogService>();
        services.AddSingleton<IBugReportService, BugReportService>();
        services.AddSingleton<IWidgetCatalog, WidgetCatalog>();
        services.AddSingleton<IDesignLibraryService, DesignLibraryService>();
        services.AddSingleton<AvaloniaXamlRenderer>();
        services.AddSingleton<HtmlRenderer>();
        services.AddSingleton<ReactRenderer>();
        services.AddSingleton<TerminalGuiRenderer>();
        services.AddSingleton<AvaloniaXamlParser>();
        services.AddSingleton<HtmlParser>();
        services.AddSingleton<ReactParser>();
        services.AddSingleton<TerminalGuiParser>();

        // ── LSP, Debugging, Testing, Containers, Marketplace ──
        services.AddSingleton<LspServerRegistry>();
        // The interface is forwarded to the concrete singleton, so both resolve the same instance.
        // A plain AddSingleton<I, T> would create a second one.
        services.AddSingleton<ILspServerRegistry>(sp => sp.GetRequiredService<LspServerRegistry>());
        services.AddSingleton<LspManager>();
        services.AddSingleton<ICompletionFilter, CompletionFilter>();
        services.AddSingleton<IDiagnosticMapper, DiagnosticMapper>();
        services.AddSingleton<ITextEditApplier, TextEditApplier>();
        services.AddSingleton<DebugAdapterRegistry>();
        // Same forwarding as the LSP registry: the interface and DebugAdapterRegistry share one
        // instance.
        services.AddSingleton<IDebugAdapterRegistry>(sp => sp.GetRequiredService<DebugAdapterRegistry>());
        services.AddSingleton<DebugManager>();
        services.AddSingleton<ITestRunner, TestRunnerService>();
        // One bridge to the Terminal view's shell, for the terminal line and background commands.
        services.AddSingleton<Lorlato.App.Services.TerminalBridge>();
        services.AddSingleton<IDevContainerService, DevContainerService>();
        services.AddSingleton<IWidgetSdkService, WidgetSdkService>();
        services.AddSingleton<IDesignTreeEditor, DesignTreeEditor>();
        services.AddSingleton<IExternalExtensionAnalyzer, ExternalExtensionAnalyzer>();
        services.AddSingleton<IExternalMarketplaceService, OpenVsxMarketplaceService>();
        services.AddSingleton<ExternalExtensionInstaller>();

        // ── ViewModels ──
        services.AddTransient<ViewModels.WelcomeViewModel>();
        services.AddTransient<ViewModels.WorkspaceViewModel>();
        // Live capture from the registered source; the page builds Core's simulated one itself.
        services.AddTransient(sp => new ViewModels.NetworkViewModel(sp.GetService<IPacketCaptureSource>()));
    }

    /// <summary>
    /// Lets tests build the same container as production without starting Avalonia or opening a
    /// window.
    /// </summary>
    public static void ConfigureServicesForTesting(IServiceCollection services)
        => ConfigureServices(services);
}
