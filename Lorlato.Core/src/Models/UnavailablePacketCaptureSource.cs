/*
 * Represents a capture source that cannot capture. Probe reports it unavailable with the stored
 * kind and reason, Start always throws with that same reason, and Stop does nothing.
 */
using System;

namespace Lorlato.Core.Models;

public sealed class UnavailablePacketCaptureSource : IPacketCaptureSource
{
    private readonly string _reason;
    private readonly CaptureUnavailableReason _kind;

    public UnavailablePacketCaptureSource(string? reason = null, CaptureUnavailableReason kind = CaptureUnavailableReason.Other)
    {
        // A null reason gets a default message, which both Probe and the Start exception use.
        _reason = reason ?? "No live capture backend is configured in this build.";
        _kind = kind;
    }

    public string DisplayName => "unavailable";

    public bool IsSimulated => false;

    public CaptureAvailability Probe() => CaptureAvailability.Unavailable(_kind, _reason);

    public void Start(string interfaceId, Action<ReadOnlyMemory<byte>, DateTime> onFrame)
    {
        throw new InvalidOperationException(_reason);
    }

    /// <summary>
    /// There is nothing to release, since Start never begins a capture.
    /// </summary>
    public void Stop()
    {
    }
}
