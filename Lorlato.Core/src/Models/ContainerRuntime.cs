namespace Lorlato.Core.Models;

/// <summary>
/// A container engine Lorlato knows how to drive — Docker or Podman. <see cref="Command"/> is the
/// executable name (e.g. "docker"); <see cref="Version"/> is the reported runtime version and,
/// like the other probe fields, is worked out at runtime — whether the engine is actually
/// reachable is a moment-in-time fact about the machine.
/// </summary>
public class ContainerRuntime
{
    public string Name { get; set; } = string.Empty;
    public string Command { get; set; } = string.Empty;

    /// <summary>True when the binary was found and answered a version check.</summary>
    public bool IsInstalled { get; set; }

    /// <summary>True when a trivial command (<c>info</c>) succeeded — the engine is running and usable.</summary>
    public bool IsReady { get; set; }

    /// <summary>e.g. "24.0.5" — empty until installed and answering.</summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>Short human-readable state for the UI — "Ready (24.0.5)", "Installed but not running", "Not installed".</summary>
    public string StatusText
    {
        get
        {
            // Not-installed takes precedence, so IsReady true with IsInstalled false still reads
            // "Not installed".
            if (!IsInstalled) return "Not installed";
            if (!IsReady) return "Installed but not running";
            // An empty Version shows as "Ready ()".
            return $"Ready ({Version})";
        }
    }

    /// <summary>
    /// A status color for the UI badge — kept as a plain hex string rather than an
    /// Avalonia brush so Lorlato.Core stays UI-framework-free.
    /// </summary>
    public string StatusColor
    {
        get
        {
            // Same precedence as StatusText, so the text and colour always agree.
            if (!IsInstalled) return "#8B949E";  // muted gray
            if (!IsReady) return "#F5A524";      // amber
            return "#23D18B";                    // green
        }
    }
}
