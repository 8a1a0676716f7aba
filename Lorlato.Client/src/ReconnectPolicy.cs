namespace Lorlato.Client;

/// <summary>
/// How the desktop client retries a connection that dropped.
///
/// The connection is disposable, the session is not: a reconnect attaches again and
/// replays what it missed. This type only decides *when to try again*, and is
/// deliberately free of any transport so it can be tested without one.
/// </summary>
public sealed class ReconnectPolicy
{
    /// <summary>
    /// Never retry — a failed connection surfaces immediately and waits for the user.
    /// </summary>
    public static ReconnectPolicy None() => new()
    {
        MaxAttempts = 1,
        InitialDelay = TimeSpan.Zero
    };

    /// <summary>The wait before the first retry.</summary>
    public TimeSpan InitialDelay { get; init; } = TimeSpan.FromSeconds(1);

    /// <summary>The longest wait between retries — the cap on exponential back-off.</summary>
    public TimeSpan MaxDelay { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>The factor each wait is multiplied by.</summary>
    public double BackoffFactor { get; init; } = 2;

    /// <summary>Total attempts including the first. <c>1</c> means never retry.</summary>
    public int MaxAttempts { get; init; } = 6;

    /// <summary>
    /// The wait before retry <paramref name="attempt"/>, where attempt 1 is the first
    /// retry (i.e. the second attempt overall).
    ///
    /// Exponential and capped. Attempt 0 — the original connection — never waits.
    /// </summary>
    public TimeSpan DelayForAttempt(int attempt)
    {
        // Zero or negative attempts never wait.
        if (attempt <= 0)
        {
            return TimeSpan.Zero;
        }

        // An initial delay of zero or less means no wait on the first retry.
        if (attempt == 1 && InitialDelay <= TimeSpan.Zero)
        {
            return TimeSpan.Zero;
        }

        var seconds = InitialDelay.TotalSeconds;
        // Example with defaults: attempt 4 gives 1 × 2 × 2 × 2 = 8s; attempt 6 would reach 32s and
        // is capped at 30s.
        for (var i = 1; i < attempt; i++)
        {
            seconds *= BackoffFactor;
            // Stopping as soon as the cap is reached keeps a large attempt number from overflowing
            // to infinity.
            if (seconds >= MaxDelay.TotalSeconds)
            {
                return MaxDelay;
            }
        }

        var delay = TimeSpan.FromSeconds(seconds);
        // Also catches a single InitialDelay larger than MaxDelay, which the loop never checks for
        // attempt 1.
        return delay > MaxDelay ? MaxDelay : delay;
    }

    /// <summary>True while another attempt is allowed.</summary>
    public bool ShouldRetry(int attemptSoFar) => attemptSoFar < MaxAttempts;

    /// <summary>A short human label for the next attempt, for painting the UI.</summary>
    public string DescribeAttempt(int attemptSoFar) =>
        attemptSoFar >= MaxAttempts
            ? $"gave up after {MaxAttempts} attempt(s)"
            : $"attempt {attemptSoFar + 1} of {MaxAttempts}, next in {DelayForAttempt(attemptSoFar).TotalSeconds:0.#}s";
}
