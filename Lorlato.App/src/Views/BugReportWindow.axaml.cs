/*
 * Shows one bug report in an editable form and lets the user send it, open it as a browser issue,
 * or copy it. The constructor fills the text boxes from the report. The send, open and copy
 * handlers first write the boxes back into that same report object through CaptureCurrentReport,
 * then hand it to the bug report service. StatusText shows the outcome of each action.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Services;

namespace Lorlato.App.Views;

/// <summary>
/// Dialog for reporting bugs and crashes. An automatic report arrives already
/// populated with the captured error details; a manual report lets the user
/// describe the problem themselves. Either way the user reviews the content and
/// sends it, copies it to the clipboard or opens a pre-filled GitHub / Gitea issue.
/// </summary>
public partial class BugReportWindow : Window
{
    private readonly IBugReportService _bugReportService;
    /// <summary>
    /// The single report being edited. CaptureCurrentReport updates this object in place and
    /// returns it, so a report passed to the constructor is changed by the user's edits.
    /// </summary>
    private BugReport _report;

    /// <summary>Designer support.</summary>
    public BugReportWindow()
        : this(
            new BugReportService(
                "https://github.com/example-dev/Lorlato-IDE",
                "https://gitea.example/example-dev/Lorlato-IDE"),
            null)
    {
    }

    public BugReportWindow(IBugReportService bugReportService, BugReport? report)
    {
        _bugReportService = bugReportService;
        // With no report supplied, the service creates one, which is treated as a manual report.
        _report = report ?? bugReportService.CreateReport();

        InitializeComponent();

        TitleBox.Text = _report.Title;
        DescriptionBox.Text = _report.Description;
        ErrorBox.Text = _report.ErrorDetails;

        // The error banner appears only for automatic reports; the subtitle below is chosen by the
        // same flag.
        AutoErrorBanner.IsVisible = _report.IsAutomatic;
        SubtitleText.Text = _report.IsAutomatic
            ? "An unexpected error was captured. Review the details and send the report."
            : "Describe the problem and send it straight to the Lorlato IDE issue tracker.";

        EnvironmentText.Text =
            $"Lorlato IDE {_report.LorlatoVersion}  •  {_report.OperatingSystem}  •  {_report.DotNetVersion}";

        StatusText.Text =
            $"Reports go to {_bugReportService.GitHubRepositoryUrl} (GitHub) or " +
            $"{_bugReportService.GiteaRepositoryUrl} (Gitea).";
    }

    /// <summary>Builds a report from the current contents of the form.</summary>
    private BugReport CaptureCurrentReport()
    {
        // A null box text becomes an empty string, so the captured title, description and error
        // details are never null.
        _report.Title = TitleBox.Text ?? string.Empty;
        _report.Description = DescriptionBox.Text ?? string.Empty;
        _report.ErrorDetails = ErrorBox.Text ?? string.Empty;
        return _report;
    }

    private async void OnSendClicked(object? sender, RoutedEventArgs e)
    {
        var report = CaptureCurrentReport();

        // The button stays disabled while SubmitAsync is awaited, so a second click cannot start
        // another submission. The finally block re-enables it whether the report is accepted,
        // rejected or the call throws.
        SendButton.IsEnabled = false;
        StatusText.Text = "Sending to the tracker…";
        try
        {
            var submission = await _bugReportService.SubmitAsync(report);
            StatusText.Text = submission.Message;

            // Only an accepted submission closes the window. On rejection the service's message
            // stays visible, and the user can retry or fall back to copying the report.
            if (submission.Accepted)
            {
                Close();
            }
        }
        finally
        {
            SendButton.IsEnabled = true;
        }
    }

    private void OnOpenGitHubClicked(object? sender, RoutedEventArgs e)
    {
        var report = CaptureCurrentReport();
        var url = _bugReportService.BuildGitHubIssueUrl(report);
        var opened = _bugReportService.OpenInBrowser(url);

        StatusText.Text = opened
            ? "Opened a pre-filled issue on GitHub in your browser. Press Submit there to file it."
            : "Could not open the browser. Use 'Copy report' and paste it into a new GitHub issue.";
    }

    private void OnOpenGiteaClicked(object? sender, RoutedEventArgs e)
    {
        var report = CaptureCurrentReport();
        // Whether the report needs trimming is checked on the same captured report that the link
        // is built from. That result only affects the message shown when the browser opened
        // successfully.
        var trimmed = _bugReportService.GiteaTrimsReport(report);
        var url = _bugReportService.BuildGiteaIssueUrlTrimmed(report);
        var opened = _bugReportService.OpenInBrowser(url);

        if (!opened)
        {
            StatusText.Text =
                "Could not open the browser. Use 'Copy report' and paste it into a new Gitea issue.";
        }
        else if (trimmed)
        {
            StatusText.Text =
                "Opened a Gitea issue. The report was too long for a link, so it was trimmed - " +
                "use 'Copy report' and paste the rest.";
        }
        else
        {
            StatusText.Text = "Opened a pre-filled issue on Gitea in your browser. Press Submit there to file it.";
        }
    }

    private async void OnCopyClicked(object? sender, RoutedEventArgs e)
    {
        var report = CaptureCurrentReport();
        // Produces a Markdown heading from the built title, then a blank line, then the Markdown
        // body.
        var markdown = "# " + report.BuildTitle() + "\n\n" + report.BuildMarkdownBody();

        // GetTopLevel can return null, so the clipboard may be missing. The else branch reports
        // that instead of failing.
        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard != null)
        {
            await clipboard.SetTextAsync(markdown);
            StatusText.Text = "Report copied to the clipboard as Markdown.";
        }
        else
        {
            StatusText.Text = "Clipboard is unavailable on this system.";
        }
    }

    private void OnClearErrorClicked(object? sender, RoutedEventArgs e)
    {
        // Only the text box is cleared. The report's ErrorDetails changes when the next send, open
        // or copy action captures the form.
        ErrorBox.Text = string.Empty;
        StatusText.Text = "Error details cleared.";
    }

    private void OnCloseClicked(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
