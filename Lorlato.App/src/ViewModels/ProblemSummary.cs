using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

// <summary>
// Folds a flat list of diagnostics — possibly from several servers — into the one
// line the status bar shows.
//
// Only errors and warnings are summarised: hints and informational diagnostics are
// always present and would make the line permanently busy.
// </summary>
public static class ProblemSummary
{
    public const string NoProblems = "No problems detected";

    public const string NoErrorsOrWarnings = "No errors or warnings";

    public static string Describe(IEnumerable<LspDiagnostic> problems)
    {
        if (problems is null)
        {
            return NoProblems;
        }

        var errors = 0;
        var warnings = 0;
        var total = 0;

        foreach (var problem in problems)
        {
            total++;

            switch (problem.Severity)
            {
                case DiagnosticSeverity.Error:
                    errors++;
                    break;

                case DiagnosticSeverity.Warning:
                    warnings++;
                    break;
            }
        }

        return DescribeCounts(errors, warnings, total);
    }

    public static string DescribeCounts(int errors, int warnings, int total)
    {
        if (total <= 0)
        {
            return NoProblems;
        }

        if (errors == 0 && warnings == 0)
        {
            return NoErrorsOrWarnings;
        }

        var errorPart = WorkspaceHelpers.CountedText(errors, "error", "errors");
        var warningPart = WorkspaceHelpers.CountedText(warnings, "warning", "warnings");

        if (errors == 0) return warningPart;
        if (warnings == 0) return errorPart;

        return $"{errorPart}, {warningPart}";
    }
}
