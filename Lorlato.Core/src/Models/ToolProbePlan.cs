/*
 * Decides whether to run a tool to read its version, and with what arguments. For checks its
 * inputs in a fixed order and returns a ToolProbeDecision from one of two factories. The decision
 * carries either the arguments to pass or a readable skip reason.
 */
namespace Lorlato.Core.Models;

public static class ToolProbePlan
{
    public static ToolProbeDecision For(string executable, string versionArgs, bool isGuiApplication, bool probeWithoutArguments = false)
    {
        if (string.IsNullOrWhiteSpace(executable))
        {
            return ToolProbeDecision.Skip("no executable was resolved for this tool");
        }

        if (isGuiApplication)
        {
            return ToolProbeDecision.Skip("this is a GUI application, which has no console version output");
        }

        // The missing-executable and GUI checks run first, so a GUI tool marked
        // ProbeWithoutArguments is still skipped. The flag also wins over an empty versionArgs.
        if (probeWithoutArguments)
        {
            return ToolProbeDecision.Probe(string.Empty);
        }

        if (string.IsNullOrWhiteSpace(versionArgs))
        {
            return ToolProbeDecision.Skip("this tool declares no version flag");
        }

        // Surrounding whitespace is dropped, so " --version " becomes "--version".
        return ToolProbeDecision.Probe(versionArgs.Trim());
    }
}

public sealed class ToolProbeDecision
{
    /// <summary>
    /// Private init setters leave the two factories as the only way to set these values. Probe
    /// leaves SkipReason empty, and Skip forces Arguments empty.
    /// </summary>
    public bool ShouldProbe { get; private init; }

    public string Arguments { get; private init; } = string.Empty;

    public string SkipReason { get; private init; } = string.Empty;

    public static ToolProbeDecision Probe(string arguments) => new()
    {
        ShouldProbe = true,
        Arguments = arguments,
    };

    public static ToolProbeDecision Skip(string reason) => new()
    {
        ShouldProbe = false,
        Arguments = string.Empty,
        SkipReason = reason,
    };
}
