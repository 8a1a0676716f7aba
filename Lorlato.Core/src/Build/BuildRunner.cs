namespace Lorlato.Core.Build;

/// <summary>Runs a detected <see cref="Lorlato.Core.Models.BuildProfile"/>; holds the outcome the build panel keeps.</summary>
public static class BuildRunner
{
    /// <summary>How the last build ended: its exit code and what it printed.</summary>
    public sealed record BuildResult(bool Succeeded, int ExitCode, string Output, TimeSpan Duration);
}
