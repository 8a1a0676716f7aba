using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Testing;

/// <summary>
/// Finds a folder's test framework by its marker files, runs the framework's command there and
/// turns its result lines into <see cref="TestCaseResult"/>s as they are printed.
/// </summary>
public partial class TestRunnerService : ITestRunner
{
    private readonly List<TestFrameworkDefinition> _frameworks =
    [
        Framework("dotnet test", "dotnet", ["test", "--logger", "console;verbosity=normal"], ["*.sln", "*.slnx", "*.csproj", "*.fsproj"]),
        Framework("pytest", "python3", ["-m", "pytest", "-v"], ["pytest.ini", "conftest.py", "pyproject.toml", "tox.ini", "test_*.py"]),
        Framework("go test", "go", ["test", "-v", "./..."], ["go.mod"]),
        Framework("cargo test", "cargo", ["test"], ["Cargo.toml"]),
    ];

    public IReadOnlyList<TestFrameworkDefinition> Frameworks => _frameworks;

    public TestFrameworkDefinition? DetectFramework(string workspaceRoot)
        => Directory.Exists(workspaceRoot)
            ? _frameworks.FirstOrDefault(f => f.MarkerFiles.Any(marker => Directory.EnumerateFiles(workspaceRoot, marker).Any()))
            : null;

    public async Task<TestRunSummary> RunAsync(string workspaceRoot, TestFrameworkDefinition framework, IProgress<TestCaseResult>? progress = null, CancellationToken cancellationToken = default)
    {
        var start = new ProcessStartInfo(framework.Command)
        {
            WorkingDirectory = workspaceRoot,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        framework.Arguments.ForEach(start.ArgumentList.Add);
        // Result lines are matched in English.
        start.Environment["DOTNET_CLI_UI_LANGUAGE"] = "en";

        var summary = new TestRunSummary { FrameworkName = framework.Name };
        var output = new StringBuilder();
        var clock = Stopwatch.StartNew();
        using var process = Process.Start(start)!;
        TestCaseResult? lastFailed = null;
        var section = string.Empty;

        void OnLine(string? line)
        {
            if (line is null)
                return;
            lock (summary)
            {
                output.AppendLine(line);
                var result = ParseOutputLine(line, framework.Name);
                if (result is not null)
                {
                    // pytest names each test by its file, so the explorer can open it there.
                    var file = Path.Combine(workspaceRoot, result.SuiteName.Split("::")[0]);
                    if (framework.Name == "pytest" && File.Exists(file))
                        result.FilePath = file;
                    summary.Results.Add(result);
                    lastFailed = result.IsFailed ? result : null;
                    section = string.Empty;
                    progress?.Report(result);
                    return;
                }

                // pytest reports each failure after the run under a "___ Class.test ___" heading;
                // the first location under it is the test's failing line.
                if (framework.Name == "pytest" && PytestFailureHeading().Match(line) is { Success: true } heading)
                {
                    lastFailed = summary.Results.FirstOrDefault(r => r.IsFailed && PytestHeadingName(r) == heading.Groups["name"].Value);
                    section = "pytest";
                    return;
                }

                // dotnet test prints a failure's message and stack under headings after its line.
                var trimmed = line.Trim();
                if (lastFailed is null || trimmed.Length == 0)
                    return;
                if (trimmed is "Error Message:" or "Stack Trace:")
                    section = trimmed;
                else if (section == "Error Message:")
                    lastFailed.FailureMessage = (lastFailed.FailureMessage + "\n" + trimmed).Trim();
                else if (section == "pytest" && lastFailed.Line == 0 && PytestLocation().Match(trimmed) is { Success: true } location)
                    lastFailed.Line = int.Parse(location.Groups["line"].Value, CultureInfo.InvariantCulture);
                else if (section == "Stack Trace:")
                {
                    lastFailed.FailureStackTrace = (lastFailed.FailureStackTrace + "\n" + trimmed).Trim();
                    // The first frame with a source line is the test's, so the explorer can open it there.
                    if (lastFailed.FilePath.Length == 0 && DotnetFrameSource().Match(trimmed) is { Success: true } frame)
                        (lastFailed.FilePath, lastFailed.Line) = (frame.Groups["file"].Value, int.Parse(frame.Groups["line"].Value, CultureInfo.InvariantCulture));
                }
            }
        }

        process.OutputDataReceived += (_, e) => OnLine(e.Data);
        process.ErrorDataReceived += (_, e) => OnLine(e.Data);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        try
        {
            await process.WaitForExitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            process.Kill(entireProcessTree: true);
            throw;
        }

        // The parameterless wait drains the output events still queued.
        process.WaitForExit();
        summary.ExitCode = process.ExitCode;
        summary.Duration = clock.Elapsed;
        summary.Output = output.ToString();
        return summary;
    }

    public TestCaseResult? ParseOutputLine(string line, string frameworkName)
    {
        var match = frameworkName switch
        {
            "dotnet test" => DotnetLine().Match(line),
            "pytest" => PytestLine().Match(line),
            "go test" => GoLine().Match(line),
            "cargo test" => CargoLine().Match(line),
            _ => Match.Empty,
        };
        if (!match.Success)
            return null;

        // A full name is split into suite and test at its last "::" (pytest, cargo), else at its
        // last dot before any arguments (dotnet).
        var full = match.Groups["name"].Value;
        var plain = full.Split('(')[0];
        var colons = plain.LastIndexOf("::", StringComparison.Ordinal);
        var cut = colons >= 0 ? colons : plain.LastIndexOf('.');
        var result = new TestCaseResult
        {
            SuiteName = cut > 0 ? plain[..cut] : string.Empty,
            Name = cut > 0 ? full[(cut + (colons >= 0 ? 2 : 1))..] : full,
            Outcome = match.Groups["outcome"].Value.ToLowerInvariant() switch
            {
                "passed" or "pass" or "ok" or "xpass" => TestOutcome.Passed,
                "skipped" or "skip" or "ignored" or "xfail" => TestOutcome.Skipped,
                _ => TestOutcome.Failed,
            },
        };
        if (match.Groups["time"].Success)
        {
            var time = double.Parse(match.Groups["time"].Value, CultureInfo.InvariantCulture);
            result.DurationMs = (long)Math.Max(1, match.Groups["unit"].Value == "ms" ? time : time * 1000);
        }

        return result;
    }

    /// <summary>A pytest failure's heading name: "test_x", or "TestCalc.test_x" inside a class.</summary>
    private static string PytestHeadingName(TestCaseResult result)
        => string.Join('.', result.SuiteName.Split("::").Skip(1).Append(result.Name));

    private static TestFrameworkDefinition Framework(string name, string command, List<string> arguments, List<string> markers)
        => new() { Name = name, Command = command, Arguments = arguments, MarkerFiles = markers };

    // "  Passed Tiny.CalcTests.Adds [3 ms]"; the run's closing "Passed!  - Failed: 0" has no space after the word.
    [GeneratedRegex(@"^\s*(?<outcome>Passed|Failed|Skipped)\s+(?<name>\S+(\(.*\))?)(\s+\[<?\s*(?<time>[\d.]+)\s*(?<unit>ms|s)\])?\s*$")]
    private static partial Regex DotnetLine();

    // "at Tiny.CalcTests.Subtracts() in /src/CalcTests.cs:line 5"
    [GeneratedRegex(@"^at .+ in (?<file>.+):line (?<line>\d+)$")]
    private static partial Regex DotnetFrameSource();

    // "test_calc.py::test_add PASSED    [ 50%]"
    [GeneratedRegex(@"^(?<name>\S+::\S+)\s+(?<outcome>PASSED|FAILED|SKIPPED|ERROR|XFAIL|XPASS)\b")]
    private static partial Regex PytestLine();

    // "_____________ TestCalc.test_add _____________"
    [GeneratedRegex(@"^_{3,} (?<name>\S+) _{3,}$")]
    private static partial Regex PytestFailureHeading();

    // "test_calc.py:6: AssertionError"
    [GeneratedRegex(@"^\S+:(?<line>\d+):")]
    private static partial Regex PytestLocation();

    // "--- FAIL: TestAdd (0.01s)"
    [GeneratedRegex(@"^\s*--- (?<outcome>PASS|FAIL|SKIP): (?<name>\S+) \((?<time>[\d.]+)(?<unit>s)\)")]
    private static partial Regex GoLine();

    // "test tests::adds ... ok"
    [GeneratedRegex(@"^test (?<name>\S+) \.\.\. (?<outcome>ok|FAILED|ignored)")]
    private static partial Regex CargoLine();
}
