/*
 * Holds one dev container's configuration as plain settable properties, plus an observable State
 * and ContainerId. The generated State setter also raises change notices for the derived
 * StateText, StateColor and IsRunning, so bound views refresh together.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.Core.Models;

public partial class DevContainerDefinition : ObservableObject
{
  public string Name { get; set; } = "Dev Container";
  public string ConfigPath { get; set; } = string.Empty;
  public string Image { get; set; } = string.Empty;
  public string Dockerfile { get; set; } = string.Empty;
  public string WorkspaceFolder { get; set; } = "/workspace";
  public List<string> Features { get; set; } = [];
  public List<ContainerPortMapping> Ports { get; set; } = [];
  public Dictionary<string, string> Environment { get; set; } = [];
  public string StartupCommand { get; set; } = string.Empty;
  public string ContainerName { get; set; } = string.Empty;
  /// <summary>
  /// Changing State through the generated property is what keeps the three derived members current;
  /// writing the field directly skips those notices.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(StateText))]
  [NotifyPropertyChangedFor(nameof(StateColor))]
  [NotifyPropertyChangedFor(nameof(IsRunning))]
  private ContainerState _state = ContainerState.NotCreated;

  [ObservableProperty]
  private string _containerId = string.Empty;

  public string StateText => State switch
  {
    ContainerState.Creating => "Creating",
    ContainerState.Running => "Running",
    ContainerState.Stopped => "Stopped",
    ContainerState.Failed => "Failed",
    ContainerState.NotCreated => "Not created",
    _ => "Unknown"
  };

  /// <summary>
  /// Only Running, Creating and Failed get their own colour; Stopped, NotCreated and any other
  /// value share the grey.
  /// </summary>
  public string StateColor => State switch
  {
    ContainerState.Running => "#23D18B",
    ContainerState.Creating => "#F5A524",
    ContainerState.Failed => "#F85149",
    _ => "#8B949E"
  };

  public bool IsRunning => State == ContainerState.Running;

  /// <summary>
  /// A non-blank Dockerfile wins over Image and shows only its file name, so
  /// "/repo/.devcontainer/app.Dockerfile" gives "Dockerfile: app.Dockerfile"; when both are blank
  /// the text says no image is set.
  /// </summary>
  public string SourceText => string.IsNullOrWhiteSpace(Dockerfile)
    ? (string.IsNullOrWhiteSpace(Image) ? "No image specified" : $"Image: {Image}")
    : $"Dockerfile: {System.IO.Path.GetFileName(Dockerfile)}";
}
