using System.Text.RegularExpressions;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>What a path repair found: how it means to repair, whether a file rewrite was held back, and its plan.</summary>
public sealed record RepairExecution(string Strategy, bool BlockedFileRewrite, string? Details);

/// <summary>A way of repairing a failure, by its name (Toolchain, Fault, Terminal or LeastPrivilege).</summary>
public sealed record RepairStrategy(string Name);

/// <summary>
/// Plans the repair of a failure a chat message reports: a missing toolchain, a fault in the code,
/// or a terminal command that failed. The plan lists the lines that show the failure; when not
/// active, a fix that would rewrite the open file is held back and only planned.
/// </summary>
public static partial class RepairOrchestratorService
{
    [GeneratedRegex(@"command not found|is not recognized as|not installed|No such file or directory|could not find .*(sdk|compiler|toolchain)|NETSDK\d+", RegexOptions.IgnoreCase)]
    private static partial Regex ToolchainFailure();

    [GeneratedRegex(@"error [A-Z]+\d+|error:|exception|traceback|panicked|segmentation fault|undefined reference", RegexOptions.IgnoreCase)]
    private static partial Regex CodeFault();

    [GeneratedRegex(@"exit code|exited with|returned non-zero|failed with", RegexOptions.IgnoreCase)]
    private static partial Regex TerminalFailure();

    public static Task<RepairExecution> RepairAsync(string content, EditorTab? tab, bool active)
    {
        var (strategy, pattern) = ToolchainFailure().IsMatch(content) ? ("Toolchain", ToolchainFailure())
            : CodeFault().IsMatch(content) ? ("Fault", CodeFault())
            : TerminalFailure().IsMatch(content) ? ("Terminal", TerminalFailure())
            : ("LeastPrivilege", null);
        var evidence = pattern is null
            ? []
            : content.Split('\n').Select(line => line.Trim()).Where(line => pattern.IsMatch(line)).ToList();
        // A fault fix rewrites the file in front; not being active, it is only planned.
        var blocked = !active && strategy == "Fault" && tab is not null;
        var details = evidence.Count == 0
            ? null
            : (blocked ? $"In {tab!.Title}:\n" : string.Empty) + string.Join("\n", evidence);
        return Task.FromResult(new RepairExecution(strategy, blocked, details));
    }
}

public static class RepairStrategyFactory
{
    public static RepairStrategy GetStrategy(RepairExecution execution) => new(execution.Strategy);
}
