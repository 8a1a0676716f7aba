using Lorlato.Core.Models;
using Lorlato.Infrastructure.Security;
using Lorlato.Infrastructure.Services;
using Lorlato.Infrastructure.Storage;
using Lorlato.Stubs.BugTracker;
using Lorlato.Tests.Infrastructure.Storage;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Services;

public sealed class BugReportServiceTests : IDisposable
{
    private static readonly HttpClient Http = new();
    private readonly TempFolder _temp = new();
    private readonly BugTrackerServer _tracker = new("app-key-1");

    public void Dispose()
    {
        _tracker.Dispose();
        _temp.Dispose();
    }

    /// <summary>The service as the container builds it, with lorlato.json pointing at <paramref name="endpoint"/>.</summary>
    private async Task<BugReportService> ServiceAsync(string? endpoint, string? appKey)
    {
        var store = new LorlatoProjectStore(_temp.File("lorlato.json"));
        await store.SaveInstallationConfigAsync(new LorlatoInstallationConfig { BugReportEndpoint = endpoint });
        return new BugReportService(Http, store, new SecretRedactionService()) { AppKey = appKey };
    }

    [Fact]
    public async Task Report_is_submitted_to_the_tracker_with_secrets_masked_and_its_id_read_back()
    {
        var service = await ServiceAsync(_tracker.ReportsUrl, "app-key-1");
        var report = service.CreateReport("It crashed", "NullReferenceException\nPassword=hunter2", attachLogs: true);

        var first = await service.SubmitAsync(report);
        var second = await service.SubmitAsync(service.CreateReport("Other", "IOException"));

        Assert.True(first.Accepted, first.Message);
        var stored = _tracker.Reports;
        Assert.Equal((stored[0].Id, 1, 1), (first.ReportId, first.GiteaIssue, first.GitHubIssue));
        Assert.Equal((stored[1].Id, 2), (second.ReportId, second.GiteaIssue));
        var body = stored[0].Payload["body"]!.GetValue<string>();
        Assert.Contains("It crashed", body);
        Assert.Contains("Password=***", body);
        Assert.DoesNotContain("hunter2", body);
        Assert.True(stored[0].Payload["isAutomatic"]!.GetValue<bool>());
    }

    [Fact]
    public async Task Submission_without_key_with_a_wrong_key_or_to_a_dead_endpoint_is_not_accepted()
    {
        var report = new BugReport { Description = "d" };

        var noKey = await (await ServiceAsync(_tracker.ReportsUrl, " ")).SubmitAsync(report);
        var wrongKey = await (await ServiceAsync(_tracker.ReportsUrl, "nope")).SubmitAsync(report);
        var deadUrl = _tracker.ReportsUrl;
        _tracker.Dispose();
        var dead = await (await ServiceAsync(deadUrl, "app-key-1")).SubmitAsync(report);

        Assert.False(noKey.Accepted);
        Assert.Contains("key", noKey.Message);
        Assert.False(wrongKey.Accepted);
        Assert.Contains("401", wrongKey.Message);
        Assert.False(dead.Accepted);
        Assert.Empty(_tracker.Reports);
    }

    [Fact]
    public void Long_report_is_trimmed_so_the_Gitea_link_stays_under_its_limit()
    {
        var service = new BugReportService("https://github.com/o/r/", "https://gitea.test/o/r");
        var shortReport = service.CreateReport("Short", "Boom");
        var longReport = service.CreateReport("Long", string.Concat(Enumerable.Repeat("at Frame.Method() in File.cs:line 1 — ü\n", 400)));

        Assert.False(service.GiteaTrimsReport(shortReport));
        Assert.Equal(service.BuildGitHubIssueUrl(shortReport).Replace("https://github.com/o/r", "https://gitea.test/o/r"), service.BuildGiteaIssueUrlTrimmed(shortReport));
        Assert.StartsWith("https://github.com/o/r/issues/new?title=%5BBug%5D%20Boom&body=", service.BuildGitHubIssueUrl(shortReport));

        Assert.True(service.GiteaTrimsReport(longReport));
        var url = service.BuildGiteaIssueUrlTrimmed(longReport);
        Assert.InRange(url.Length, BugReportService.GiteaUrlLimit - 20, BugReportService.GiteaUrlLimit);
        Assert.EndsWith(Uri.EscapeDataString("paste the full copy from Lorlato.]_"), url);
    }
}
