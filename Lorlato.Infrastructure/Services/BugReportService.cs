/*
 * Turns a BugReport into something that can leave the app: a JSON POST to the tracker endpoint
 * named in the installation config, or a GitHub or Gitea new-issue link with the title and body
 * escaped into the query string. Both routes take the title and Markdown body through the
 * redactor, via Body and IssueUrl. The version, OS, runtime and timestamp fields are posted as the
 * report holds them. SubmitAsync turns a missing key, a refused request and the listed transport
 * and parse failures into a BugReportSubmission instead of throwing. Gitea links are cut down to
 * GiteaUrlLimit at text-element boundaries, with a note appended.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net.Http.Json;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Security;
using Lorlato.Infrastructure.Storage;

namespace Lorlato.Infrastructure.Services;

/// <summary>
/// Files bug reports: posts them to the bug tracker's endpoint with the app key, or builds
/// pre-filled GitHub and Gitea new-issue links. Secrets are masked in every copy of the report
/// that leaves the process.
/// </summary>
public sealed class BugReportService : IBugReportService
{
    /// <summary>
    /// Used by the container constructor; the main constructor trims trailing slashes so IssueUrl
    /// can append /issues/new directly.
    /// </summary>
    public const string DefaultGitHubRepositoryUrl = "https://github.com/example-dev/Lorlato-IDE";
    public const string DefaultGiteaRepositoryUrl = "https://gitea.example/example-dev/Lorlato-IDE";

    /// <summary>Used when <see cref="LorlatoInstallationConfig.BugReportEndpoint"/> is not set.</summary>
    public const string DefaultBugReportEndpoint = "https://gitea.example/api/lorlato/bug-reports";

    /// <summary>The header that carries <see cref="AppKey"/> to the tracker.</summary>
    public const string AppKeyHeader = "X-Lorlato-App-Key";

    /// <summary>
    /// Longest Gitea new-issue link, in characters. Gitea is usually served behind a proxy whose
    /// request line is capped at 8 KiB, so longer links fail before Gitea sees them.
    /// </summary>
    public const int GiteaUrlLimit = 8000;

    /// <summary>
    /// Appended to a cut Gitea body; its escaped length is reserved from the budget before any body
    /// text is kept.
    /// </summary>
    private const string TrimmedNote = "\n\n_[Report trimmed to fit the link; paste the full copy from Lorlato.]_";

    /// <summary>
    /// Shared by every instance built with the two-string constructor, so those instances reuse one
    /// client.
    /// </summary>
    private static readonly HttpClient SharedHttpClient = new();

    /// <summary>
    /// These come from the container, or for the two-string constructor from SharedHttpClient and
    /// new default instances.
    /// </summary>
    private readonly HttpClient _httpClient;
    private readonly ILorlatoProjectStore _projectStore;
    private readonly ISecretRedactor _redactor;

    /// <summary>The container's constructor: the default repositories, this machine's lorlato.json.</summary>
    public BugReportService(HttpClient httpClient, ILorlatoProjectStore projectStore, ISecretRedactor redactor)
        : this(DefaultGitHubRepositoryUrl, DefaultGiteaRepositoryUrl, httpClient, projectStore, redactor)
    {
    }

    /// <summary>
    /// Builds its own dependencies: the shared client, a LorlatoProjectStore on the default
    /// lorlato.json, and a SecretRedactionService.
    /// </summary>
    public BugReportService(string githubRepoUrl, string giteaRepoUrl)
        : this(githubRepoUrl, giteaRepoUrl, SharedHttpClient, new LorlatoProjectStore(), new SecretRedactionService())
    {
    }

    private BugReportService(string githubRepoUrl, string giteaRepoUrl, HttpClient httpClient, ILorlatoProjectStore projectStore, ISecretRedactor redactor)
    {
        // A repository URL ending in a slash still gives exactly one slash before issues/new.
        GitHubRepositoryUrl = githubRepoUrl.TrimEnd('/');
        GiteaRepositoryUrl = giteaRepoUrl.TrimEnd('/');
        _httpClient = httpClient;
        _projectStore = projectStore;
        _redactor = redactor;
    }

    public string GitHubRepositoryUrl { get; }

    public string GiteaRepositoryUrl { get; }

    /// <summary>The key the tracker accepts reports with (app setting <c>bugtracker-app-key</c>).</summary>
    public string? AppKey { get; set; }

    /// <summary>
    /// IsAutomatic mirrors attachLogs, and a null errorDetails becomes empty. The version comes
    /// from the entry assembly, or from this library's assembly when there is none, and reads
    /// "unknown" when that assembly has no version.
    /// </summary>
    public BugReport CreateReport(string description = "", string? errorDetails = null, bool attachLogs = false)
        => new()
        {
            Description = description,
            ErrorDetails = errorDetails ?? string.Empty,
            IsAutomatic = attachLogs,
            LorlatoVersion = (Assembly.GetEntryAssembly() ?? typeof(BugReportService).Assembly).GetName().Version?.ToString() ?? "unknown",
            OperatingSystem = RuntimeInformation.OSDescription,
            DotNetVersion = RuntimeInformation.FrameworkDescription
        };

    /// <summary>
    /// Other exception types than those in the filter below propagate to the caller.
    /// </summary>
    public async Task<BugReportSubmission> SubmitAsync(BugReport report, CancellationToken cancellationToken = default)
    {
        // Checked before the config is read, so without a key nothing is loaded or sent.
        if (string.IsNullOrWhiteSpace(AppKey))
        {
            return new BugReportSubmission(false,
                "No bug-tracker key is set, so the report cannot be sent directly. Open a pre-filled GitHub or Gitea issue, or copy the report.");
        }

        try
        {
            // lorlato.json is read on every call, so a changed endpoint applies to the next
            // submission. A file with a newer format version throws InvalidDataException, which
            // the catch reports as a failed send.
            var config = await _projectStore.LoadInstallationConfigAsync(cancellationToken);
            using var request = new HttpRequestMessage(HttpMethod.Post, config.BugReportEndpoint ?? DefaultBugReportEndpoint)
            {
                Content = JsonContent.Create(new
                {
                    title = _redactor.Redact(report.BuildTitle()),
                    body = Body(report),
                    lorlatoVersion = report.LorlatoVersion,
                    operatingSystem = report.OperatingSystem,
                    dotNetVersion = report.DotNetVersion,
                    isAutomatic = report.IsAutomatic,
                    capturedAt = report.CapturedAt
                })
            };
            // Set on this request rather than on the client's default headers, so other requests
            // through a shared client do not carry the key.
            request.Headers.Add(AppKeyHeader, AppKey);
            using var response = await _httpClient.SendAsync(request, cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                var reason = await response.Content.ReadAsStringAsync(cancellationToken);
                // The tracker's text follows the status. For example, a 401 with body "bad key\n"
                // reads "The tracker refused the report (401 Unauthorized): bad key".
                return new BugReportSubmission(false,
                    $"The tracker refused the report ({(int)response.StatusCode} {response.ReasonPhrase}){(string.IsNullOrWhiteSpace(reason) ? "." : ": " + reason.Trim())}");
            }

            // A success response must carry a JSON body; otherwise JsonException makes the result
            // a failure.
            using var answer = JsonDocument.Parse(await response.Content.ReadAsStringAsync(cancellationToken));
            // The id is taken as text whatever its JSON kind, so a numeric id 7 becomes "7".
            var id = answer.RootElement.TryGetProperty("id", out var idElement) ? idElement.ToString() : null;
            var gitea = Number(answer.RootElement, "giteaIssue");
            var github = Number(answer.RootElement, "githubIssue");
            // OfType drops the null entries. Gitea 12 alone gives "Gitea #12", both give "Gitea
            // #12, GitHub #34", and neither gives an empty string.
            var issues = string.Join(", ", new[] { gitea is null ? null : $"Gitea #{gitea}", github is null ? null : $"GitHub #{github}" }.OfType<string>());
            // With id "r-7" and Gitea 12, this reads "Thank you - the report was filed as r-7
            // (Gitea #12)."
            return new BugReportSubmission(true,
                $"Thank you - the report was filed{(id is null ? string.Empty : " as " + id)}{(issues.Length == 0 ? "." : $" ({issues}).")}",
                id, gitea, github);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or IOException or InvalidDataException or UriFormatException)
        {
            return new BugReportSubmission(false, $"The report could not be sent: {ex.Message}");
        }
    }

    /// <summary>
    /// GitHub links are built whole, without a length limit.
    /// </summary>
    public string BuildGitHubIssueUrl(BugReport report)
        => IssueUrl(GitHubRepositoryUrl, report, Body(report));

    /// <summary>
    /// Builds the full link only to measure it; true means BuildGiteaIssueUrlTrimmed will cut the
    /// body.
    /// </summary>
    public bool GiteaTrimsReport(BugReport report)
        => IssueUrl(GiteaRepositoryUrl, report, Body(report)).Length > GiteaUrlLimit;

    public string BuildGiteaIssueUrlTrimmed(BugReport report)
    {
        var body = Body(report);
        var url = IssueUrl(GiteaRepositoryUrl, report, body);
        if (url.Length <= GiteaUrlLimit)
        {
            return url;
        }

        // Keep whole characters of the body, escaped, until the link with the note reaches the limit.
        var budget = GiteaUrlLimit - IssueUrl(GiteaRepositoryUrl, report, TrimmedNote).Length;
        var kept = new StringBuilder();
        // Text elements keep a letter with its combining marks, or a surrogate pair, together, so
        // the cut never splits a visible character.
        var enumerator = StringInfo.GetTextElementEnumerator(body);
        while (enumerator.MoveNext())
        {
            var element = enumerator.GetTextElement();
            budget -= Uri.EscapeDataString(element).Length;
            if (budget < 0)
            {
                break;
            }

            kept.Append(element);
        }

        // The body and the note are escaped together, so the result matches the budget computed
        // piece by piece.
        return IssueUrl(GiteaRepositoryUrl, report, kept + TrimmedNote);
    }

    /// <summary>
    /// UseShellExecute hands the link to the OS, which opens it with the default handler. The
    /// listed start failures return false; the Process returned, if any, is disposed at once.
    /// </summary>
    public bool OpenInBrowser(string url)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or PlatformNotSupportedException)
        {
            return false;
        }
    }

    /// <summary>
    /// The same redacted Markdown is used by the POST and by both links.
    /// </summary>
    private string Body(BugReport report) => _redactor.Redact(report.BuildMarkdownBody());

    /// <summary>
    /// Only the title is redacted here; callers pass a body that is already redacted, or the trim
    /// note.
    /// </summary>
    private string IssueUrl(string repositoryUrl, BugReport report, string body)
        => $"{repositoryUrl}/issues/new?title={Uri.EscapeDataString(_redactor.Redact(report.BuildTitle()))}&body={Uri.EscapeDataString(body)}";

    /// <summary>
    /// Only JSON numbers count; a missing property, a null or a quoted "12" all give null.
    /// </summary>
    private static int? Number(JsonElement root, string name)
        => root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.Number ? value.GetInt32() : null;
}
