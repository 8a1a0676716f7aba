using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml.Styling;
using Lorlato.App.Views;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Services;
using Lorlato.Infrastructure.Storage;
using Lorlato.Stubs.BugTracker;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Lorlato.Tests.App;

/// <summary>Starts the program's App headless, as Program.Main configures it but without a screen.</summary>
public static class HeadlessProgram
{
    // Each headless session builds a new App in the one test process, but the terminal control puts its
    // theme (its template) only into the first App of a process, so every App is given it here.
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Lorlato.App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .AfterSetup(_ => Application.Current!.Styles.Insert(0, new StyleInclude(new Uri("avares://Lorlato.Tests/"))
            {
                Source = new Uri("avares://Iciclecreek.Avalonia.Terminal/Themes/Generic.axaml"),
            }));
}

[Collection(nameof(ProgramStartTests))]
public sealed class BugReportWindowTests
{
    [Fact]
    public async Task Report_from_the_window_reaches_the_tracker_with_the_key_saved_before_start()
    {
        using var tracker = new BugTrackerServer("key-123");
        var config = Directory.CreateTempSubdirectory("lorlato-bug-").FullName;
        var savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        try
        {
            // What a user has saved before the program starts: the key, and where reports go.
            await new SqliteEncryptedDatabase(string.Empty).SaveAppSettingAsync("bugtracker-app-key", "\"key-123\"");
            await new LorlatoProjectStore().SaveInstallationConfigAsync(new LorlatoInstallationConfig { BugReportEndpoint = tracker.ReportsUrl });

            // The session is left running: stopping its UI thread hangs the test host.
            var session = HeadlessUnitTestSession.StartNew(typeof(HeadlessProgram));
            var closed = await session.Dispatch(async () =>
            {
                var service = Lorlato.App.App.Services.GetRequiredService<IBugReportService>();
                // The key is read in the background at start.
                for (var wait = 0; wait < 50 && ((BugReportService)service).AppKey is null; wait++) await Task.Delay(100);

                var window = new BugReportWindow(service, service.CreateReport("It crashed on save.", "System.IO.IOException: disk full", attachLogs: true));
                window.Show();
                window.FindControl<Button>("SendButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                // An accepted report closes the window.
                for (var wait = 0; wait < 50 && window.IsVisible; wait++) await Task.Delay(100);
                return !window.IsVisible;
            }, CancellationToken.None);

            Assert.True(closed, "the window stayed open: the tracker did not accept the report");
            var stored = Assert.Single(tracker.Reports);
            Assert.Equal("key-123", stored.AppKey);
            Assert.Contains("disk full", stored.Payload.ToJsonString());
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedConfigHome);
        }
    }
}
