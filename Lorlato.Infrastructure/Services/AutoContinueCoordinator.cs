using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Services;

/// <summary>
/// Counts the steps of an auto-continue chain and stops it at <see cref="MaxIterations"/>.
/// </summary>
public sealed class AutoContinueCoordinator : IAutoContinueCoordinator
{
    public int MaxIterations { get; set; } = new AutoContinueConfiguration().MaxIterations;

    public int CurrentIteration { get; private set; }

    public void Reset() => CurrentIteration = 0;

    /// <summary>
    /// True while steps are left and the reply has text to build on.
    /// </summary>
    public bool ShouldContinue(string assistantText) =>
        CurrentIteration < MaxIterations && !string.IsNullOrWhiteSpace(assistantText);

    /// <summary>
    /// The prompt starts with "Continue with the next feature", which the chat keeps as the same
    /// chain; the counter never passes the maximum.
    /// </summary>
    public string GetNextContinuationPrompt()
    {
        CurrentIteration = Math.Min(CurrentIteration + 1, Math.Max(MaxIterations, 0));
        return $"Continue with the next feature (step {CurrentIteration} of {MaxIterations}). Pick up where the last reply stopped.";
    }
}
