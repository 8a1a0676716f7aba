namespace Lorlato.Core.Models;

using System.Text.RegularExpressions;

/// <summary>
/// Turns an agent's catalog entry into something that can actually be executed, with nothing
/// spawned — so the decision logic can be exercised by unit tests.
/// </summary>
public static class AgentInstallPlanner
{
    /// <summary>
    /// The command that brings an agent up, or an explanation of why there is none to run.
    /// An empty command means "nothing to execute" and the reason says why.
    /// </summary>
    public static (string Command, string Reason) PlanInstall(ExternalAgentDefinition agent)
    {
        ArgumentNullException.ThrowIfNull(agent);

        // Bundled and ApiKeyOnly are checked before InstallCommand, so any command set on those
        // agents is never returned.
        if (agent.InstallMethod == AgentInstallMethod.Bundled)
        {
            return (string.Empty, $"{agent.Name} is bundled — nothing to install.");
        }

        if (agent.InstallMethod == AgentInstallMethod.ApiKeyOnly)
        {
            return (string.Empty, $"{agent.Name} needs no install; add the {agent.Author} API key in Settings.");
        }

        // A Manual or other method with a blank command also lands here. The reason then points at
        // Homepage, which may itself be empty.
        if (string.IsNullOrWhiteSpace(agent.InstallCommand))
        {
            return (string.Empty, $"No install command is known for {agent.Name}; see {agent.Homepage}.");
        }

        return (agent.InstallCommand, $"Installing {agent.Name} with: {agent.InstallCommand}");
    }

    /// <summary>
    /// The command that launches the agent on a task, with the task and workspace quoted for the
    /// platform the shell will actually run on, so quotes in them are handled as text.
    /// </summary>
    public static string BuildRunCommand(
        ExternalAgentDefinition agent,
        string? task,
        string? workspace,
        bool? isWindows = null)
    {
        ArgumentNullException.ThrowIfNull(agent);
        if (string.IsNullOrWhiteSpace(agent.RunCommand))
        {
            // A blank template gives an empty string. Api and bundled entries have no RunCommand,
            // so callers get nothing to run for them.
            return string.Empty;
        }

        // The isWindows argument lets tests pick a quoting style. When it is null, the platform
        // running the code decides.
        var windows = isWindows ?? OperatingSystem.IsWindows();

        // Line breaks cannot survive a shell as one command, so they are folded first; everything
        // else is quoted, because a task legitimately contains quotes, dollars and backquotes.
        var quotedTask = Quote(Collapse(task), windows);
        var quotedWorkspace = Quote(Collapse(workspace), windows);

        // Only the exact lowercase placeholders are replaced, every time they appear. A template
        // without {workspace} simply drops the workspace. Both are replaced in one pass, so a
        // "{workspace}" inside the task text stays as text.
        return Regex.Replace(
            agent.RunCommand,
            @"\{(task|workspace)\}",
            m => m.Value == "{task}" ? quotedTask : quotedWorkspace);
    }

    /// <summary>
    /// Each run of CR and LF turns into one space. "a\r\n\r\nb" becomes "a b". Null or empty input
    /// gives "", which Quote turns into an empty quoted argument, '' or "".
    /// </summary>
    public static string Collapse(string? value) =>
        string.IsNullOrEmpty(value) ? string.Empty : Regex.Replace(value, @"[\r\n]+", " ").Trim();

    /// <summary>
    /// The whole value is wrapped as one argument. On POSIX, it's -&gt; 'it'\''s'. On Windows, say
    /// "hi" -&gt; "say ""hi""". Windows quoting does not escape % or !.
    /// </summary>
    public static string Quote(string value, bool isWindows)
    {
        if (isWindows)
        {
            // cmd.exe doubles embedded double-quotes and leaves everything else intact, which is
            // why the task is required to contain no line breaks first.
            return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
        }

        // POSIX single quotes take the string literally; an embedded quote becomes '\''.
        return "'" + value.Replace("'", "'\\''", StringComparison.Ordinal) + "'";
    }
}
