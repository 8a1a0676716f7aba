/*
 * Represents one catalogue tool as a bindable object. Four observable fields hold install state,
 * an in-progress flag, the detected version and a probe skip reason. Their generated change
 * notifications also re-raise the computed status and button strings, so bound views refresh those
 * strings without extra code. IsInstalled is three-state: null means no result exists, false means
 * absent and true means present.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

public partial class DevToolCatalogEntry : ObservableObject
{
    /// <summary>
    /// Null means no check result exists. StatusText shows "Not checked" for it, and
    /// WasProbeSkipped requires it to stay null.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusColor))]
    [NotifyPropertyChangedFor(nameof(InstallButtonText))]
    private bool? _isInstalled;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    [NotifyPropertyChangedFor(nameof(StatusColor))]
    [NotifyPropertyChangedFor(nameof(InstallButtonText))]
    private bool _isInstalling;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private string _version = string.Empty;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private string _probeSkipReason = string.Empty;

    public string StatusText
    {
        get
        {
            // The installing flag outranks any install result. IsInstalled true with IsInstalling
            // true still reads "Installing…" and takes the amber colour.
            if (IsInstalling)
            {
                return "Installing…";
            }

            if (IsInstalled != true)
            {
                return IsInstalled == false ? "Not installed" : "Not checked";
            }

            // For example, Version "1.2.0" gives "Installed · 1.2.0", while a blank version gives
            // just "Installed".
            return string.IsNullOrWhiteSpace(Version) ? "Installed" : $"Installed · {Version}";
        }
    }

    public string StatusColor
    {
        get
        {
            if (IsInstalling)
            {
                return "#F5A524";
            }

            return IsInstalled == true ? "#23D18B" : "#8B949E";
        }
    }

    /// <summary>
    /// True only while no result exists and a reason was recorded. A later true or false result
    /// hides the reason without clearing it.
    /// </summary>
    public bool WasProbeSkipped => !IsInstalled.HasValue && !string.IsNullOrWhiteSpace(ProbeSkipReason);

    public string Name { get; set; } = string.Empty;

    public string Language { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public PlatformCommands InstallCommands { get; set; } = new();

    public string DownloadPage { get; set; } = string.Empty;

    public string VersionArgs { get; set; } = "--version";

    public string Category { get; set; } = "Toolchain";

    public string Executable { get; set; } = string.Empty;

    public bool HasInstallForThisPlatform => !string.IsNullOrWhiteSpace(InstallCommand);

    /// <summary>
    /// The download page is offered only when no install command resolves. A tool with both counts
    /// as installable.
    /// </summary>
    public bool HasDownloadFallback => !HasInstallForThisPlatform && !string.IsNullOrWhiteSpace(DownloadPage);

    /// <summary>
    /// Empty whenever an install command exists, so callers can show the text only when it is
    /// non-empty.
    /// </summary>
    public string NoInstallReason => !HasInstallForThisPlatform
        ? HasDownloadFallback
            ? "No one-line install for this platform — open the download page."
            : "No install command is known for this platform."
        : string.Empty;

    public bool IsGuiApplication { get; set; }

    public bool ProbeWithoutArguments { get; set; }

    public string InstallButtonText => IsInstalling ? "Installing…" : IsInstalled == true ? "Reinstall" : "Install";

    /// <summary>
    /// Resolved from InstallCommands on every read, so the two Has… flags and NoInstallReason
    /// follow any change to InstallCommands.
    /// </summary>
    public string InstallCommand => InstallCommands.ForCurrentPlatform();
}
