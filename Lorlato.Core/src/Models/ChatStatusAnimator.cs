namespace Lorlato.Core.Models;

/// <summary>
/// Pure copy for the agent's live busy indicator: rotating phrases per activity,
/// long-wait messaging, and display labels for the stage / activity tone chips.
/// </summary>
public static class ChatStatusAnimator
{
    /// <summary>How often the indicator swaps to the next phrase of the current activity.</summary>
    public const int RotationMilliseconds = 2400;

    /// <summary>
    /// Every set must stay non-empty, or Describe falls back to "Working".
    /// </summary>
    private static readonly Dictionary<AgentActivity, string[]> Phrases = new()
    {
        [AgentActivity.Thinking] = [
            "Thinking about your request",
            "Working out the best approach",
            "Reading the context",
            "Planning the changes"
        ],
        [AgentActivity.Waiting] =
        [
            "Waiting for the model",
            "Still waiting on the provider",
            "Holding for a response"
        ],
        [AgentActivity.Writing] =
        [
            "Writing the reply",
            "Composing the answer",
            "Putting it into words"
        ],
        [AgentActivity.RunningTool] =
        [
            "Running a tool",
            "Waiting on the command to finish",
            "Collecting the output"
        ],
        [AgentActivity.EditingFiles] =
        [
            "Editing files",
            "Applying the changes",
            "Writing to disk"
        ],
        [AgentActivity.ExecutingPlan] =
        [
            "Working through the plan",
            "Running the next step",
            "Making progress on the task list"
        ],
        [AgentActivity.WaitingForYou] =
        [
            "Waiting for your answer",
            "Over to you"
        ],
        [AgentActivity.Done] = ["Done"],
        [AgentActivity.Failed] = ["Something went wrong"],
        [AgentActivity.Idle] = ["Ready"]
    };

    /// <summary>The phrase at <paramref name="step"/> for the activity, wrapping around
    /// the set; an unknown activity falls back to a generic "Working" so a caller never
    /// has to special-case missing entries.</summary>
    public static string Describe(AgentActivity activity, int step)
    {
        if (!Phrases.TryGetValue(activity, out var phrases) || phrases.Length == 0)
            return "Working";
        // Double modulo keeps the index in range for negative steps: step -1 with 4 phrases gives
        // index 3.
        var index = ((step % phrases.Length) + phrases.Length) % phrases.Length;
        return phrases[index];
    }

    /// <summary>How many distinct phrases an activity rotates through (0 for an activity
    /// with none defined).</summary>
    public static int PhraseCount(AgentActivity activity)
        => Phrases.TryGetValue(activity, out var phrases) ? phrases.Length : 0;

    /// <summary>True when the activity is a live (non-idle, non-terminal) phase.</summary>
    public static bool IsBusy(AgentActivity activity)
        => activity is AgentActivity.Thinking
            or AgentActivity.Writing
            or AgentActivity.RunningTool
            or AgentActivity.EditingFiles
            or AgentActivity.ExecutingPlan
            or AgentActivity.WaitingForYou
            or AgentActivity.Waiting;

    /// <summary>A trailing-dots cadence ("", ".", "..", "...") driven by the same rotation
    /// step as the phrases, so the two animate together rather than on separate timers.</summary>
    public static string Dots(int step)
    {
        // Same wrap as Describe, so step 5 gives "." and step -1 gives "...".
        var stage = ((step % 4) + 4) % 4;
        return new string('.', stage);
    }

    /// <summary>The phrase plus its current dots cadence.</summary>
    public static string DescribeWithDots(AgentActivity activity, int step)
        => Describe(activity, step) + Dots(step);

    /// <summary>Short chip-sized label for an activity (the stage/tone chips).</summary>
    public static string ShortLabel(AgentActivity activity) => activity switch
    {
        AgentActivity.Thinking => "Thinking",
        AgentActivity.Waiting => "Waiting",
        AgentActivity.Writing => "Writing",
        AgentActivity.RunningTool => "Running",
        AgentActivity.EditingFiles => "Editing",
        AgentActivity.ExecutingPlan => "Working",
        AgentActivity.WaitingForYou => "Your turn",
        AgentActivity.Done => "Done",
        AgentActivity.Failed => "Failed",
        _ => "Ready"
    };

    /// <summary>Resource-key name for the activity's tone (pod chip / indicator), kept in
    /// Core so the mapping is testable without a UI host.</summary>
    public static string ColourKey(AgentActivity activity) => activity switch
    {
        AgentActivity.Thinking => "accent",
        AgentActivity.Waiting => "muted",
        AgentActivity.Writing => "accent",
        AgentActivity.RunningTool => "info",
        AgentActivity.EditingFiles => "info",
        AgentActivity.ExecutingPlan => "accent",
        AgentActivity.WaitingForYou => "warning",
        AgentActivity.Done => "success",
        AgentActivity.Failed => "error",
        _ => "muted"
    };
}
