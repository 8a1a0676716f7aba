/*
 * Describes one toolchain for display. Changing IsDetected or Version re-raises StatusText, which
 * reads "Ready · version" when detected and "Not found" otherwise.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

public partial class ToolchainInfo : ObservableObject
{
    public string StatusText => IsDetected ? $"Ready · {Version}" : "Not found";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private bool _isDetected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private string _version = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Language { get; set; } = string.Empty;

    public string Executable { get; set; } = string.Empty;

    public string InstallCommand { get; set; } = string.Empty;

    public string DocsUrl { get; set; } = string.Empty;
}
