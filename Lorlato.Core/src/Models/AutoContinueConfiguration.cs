namespace Lorlato.Core.Models;

/// <summary>
/// The auto-continue settings: how many steps a chain may take and the directives appended to
/// every continuation prompt.
/// </summary>
public class AutoContinueConfiguration
{
    public int MaxIterations { get; set; } = 50;
    public string CustomDirectives { get; set; } = string.Empty;

    /// <summary>Replies without progress after which the chain counts as stuck; 0 never does.</summary>
    public int StuckThreshold { get; set; } = 3;
}
