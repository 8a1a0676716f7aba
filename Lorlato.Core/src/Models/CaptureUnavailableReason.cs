namespace Lorlato.Core.Models;

/// <summary>
/// Why a packet-capture source can't run on this machine.
/// </summary>
public enum CaptureUnavailableReason
{
    /// <summary>
    /// None means capture can run.
    /// </summary>
    None,
    /// <summary>
    /// The OS packet-capture driver is not installed.
    /// </summary>
    DriverMissing,
    PermissionDenied,
    NoInterfaces,
    Other
}
