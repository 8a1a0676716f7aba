using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Builds bug reports and files them: straight to the bug tracker, or as a pre-filled GitHub or
/// Gitea issue opened in the browser.
/// </summary>
public interface IBugReportService
{
    /// <summary>Web address of the GitHub repository, without a trailing slash.</summary>
    string GitHubRepositoryUrl { get; }

    /// <summary>Web address of the Gitea repository, without a trailing slash.</summary>
    string GiteaRepositoryUrl { get; }

    /// <summary>
    /// A report filled with this machine's environment. Error details come from the IDE when it
    /// caught an error itself; <paramref name="attachLogs"/> marks such an automatic report.
    /// </summary>
    BugReport CreateReport(string description = "", string? errorDetails = null, bool attachLogs = false);

    /// <summary>Posts the report to the bug tracker. Never throws: failures come back not accepted.</summary>
    Task<BugReportSubmission> SubmitAsync(BugReport report, CancellationToken cancellationToken = default);

    string BuildGitHubIssueUrl(BugReport report);

    /// <summary>True when the report is too long for a Gitea issue link and would be trimmed.</summary>
    bool GiteaTrimsReport(BugReport report);

    /// <summary>A Gitea new-issue link whose body is cut so the link stays within Gitea's limit.</summary>
    string BuildGiteaIssueUrlTrimmed(BugReport report);

    /// <summary>Opens the address in the default browser; false when that failed.</summary>
    bool OpenInBrowser(string url);
}
