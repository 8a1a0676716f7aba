/*
 * Tests the test runner's framework detection, execution and output parsing. Two facts write a
 * small dotnet test project and a pytest file into temporary folders, detect the framework by
 * name, run it with a timeout and check the summary and per-test results. The theory passes single
 * output lines from several runners to ParseOutputLine. SyncProgress passes each reported result
 * straight to a delegate.
 */
using System.Collections.Concurrent;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Testing;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Testing;

public class TestRunnerServiceTests
{
    private readonly TestRunnerService _runner = new();

    [Fact]
    public async Task A_dotnet_test_project_is_detected_run_and_summarised_with_its_failure()
    {
        var root = Directory.CreateTempSubdirectory("lorlato-dotnet-test").FullName;
        // The project is marked as a test project and references the test SDK and xunit, so dotnet
        // test can build and run it.
        File.WriteAllText(Path.Combine(root, "Tiny.Tests.csproj"), """
            <Project Sdk="Microsoft.NET.Sdk">
              <PropertyGroup><TargetFramework>net10.0</TargetFramework><IsTestProject>true</IsTestProject></PropertyGroup>
              <ItemGroup>
                <PackageReference Include="Microsoft.NET.Test.Sdk" Version="18.0.1" />
                <PackageReference Include="xunit" Version="2.9.3" />
                <PackageReference Include="xunit.runner.visualstudio" Version="3.1.5" />
              </ItemGroup>
            </Project>
            """);
        File.WriteAllText(Path.Combine(root, "CalcTests.cs"), """
            namespace Tiny;
            public class CalcTests
            {
                [Xunit.Fact] public void Adds() => Xunit.Assert.Equal(4, 2 + 2);
                [Xunit.Fact] public void Subtracts() => Xunit.Assert.Equal(1, 2 - 2);
            }
            """);
        // A concurrent bag is used because results may be reported from another thread.
        var reported = new ConcurrentBag<TestCaseResult>();

        var framework = _runner.DetectFramework(root);
        Assert.Equal("dotnet test", framework?.Name);
        // The cap is generous because the project is built before its tests run.
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(4));
        // SyncProgress records each result at once, where Progress<T> would post it to a context,
        // so the count of 2 is complete when RunAsync returns.
        var summary = await _runner.RunAsync(root, framework!, new SyncProgress(reported.Add), timeout.Token);

        Assert.Equal((1, 1), (summary.Passed, summary.Failed));
        // One failing test is enough to make the run's exit code nonzero.
        Assert.NotEqual(0, summary.ExitCode);
        var failed = Assert.Single(summary.Results, r => r.IsFailed);
        Assert.Equal(("Tiny.CalcTests", "Subtracts"), (failed.SuiteName, failed.Name));
        Assert.Contains("Assert.Equal() Failure", failed.FailureMessage);
        Assert.Equal((Path.Combine(root, "CalcTests.cs"), 5), (failed.FilePath, failed.Line));
        Assert.Equal(2, reported.Count);
    }

    [Fact]
    public async Task A_pytest_folder_is_detected_and_run()
    {
        var root = Directory.CreateTempSubdirectory("lorlato-pytest").FullName;
        // Under pyenv this folder uses the system Python, the one Debian's pytest is installed for.
        File.WriteAllText(Path.Combine(root, ".python-version"), "system\n");
        File.WriteAllText(Path.Combine(root, "test_calc.py"), "def test_add():\n    assert 2 + 2 == 4\n\ndef test_sub():\n    assert 2 - 2 == 1\n");

        var framework = _runner.DetectFramework(root);
        Assert.Equal("pytest", framework?.Name);
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        // A null progress is accepted when no live reports are needed.
        var summary = await _runner.RunAsync(root, framework!, null, timeout.Token);

        // Results keep file order, are named by function and show their outcome.
        Assert.Equal(["test_add:Passed", "test_sub:Failed"], summary.Results.Select(r => $"{r.Name}:{r.Outcome}"));
        Assert.All(summary.Results, r => Assert.Equal("test_calc.py", r.SuiteName));
    }

    /// <summary>
    /// A null suite and name mean the line is not a result, such as a summary line; go test lines
    /// have an empty suite, dotnet test splits at the last dot before the parameter list, and cargo
    /// test splits at the last "::".
    /// </summary>
    [Theory]
    [InlineData("dotnet test", "  Skipped Tiny.CalcTests.Later(x: 1) [< 1 ms]", "Tiny.CalcTests", "Later(x: 1)", TestOutcome.Skipped)]
    [InlineData("go test", "    --- FAIL: TestAdd (1.50s)", "", "TestAdd", TestOutcome.Failed)]
    [InlineData("cargo test", "test tests::adds ... ok", "tests", "adds", TestOutcome.Passed)]
    [InlineData("dotnet test", "Passed!  - Failed:     0, Passed:     2, Skipped:     0", null, null, TestOutcome.NotRun)]
    [InlineData("pytest", "FAILED test_calc.py::test_sub - assert 0 == 1", null, null, TestOutcome.NotRun)]
    public void Result_lines_are_split_into_suite_name_and_outcome_and_summary_lines_are_not(string framework, string line, string? suite, string? name, TestOutcome outcome)
    {
        var result = _runner.ParseOutputLine(line, framework);

        Assert.Equal((suite, name), (result?.SuiteName, result?.Name));
        // The outcome is checked only when the line was parsed as a result.
        if (result is not null)
            Assert.Equal(outcome, result.Outcome);
    }

    private sealed class SyncProgress(Action<TestCaseResult> report) : IProgress<TestCaseResult>
    {
        public void Report(TestCaseResult value) => report(value);
    }
}
