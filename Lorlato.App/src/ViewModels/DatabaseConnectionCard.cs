using CommunityToolkit.Mvvm.ComponentModel;
using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// A saved or discovered connection as its card in the Databases view shows it (WorkspaceWindow.DatabaseConnectionCard.cs
/// BuildConnectionCard): name, where it points, how it was found, and whether it is open.
/// </summary>
public sealed partial class DatabaseConnectionCard(DatabaseConnectionProfile profile) : ObservableObject
{
    public const string ClosedColor = "#8B949E";
    public const string OpenColor = "#3FB950";
    public const string FailedColor = "#F85149";

    public DatabaseConnectionProfile Profile { get; } = profile;

    public string Name => Profile.Name;

    public string Location => Profile.Engine == DatabaseEngine.Sqlite
        ? Profile.FilePath ?? string.Empty
        : $"{Profile.Engine} · {Profile.Username}@{Profile.Host}:{(Profile.Port > 0 ? Profile.Port : DatabaseConnectionProfile.DefaultPort(Profile.Engine))}/{Profile.Database}";

    public string DiscoveryLabel => Profile.Discovery == DatabaseDiscoverySource.Manual
        ? string.Empty
        : $"found by {Profile.Discovery}: {Profile.DiscoveredFrom}";

    [ObservableProperty] public partial string StateColor { get; set; } = ClosedColor;
    [ObservableProperty] public partial string StateLabel { get; set; } = "Not open";

    /// <summary>The editor writes into <see cref="Profile"/>; the card shows the new values.</summary>
    public void Refresh() => OnPropertyChanged(string.Empty);
}
