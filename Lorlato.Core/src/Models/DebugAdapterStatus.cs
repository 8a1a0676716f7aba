/*
 * Holds the observable state of one debug adapter. IsRunning and StatusText raise change
 * notifications, and BadgeColor is derived from IsRunning each time it is read.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

public partial class DebugAdapterStatus : ObservableObject
{
    public string Name { get; set; } = "";
    public string Language { get; set; } = "";
    [ObservableProperty] private bool _isRunning;
    [ObservableProperty] private string _statusText = "Stopped";

    public string BadgeColor => IsRunning ? "#23D18B" : "#8E949E";
}
