using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

/// <summary>
/// One row in the Test Explorer — a discovered test method and its latest run status. Lives in
/// Lorlato.Core (no UI or compiler dependency) so the model layer can be unit-tested.
/// </summary>
public partial class TestCaseResult : ObservableObject
{
    /// <summary>The test method name, for display and run selection.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>The declaring class name — groups tests into suites in the explorer.</summary>
    public string SuiteName { get; set; } = string.Empty;

    /// <summary>The source file defining the test, so the explorer can jump to it.</summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>1-based line of the test in its source file.</summary>
    public int Line { get; set; }

    /// <summary>The latest outcome. Drives the status letter, colour, and detail panel.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusLetter), nameof(StatusColor), nameof(DurationText), nameof(IsFailed))]
    public partial TestOutcome Outcome { get; set; }

    /// <summary>Wall-clock time of the last run, in milliseconds.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(DurationText))]
    public partial long DurationMs { get; set; }

    /// <summary>The thrown exception text while <see cref="IsFailed"/>; otherwise empty.</summary>
    [ObservableProperty]
    public partial string FailureMessage { get; set; } = string.Empty;

    /// <summary>Stack trace accompanying <see cref="FailureMessage"/>; otherwise empty.</summary>
    [ObservableProperty]
    public partial string FailureStackTrace { get; set; } = string.Empty;

    /// <summary>Single-letter status shown in the sidebar row.</summary>
    public string StatusLetter => Outcome switch
    {
        TestOutcome.Passed => "P",
        TestOutcome.Failed => "F",
        TestOutcome.Skipped => "S",
        TestOutcome.Running => "…",
        _ => "·"
    };

    /// <summary>Status colour shown next to the status letter (hex).</summary>
    public string StatusColor => Outcome switch
    {
        TestOutcome.Passed => "#23D18B",
        TestOutcome.Failed => "#F85149",
        TestOutcome.Skipped => "#8B949E",
        TestOutcome.Running => "#F5A524",
        _ => "#6E7681"
    };

    /// <summary>The formatted run duration ("12 ms" / "1.3 s"), empty until the test runs.</summary>
    public string DurationText
    {
        get
        {
            // Zero stands for not yet run, so a test that really took 0 ms also shows no duration.
            if (DurationMs <= 0) return string.Empty;
            // At 1000 ms and above one decimal place of seconds is shown, so 1340 gives 1.3 s;
            // ToString uses the current culture's decimal separator.
            return DurationMs >= 1000 ? (DurationMs / 1000.0).ToString("F1") + " s" : DurationMs + " ms";
        }
    }

    /// <summary>Whether the test failed — drives the Test Explorer's Failed filter.</summary>
    public bool IsFailed => Outcome == TestOutcome.Failed;

    /// <summary>Display name of the test — the method prefixed with its suite.</summary>
    public string DisplayName => string.IsNullOrWhiteSpace(SuiteName) ? Name : (SuiteName + "." + Name);
}
