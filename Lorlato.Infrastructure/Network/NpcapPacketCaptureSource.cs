/*
 * Checks whether live capture can work, then runs one capture at a time and passes each frame's
 * bytes and UTC timestamp to a callback. Probe lists the devices and turns a failure to load the
 * native library into a driver-missing result. Because listing works without rights, it then
 * test-opens one device before it returns the interface list. Start stops any earlier capture and
 * stores the newly opened device under _gate. Stop takes the device out under the same lock and
 * closes it outside the lock, so a second Stop finds nothing and returns.
 */
using Lorlato.Core.Models;
using SharpPcap;
using SharpPcap.LibPcap;

namespace Lorlato.Infrastructure.Network;

/// <summary>
/// Live capture through SharpPcap: Npcap on Windows, libpcap elsewhere. <see cref="Probe"/>
/// reports a missing driver or missing capture rights with the reason the system gave.
/// </summary>
public sealed class NpcapPacketCaptureSource : IPacketCaptureSource
{
    /// <summary>libpcap's PCAP_IF_UP interface flag.</summary>
    private const uint InterfaceUp = 0x2;

    /// <summary>
    /// Guards only the swap of _device; stopping and closing the device run outside the lock.
    /// </summary>
    private readonly object _gate = new();
    private LibPcapLiveDevice? _device;

    public string DisplayName => OperatingSystem.IsWindows() ? "Npcap" : "libpcap";

    public bool IsSimulated => false;

    public CaptureAvailability Probe()
    {
        LibPcapLiveDeviceList devices;
        try
        {
            devices = LibPcapLiveDeviceList.New();
        }
        catch (Exception ex) when (ex is DllNotFoundException or TypeInitializationException or EntryPointNotFoundException or BadImageFormatException)
        {
            // A TypeInitializationException wraps the real load error, so the inner exception's
            // message is reported when there is one.
            return Unavailable(CaptureUnavailableReason.DriverMissing,
                (OperatingSystem.IsWindows() ? "Npcap is not installed" : "libpcap is not installed (Debian: libpcap0.8)") + ": " + (ex.InnerException ?? ex).Message);
        }
        catch (PcapException ex)
        {
            // Any other pcap failure while listing is passed on as Other with the library's own
            // message.
            return Unavailable(CaptureUnavailableReason.Other, ex.Message);
        }

        if (devices.Count == 0)
        {
            return Unavailable(CaptureUnavailableReason.NoInterfaces, "No network interface can be captured on.");
        }

        // Listing works without rights; opening a device is what needs them.
        var probe = devices.FirstOrDefault(d => (d.Flags & InterfaceUp) != 0) ?? devices[0];
        // The probe device is an interface that is up if there is one, else the first. It is
        // opened with a short read timeout and closed at once, only to find out whether opening is
        // allowed.
        try
        {
            probe.Open(new DeviceConfiguration { ReadTimeout = 100 });
            probe.Close();
        }
        catch (PcapException ex)
        {
            // Denial is recognised either by the error code or by the fragment "permi" in the
            // message, in any case.
            var denied = ex.Error == PcapError.PermissionDenied || ex.Message.Contains("permi", StringComparison.OrdinalIgnoreCase);
            return Unavailable(denied ? CaptureUnavailableReason.PermissionDenied : CaptureUnavailableReason.Other,
                denied ? "Capture needs administrator rights (or CAP_NET_RAW): " + ex.Message : ex.Message);
        }

        // Interfaces that are down are listed too, told apart by IsUp; a blank description falls
        // back to the device name.
        return CaptureAvailability.Available(devices
            .Select(d => new CaptureInterface
            {
                Id = d.Name,
                Description = string.IsNullOrWhiteSpace(d.Description) ? d.Name : d.Description,
                IsUp = (d.Flags & InterfaceUp) != 0,
            })
            .ToList());
    }

    public void Start(string interfaceId, Action<ReadOnlyMemory<byte>, DateTime> onFrame)
    {
        ArgumentNullException.ThrowIfNull(onFrame);
        // Stopping first means a second Start replaces the running capture instead of leaving it
        // open.
        Stop();
        var devices = LibPcapLiveDeviceList.New();
        // Without a chosen interface the first one that is up is used.
        var device = (interfaceId is null
            ? devices.FirstOrDefault(d => (d.Flags & InterfaceUp) != 0) ?? devices.FirstOrDefault()
            : devices.FirstOrDefault(d => d.Name == interfaceId))
            ?? throw new InvalidOperationException($"No capture interface named '{interfaceId}'.");

        device.Open(new DeviceConfiguration { Mode = DeviceModes.Promiscuous, ReadTimeout = 250 });
        // The frame is copied to a new array with ToArray, and its capture time is converted to
        // UTC before the callback gets it.
        device.OnPacketArrival += (_, capture) => onFrame(capture.Data.ToArray(), capture.Header.Timeval.Date.ToUniversalTime());
        device.StartCapture();
        // The device is stored only after it has opened and started; if Open or StartCapture
        // throws, nothing is stored for Stop to find.
        lock (_gate) _device = device;
    }

    public void Stop()
    {
        LibPcapLiveDevice? device;
        lock (_gate)
        {
            device = _device;
            _device = null;
        }

        if (device is null) return;
        // StopCapture waits for the capture thread, so no frame arrives after this returns.
        if (device.Started) device.StopCapture();
        // Closing follows StopCapture so the handle is released only once capturing has ended.
        device.Close();
    }

    private static CaptureAvailability Unavailable(CaptureUnavailableReason reason, string message) => new()
    {
        Reason = reason,
        Message = message,
        RemedyUrl = reason == CaptureUnavailableReason.DriverMissing && OperatingSystem.IsWindows() ? "https://npcap.com/#download" : null,
    };
}
