using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Discovers the workspace's test framework and runs it, streaming structured results.
/// </summary>
public interface ITestRunner
{
    /// <summary>Frameworks the runner knows how to drive, e.g. dotnet test, pytest.</summary>
    IReadOnlyList<TestFrameworkDefinition> Frameworks { get; }

    /// <summary>Matches build/config markers in <paramref name="workspaceRoot"/> to a framework, or null.</summary>
    TestFrameworkDefinition? DetectFramework(string workspaceRoot);

    /// <summary>
    /// Runs the workspace's tests, reporting each parsed case through
    /// <paramref name="progress"/> as it is discovered.
    /// </summary>
    Task<TestRunSummary> RunAsync(string workspaceRoot, TestFrameworkDefinition framework, IProgress<TestCaseResult>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Parses a single line of test-runner output into a case result, or null
    /// if the line isn't a recognized test-result line. Exposed for testing.
    /// </summary>
    TestCaseResult? ParseOutputLine(string line, string frameworkName);
}
