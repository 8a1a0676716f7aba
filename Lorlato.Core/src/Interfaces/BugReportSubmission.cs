/*
 * Carries a submission outcome: accepted flag, message, optional report and issue identifiers.
 */
namespace Lorlato.Core.Interfaces;

public sealed record BugReportSubmission(
    bool Accepted,
    string Message,
    string? ReportId = null,
    int? GiteaIssue = null,
    int? GitHubIssue = null);
