/*
 * Holds one bug report and renders it as an issue title and a Markdown body. BuildMarkdownBody
 * lays out a description section, an optional fenced error block, an environment table and, for
 * automatic reports, a closing note. BuildTitle uses the explicit title if there is one and
 * otherwise falls back to the first line of the error details. Neither method changes the report,
 * so they can be called in any order and any number of times.
 */
using System.Text;

namespace Lorlato.Core.Models;

/// <summary>
/// A bug report as filed from the IDE, either by the user or automatically after an unhandled error.
/// </summary>
public class BugReport
{
    public string Title { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public string ErrorDetails { get; set; } = string.Empty;

    public string LorlatoVersion { get; set; } = string.Empty;

    public string OperatingSystem { get; set; } = string.Empty;

    public string DotNetVersion { get; set; } = string.Empty;

    public string WorkspaceName { get; set; } = string.Empty;

    public string WorkspacePath { get; set; } = string.Empty;

    public DateTime CapturedAt { get; set; } = DateTime.UtcNow;

    /// <summary>True when the report was raised by the IDE itself rather than by the user.</summary>
    public bool IsAutomatic { get; set; }

    public string BuildMarkdownBody()
    {
        var body = new StringBuilder();
        body.AppendLine("### What happened");
        // A blank or whitespace-only description becomes a placeholder, so the first section
        // always has a line under its heading.
        body.AppendLine(string.IsNullOrWhiteSpace(Description) ? "_No description provided._" : Description.Trim());
        body.AppendLine();

        // With no error details, the whole section, heading and fence included, is left out.
        if (!string.IsNullOrWhiteSpace(ErrorDetails))
        {
            body.AppendLine("### Error details");
            body.AppendLine("```text");
            body.AppendLine(ErrorDetails.Trim());
            body.AppendLine("```");
            body.AppendLine();
        }

        body.AppendLine("### Environment");
        body.AppendLine("| Field | Value |");
        body.AppendLine("| --- | --- |");
        body.AppendLine($"| Lorlato IDE | {LorlatoVersion} |");
        body.AppendLine($"| OS | {OperatingSystem} |");
        body.AppendLine($"| .NET | {DotNetVersion} |");
        // Only the Workspace row is optional; the other rows are written even when their values
        // are empty strings.
        if (!string.IsNullOrWhiteSpace(WorkspaceName))
        {
            body.AppendLine($"| Workspace | {WorkspaceName} |");
        }
        // The "u" format writes the sortable universal pattern ending in "Z" without converting
        // the value, so the table is correct only while CapturedAt holds UTC, as its default does.
        body.AppendLine($"| Captured | {CapturedAt:u} |");
        body.AppendLine();

        if (IsAutomatic)
        {
            body.AppendLine("_This report was generated automatically by Lorlato IDE after an unhandled error._");
        }

        // TrimEnd drops the blank line left after the table when no automatic note follows.
        return body.ToString().TrimEnd();
    }

    public string BuildTitle()
    {
        if (!string.IsNullOrWhiteSpace(Title))
        {
            return Title.Trim();
        }

        if (!string.IsNullOrWhiteSpace(ErrorDetails))
        {
            // Splitting on '\n' and trimming also removes a trailing '\r' from CRLF text.
            var firstLine = ErrorDetails.Split('\n')[0].Trim();
            // A 120-character first line is cut to 90 characters, trailing spaces are removed and
            // "…" is appended, so the part after "[Bug] " is at most 91 characters.
            if (firstLine.Length > 90)
            {
                firstLine = firstLine.Substring(0, 90).TrimEnd() + "…";
            }
            return "[Bug] " + firstLine;
        }

        return "[Bug] Issue report from Lorlato IDE";
    }
}
