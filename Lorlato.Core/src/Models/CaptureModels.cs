namespace Lorlato.Core.Models;

/// <summary>A network interface a capture source can listen on.</summary>
public sealed class CaptureInterface
{
    public string Id { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public bool IsUp { get; init; }
}

/// <summary>Whether live capture can start here, and if not, why and what to do about it.</summary>
public sealed class CaptureAvailability
{
    public bool IsAvailable { get; init; }
    public CaptureUnavailableReason Reason { get; init; }
    public string Message { get; init; } = string.Empty;
    public string? RemedyUrl { get; init; }
    public IReadOnlyList<CaptureInterface> Interfaces { get; init; } = [];

    public static CaptureAvailability Available(IReadOnlyList<CaptureInterface> interfaces) => new()
    {
        IsAvailable = true,
        Reason = CaptureUnavailableReason.None,
        Interfaces = interfaces,
    };

    public static CaptureAvailability Unavailable(CaptureUnavailableReason reason, string message) => new()
    {
        IsAvailable = false,
        Reason = reason,
        Message = message,
    };
}

/// <summary>One decoded frame: when, how long, who to whom, and the top protocol.</summary>
public sealed class CapturedPacket
{
    public DateTime TimestampUtc { get; init; }
    public int Length { get; init; }
    public string Source { get; init; } = string.Empty;
    public string Destination { get; init; } = string.Empty;
    public string Protocol { get; init; } = string.Empty;
}
