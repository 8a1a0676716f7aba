namespace Lorlato.Core.Models;

/// <summary>
/// One command per operating system. A platform with no command gets an empty string, never another
/// platform's command.
/// </summary>
public sealed class PlatformCommands
{
    public string Windows { get; set; } = string.Empty;
    public string MacOS { get; set; } = string.Empty;
    public string Linux { get; set; } = string.Empty;

    /// <summary>The command for this operating system, or "" when none is known for it.</summary>
    public string ForCurrentPlatform() => For(OperatingSystem.IsWindows(), OperatingSystem.IsMacOS(), OperatingSystem.IsLinux());

    public string For(bool isWindows, bool isMacOS, bool isLinux) =>
        isWindows ? Windows : isMacOS ? MacOS : isLinux ? Linux : string.Empty;

    public bool IsKnownFor(bool isWindows, bool isMacOS, bool isLinux)
        => !string.IsNullOrWhiteSpace(For(isWindows, isMacOS, isLinux));

    public bool IsKnownAnywhere
        => !string.IsNullOrWhiteSpace(Windows) || !string.IsNullOrWhiteSpace(MacOS) || !string.IsNullOrWhiteSpace(Linux);

    public static PlatformCommands Of(string windows = "", string macos = "", string linux = "") =>
        new() { Windows = windows, MacOS = macos, Linux = linux };
}
