namespace Lorlato.Core.Models;

/// <summary>
/// A real container as reported by the engine (<c>docker ps</c>), for the run/stop/remove UI.
/// This is live runtime state — it says what's actually on the machine right now.
/// </summary>
public class LiveContainer
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Image { get; set; } = string.Empty;
    /// <summary>
    /// Free text from the engine; IsRunning is set separately and is never derived from this
    /// string.
    /// </summary>
    public string Status { get; set; } = string.Empty;    // e.g. "Up 3 minutes" / "Exited (0) ..."
    public string Ports { get; set; } = string.Empty;

    public bool IsRunning { get; set; }

    /// <summary>True if Lorlato created this container (named with the "lorlato-" prefix).</summary>
    public bool IsLorlatoManaged => Name.StartsWith("lorlato-", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// <see cref="Ports"/> if the engine reported any, otherwise an explicit placeholder —
    /// avoids two separate UI labels that only differ by one string and can drift apart.
    /// </summary>
    public string PortsText => string.IsNullOrWhiteSpace(Ports) ? "No published ports" : Ports;

    public string StateText => IsRunning ? "Running" : "Stopped";

    /// <summary>Matches <see cref="ContainerRuntime.StatusColor"/>'s convention for the UI badge.</summary>
    public string StatusColor => IsRunning ? "#23D18B" : "#8B949E";
}
