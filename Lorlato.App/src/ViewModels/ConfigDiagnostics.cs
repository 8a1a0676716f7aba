/*
 * Runs a fixed set of configuration checks over a snapshot and turns them into Pass, Warn or Fail
 * results for display. Evaluate calls each Add method in turn, and all of them append to one
 * shared list; it then passes that list to OrderBySeverity so failures come first and warnings
 * next. OrderBy is a stable sort, so results with the same status keep the order they were added
 * in: fallback, auto-continue, DAG, workspace, then MCP. Summarise reduces an evaluated list to a
 * one-line count.
 */
namespace Lorlato.App.ViewModels;

public static class ConfigDiagnostics
{
    public static IReadOnlyList<DiagnosticResult> Evaluate(ConfigDiagnosticsSnapshot snapshot)
    {
        var results = new List<DiagnosticResult>();
        AddFallbackChecks(snapshot, results);
        AddAutoContinueChecks(snapshot, results);
        AddDagChecks(snapshot, results);
        AddWorkspaceChecks(snapshot, results);
        AddMcpCheck(snapshot, results);
        return OrderBySeverity(results);
    }

    /// <summary>
    /// Any status other than the exact strings "Fail" and "Warn" ranks with passes, so a misspelt
    /// or differently cased status sorts last.
    /// </summary>
    public static IReadOnlyList<DiagnosticResult> OrderBySeverity(IEnumerable<DiagnosticResult> results)
    {
        return results.OrderBy(SeverityRank).ToList();
    }

    private static int SeverityRank(DiagnosticResult result)
    {
        return result.Status switch
        {
            "Fail" => 0,
            "Warn" => 1,
            _ => 2
        };
    }

    /// <summary>
    /// The passed count is the remainder, so any status other than Fail or Warn counts as passed.
    /// For example, 10 results with 1 Fail and 2 Warn give "1 FAILED · 2 warnings · 7 passed", and
    /// 10 with neither give "All 10 checks passed".
    /// </summary>
    public static string Summarise(IReadOnlyList<DiagnosticResult> results)
    {
        int fails = results.Count(r => r.Status == "Fail");
        int warns = results.Count(r => r.Status == "Warn");
        if (fails > 0)
        {
            return $"{fails} FAILED · {warns} warnings · {results.Count - fails - warns} passed";
        }

        return warns > 0
            ? $"All critical checks passed · {warns} warnings"
            : $"All {results.Count} checks passed";
    }

    private static void AddFallbackChecks(
        ConfigDiagnosticsSnapshot snapshot,
        List<DiagnosticResult> results)
    {
        // Disabled tiers are ignored entirely, so a list holding only disabled tiers fails the
        // same way as an empty one.
        var enabledTiers = snapshot.FallbackTiers.Where(t => t.IsEnabled).ToList();

        results.Add(new DiagnosticResult
        {
            Feature = "Fallback",
            Check = "At least one enabled tier",
            Status = enabledTiers.Count > 0 ? "Pass" : "Fail",
            Detail = enabledTiers.Count > 0
                ? $"{enabledTiers.Count} enabled tier(s): {string.Join(", ", enabledTiers.Select(t => t.ProviderName))}"
                : "No enabled fallback tier — chat cannot stream. Enable a tier in the Fallback view."
        });

        // Each enabled tier gets its own result. A valid absolute URL and a non-blank model
        // without a key give Warn; a bad URL or a blank model gives Fail. The detail names the URL
        // problem when there is one, and otherwise shows the model and whether a key is present.
        foreach (var tier in enabledTiers)
        {
            bool urlValid = Uri.TryCreate(tier.BaseUrl, UriKind.Absolute, out _);
            bool modelOk = !string.IsNullOrWhiteSpace(tier.Model);
            bool keyPresent = !string.IsNullOrWhiteSpace(tier.ApiKey);

            results.Add(new DiagnosticResult
            {
                Feature = "Fallback",
                Check = $"{tier.ProviderName}: endpoint + key",
                Status = (urlValid && modelOk && keyPresent) ? "Pass" : (urlValid && modelOk) ? "Warn" : "Fail",
                Detail = !urlValid
                    ? $"Base URL '{tier.BaseUrl}' is not a valid absolute URL."
                    : $"Model '{tier.Model}', key {(keyPresent ? "present" : "MISSING")}."
            });
        }
    }

    private static void AddAutoContinueChecks(
        ConfigDiagnosticsSnapshot snapshot,
        List<DiagnosticResult> results)
    {
        // Zero or a negative cap fails.
        results.Add(new DiagnosticResult
        {
            Feature = "Auto-Continue",
            Check = "Iteration cap",
            Status = snapshot.AutoContinueMaxIterations >= 1 ? "Pass" : "Fail",
            Detail = $"MaxIterations = {snapshot.AutoContinueMaxIterations}."
        });

        // A timeout under 5 seconds is only a warning.
        results.Add(new DiagnosticResult
        {
            Feature = "Auto-Continue",
            Check = "Stall timeout",
            Status = snapshot.AutoContinueStallTimeoutSeconds >= 5 ? "Pass" : "Warn",
            Detail = $"StallTimeoutSeconds = {snapshot.AutoContinueStallTimeoutSeconds}."
        });

        // Missing directives only warn, because the loop falls back to its built-in prompt.
        bool hasDirectives = !string.IsNullOrWhiteSpace(snapshot.AutoContinueCustomDirectives);
        results.Add(new DiagnosticResult
        {
            Feature = "Auto-Continue",
            Check = "Custom directives",
            Status = hasDirectives ? "Pass" : "Warn",
            Detail = hasDirectives
                ? $"Directives present ({snapshot.AutoContinueCustomDirectives.Length} chars)."
                : "No directives — the loop will use its built-in continuation prompt."
        });
    }

    private static void AddDagChecks(
        ConfigDiagnosticsSnapshot snapshot,
        List<DiagnosticResult> results)
    {
        // The literal "Inherit from Auto Router" is exempt, and every other assignment must name a
        // model in ResolvableTierModels. For example, role A inheriting, role B naming a listed
        // model and role C naming an unlisted one gives Fail with detail "C".
        var unresolvable = snapshot.DagAssignments
            .Where(a => a.ModelName != "Inherit from Auto Router" && !snapshot.ResolvableTierModels.Contains(a.ModelName))
            .Select(a => a.RoleName)
            .ToList();

        results.Add(new DiagnosticResult
        {
            Feature = "DAG",
            Check = "Model assignments resolve",
            Status = unresolvable.Count == 0 ? "Pass" : "Fail",
            Detail = unresolvable.Count == 0
                ? $"All {snapshot.DagAssignments.Count} roles point at valid models or inherit."
                : "Unresolvable assignments: " + string.Join(", ", unresolvable)
        });

        // This check always passes and only counts the roles that use the inherit marker. With no
        // assignments, both DAG checks pass with counts of 0.
        int inheriting = snapshot.DagAssignments.Count(a => a.ModelName == "Inherit from Auto Router");
        results.Add(new DiagnosticResult
        {
            Feature = "DAG",
            Check = "Inheriting roles",
            Status = "Pass",
            Detail = $"{inheriting} of {snapshot.DagAssignments.Count} roles inherit from the Auto Router."
        });
    }

    private static void AddWorkspaceChecks(
        ConfigDiagnosticsSnapshot snapshot,
        List<DiagnosticResult> results)
    {
        results.Add(new DiagnosticResult
        {
            Feature = "Workspace",
            Check = "Workspace attached",
            Status = snapshot.HasWorkspace ? "Pass" : "Fail",
            Detail = snapshot.HasWorkspace ? snapshot.WorkspaceRootPath : "No workspace open."
        });
        // A missing terminal session is a warning rather than a failure.
        results.Add(new DiagnosticResult
        {
            Feature = "Workspace",
            Check = "Terminal session",
            Status = snapshot.HasTerminalSession ? "Pass" : "Warn",
            Detail = snapshot.HasTerminalSession
                ? "ConPTY PowerShell attached."
                : "No terminal session — tool installs will print commands instead of running."
        });
    }

    private static void AddMcpCheck(
        ConfigDiagnosticsSnapshot snapshot,
        List<DiagnosticResult> results)
    {
        // Only the configured count decides the status; the connected count appears in the detail
        // but never affects it.
        results.Add(new DiagnosticResult
        {
            Feature = "MCP",
            Check = "Servers configured",
            Status = snapshot.McpServerCount > 0 ? "Pass" : "Warn",
            Detail = $"{snapshot.McpServerCount} server(s), {snapshot.McpConnectedCount} connected."
        });
    }
}
