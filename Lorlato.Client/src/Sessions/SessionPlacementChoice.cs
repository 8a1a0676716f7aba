using Lorlato.Client.Pairing;
using Lorlato.Server.Contracts;

namespace Lorlato.Client.Sessions;

/// <summary>
/// The user's choice of where a session runs: local, or on a chosen paired
/// server. Kept separate from <see cref="SessionPlacement"/> so the UI can hold
/// a concrete <see cref="PairedDevice"/> target without polluting the contract.
/// </summary>
public sealed class SessionPlacementChoice
{
    /// <summary>
    /// Defaults to Local, so a choice built with no settings counts as usable.
    /// </summary>
    public SessionPlacement Placement { get; init; } = SessionPlacement.Local;

    /// <summary>The server to run on; null when <see cref="Placement"/> is Local.</summary>
    public PairedDevice? Server { get; init; }

    public static SessionPlacementChoice Local() =>
        new() { Placement = SessionPlacement.Local, Server = null };

    /// <summary>
    /// A server placement can only be built with a non-null device.
    /// </summary>
    public static SessionPlacementChoice On(PairedDevice server) =>
        new()
        {
            Placement = SessionPlacement.Server,
            Server = server ?? throw new ArgumentNullException(nameof(server))
        };

    /// <summary>True when the choice is fully specified and can seed a session.</summary>
    public bool IsUsable => Placement == SessionPlacement.Local || Server is not null;

    /// <summary>Short, user-facing label for a target row in the UI.</summary>
    public string Label => Placement == SessionPlacement.Local
        ? "Local"
        : Server?.Name ?? "Server";
}
