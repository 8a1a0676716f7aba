namespace Lorlato.Core.Interfaces;

/// <summary>
/// Decides whether the agent chains another step after a reply, and counts the steps of a chain.
/// </summary>
public interface IAutoContinueCoordinator
{
    int MaxIterations { get; set; }
    int CurrentIteration { get; }

    /// <summary>Starts a new chain at step 0.</summary>
    void Reset();

    /// <summary>False once the chain has reached <see cref="MaxIterations"/>.</summary>
    bool ShouldContinue(string assistantText);

    /// <summary>
    /// Counts the next step and returns its prompt, which starts with "Continue with the next feature".
    /// </summary>
    string GetNextContinuationPrompt();
}
