using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

// <summary>
// Pure rules for walking the language server's selection ladder.
//
// Alt+Up and Alt+Down drive a stack of enclosing ranges the language server
// computed. The ladder only has to be fetched again when there is no ladder, or
// when the editor has already reached its end and has nothing left to apply
// locally — everywhere else the keystroke stays on the editor's own stack and
// costs no round trip.
//
// Every decision lives here rather than in the view, because the view cannot be
// driven without an Avalonia dispatcher while the rules can be tested outright.
// </summary>
public static class SelectionLadder
{
    // <summary>The status line when the ladder is already at its smallest range.</summary>
    public const string SmallestStatus = "Already at the smallest selection.";

    // <summary>
    // What pressing wider should do with the state the editor is already in.
    //
    // Reusing keeps the keystroke local. Fetching asks the server first, either
    // because there is no ladder yet or because the ladder has already been
    // exhausted and its end may have moved while the file changed.
    // </summary>
    public static ExpandAction NextExpandAction(int ladderCount, int currentIndex)
    {
        var hasLadder = ladderCount > 0;
        var hasWiderRange = currentIndex < ladderCount - 1;

        return hasLadder && hasWiderRange
            ? ExpandAction.ReuseLadder
            : ExpandAction.FetchLadder;
    }

    // <summary>
    // False for an empty ladder or one already at its smallest range, so the
    // caller reports "already as small as it gets" rather than inventing one.
    // </summary>
    public static bool CanShrink(int ladderCount, int currentIndex)
        => ladderCount > 0 && currentIndex > 0;

    // <summary>
    // A single step reads "step", anything else reads "steps".
    // </summary>
    public static string FreshLadderStatus(int ladderCount)
        => ladderCount == 1
            ? "1 step available"
            : $"{ladderCount} steps - press Alt+Up again to expand";

    public static string StepStatus(
        int currentIndex, int ladderCount, LspSelectionRange range)
        => $"Step {currentIndex + 1} of {ladderCount}: {range.RangeText}";

    // <summary>Whether Alt+Up can reuse the current ladder or must ask the server.</summary>
    public enum ExpandAction
    {
        ReuseLadder,
        FetchLadder
    }
}
