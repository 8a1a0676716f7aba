namespace Lorlato.Core.Models;

/// <summary>
/// A single host→container port publish, edited before <c>docker run</c>. <c>0</c> for
/// <see cref="HostPort"/> means "Docker assigns one at run time" rather than a literal port 0.
/// </summary>
public class ContainerPortMapping
{
    public int ContainerPort { get; set; }

    /// <summary>0 = let the engine pick a free host port at run time.</summary>
    public int HostPort { get; set; }

    /// <summary>
    /// Any non-positive host port shows as auto. Example: 0 and 80 give "80 (auto)"; 8080 and 80
    /// give "8080 → 80".
    /// </summary>
    public string DisplayText => HostPort <= 0
        ? $"{ContainerPort} (auto)"
        : $"{HostPort} → {ContainerPort}";
}
