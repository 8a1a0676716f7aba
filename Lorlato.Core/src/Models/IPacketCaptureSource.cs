namespace Lorlato.Core.Models;

/// <summary>
/// OS-level packet-capture capability: enumerating the machine's real network
/// interfaces and streaming raw wire frames off an opened device. Both
/// adapters — the real pcap-backed one and the explicit-opt-in simulated one
/// — implement this single contract (README §5).
/// </summary>
public interface IPacketCaptureSource
{
    /// <summary>
    /// Label shown to the user when choosing a capture source.
    /// </summary>
    string DisplayName { get; }
    /// <summary>
    /// True for the simulated adapter, whose frames are generated rather than captured.
    /// </summary>
    bool IsSimulated { get; }

    /// <summary>
    /// Reports whether this capture source can actually run on this machine
    /// (README §6.8: detect a missing pcap driver/OS permission and surface it
    /// as a clear status).
    /// </summary>
    CaptureAvailability Probe();

    /// <summary>Begins streaming frames from <paramref name="interfaceId"/>; <paramref name="onFrame"/> fires on the capture thread for every frame received until <see cref="Stop"/> is called.</summary>
    void Start(string interfaceId, Action<ReadOnlyMemory<byte>, DateTime> onFrame);

    /// <summary>
    /// Ends the stream; onFrame is not called again after this returns.
    /// </summary>
    void Stop();
}
