/*
 * Backs a form for creating or editing a database connection profile. The constructor copies the
 * given profile, or a new one named "New connection", into observable properties that the form
 * binds to. BuildProfile writes those values back into that same Profile instance, trimming and
 * normalising them, and TestAsync builds the profile and passes it to the service to try a
 * connection. Because BuildProfile changes Profile in place, running a test also changes the
 * profile the caller supplied.
 */
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Lorlato.App.ViewModels;

public partial class DatabaseConnectionEditorViewModel : ObservableObject
{
    private readonly IDatabaseService _service;

    public DatabaseConnectionEditorViewModel(
        IDatabaseService service,
        DatabaseConnectionProfile? existing = null)
    {
        _service = service;
        Profile = existing ?? new DatabaseConnectionProfile { Name = "New connection" };
        IsEditing = existing is not null;

        Name = Profile.Name;
        Engine = Profile.Engine;
        Host = Profile.Host;
        // A zero or negative stored port shows as an empty field, so EffectivePort falls back to
        // the engine default.
        Port = Profile.Port > 0 ? Profile.Port.ToString() : string.Empty;
        Database = Profile.Database ?? string.Empty;
        Username = Profile.Username;
        FilePath = Profile.FilePath ?? string.Empty;
        UseSsl = Profile.UseSsl;
        TrustServerCertificate = Profile.TrustServerCertificate;
        AdditionalOptions = Profile.AdditionalOptions ?? string.Empty;
    }

    public DatabaseConnectionProfile Profile { get; }
    public bool IsEditing { get; }
    public IReadOnlyList<DatabaseEngine> Engines { get; } = Enum.GetValues<DatabaseEngine>();

    [ObservableProperty]
    private string _name;

    [ObservableProperty]
    private DatabaseEngine _engine;

    [ObservableProperty]
    private string _host;

    [ObservableProperty]
    private string _port = string.Empty;

    [ObservableProperty]
    private string _database = string.Empty;

    [ObservableProperty]
    private string _username = string.Empty;

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string _filePath = string.Empty;

    [ObservableProperty]
    private bool _useSsl;

    [ObservableProperty]
    private bool _trustServerCertificate;

    [ObservableProperty]
    private string _additionalOptions = string.Empty;

    [ObservableProperty]
    private bool _isTesting;

    [ObservableProperty]
    private string _testResult = string.Empty;

    [ObservableProperty]
    private bool _testSucceeded;

    /// <summary>
    /// EffectivePort is computed from Engine and Port, so both change handlers raise its
    /// notification by hand.
    /// </summary>
    partial void OnEngineChanged(DatabaseEngine value)
    {
        OnPropertyChanged(nameof(EffectivePort));
    }

    partial void OnPortChanged(string value)
    {
        OnPropertyChanged(nameof(EffectivePort));
    }

    /// <summary>
    /// For example, a Port of "abc", "0" or "" gives DefaultPort(Engine), while "5433" gives 5433.
    /// </summary>
    public int EffectivePort
    {
        get
        {
            return int.TryParse(Port, out int p) && p > 0
                ? p
                : DatabaseConnectionProfile.DefaultPort(Engine);
        }
    }

    public bool HasValidName => !string.IsNullOrWhiteSpace(Name);

    public DatabaseConnectionProfile BuildProfile()
    {
        Profile.Name = string.IsNullOrWhiteSpace(Name) ? "Unnamed connection" : Name.Trim();
        Profile.Engine = Engine;
        // A blank host becomes "localhost", except for Sqlite, which gets an empty host.
        Profile.Host = string.IsNullOrWhiteSpace(Host) ? (Engine == DatabaseEngine.Sqlite ? string.Empty : "localhost") : Host.Trim();
        // Unlike EffectivePort, a non-numeric port is stored as 0, and a negative number is stored
        // as it is.
        Profile.Port = int.TryParse(Port, out int p) ? p : 0;
        Profile.Database = string.IsNullOrWhiteSpace(Database) ? null : Database.Trim();
        Profile.Username = Username.Trim();
        Profile.FilePath = string.IsNullOrWhiteSpace(FilePath) ? null : FilePath.Trim();
        Profile.UseSsl = UseSsl;
        Profile.TrustServerCertificate = TrustServerCertificate;
        Profile.AdditionalOptions = string.IsNullOrWhiteSpace(AdditionalOptions) ? null : AdditionalOptions.Trim();
        // Saving through this form always marks the profile as manually entered, whatever its
        // earlier discovery source.
        Profile.Discovery = DatabaseDiscoverySource.Manual;
        return Profile;
    }

    [RelayCommand]
    public async Task TestAsync()
    {
        // IsTesting also acts as a re-entrancy guard: a second call made while a test is running
        // returns at once.
        if (IsTesting)
        {
            return;
        }

        IsTesting = true;
        TestSucceeded = false;
        TestResult = "Testing…";
        // HasValidName has no generated notification, so it is refreshed here.
        OnPropertyChanged(nameof(HasValidName));

        try
        {
            DatabaseConnectionProfile profile = BuildProfile();
            DatabaseConnectionResult result = await _service.TestConnectionAsync(profile);
            TestSucceeded = result.Success;
            TestResult = result.Success ? result.Message : "Could not connect: " + result.Message;
        }
        catch (Exception ex)
        {
            TestSucceeded = false;
            TestResult = "Test failed: " + ex.Message;
        }
        finally
        {
            IsTesting = false;
        }
    }
}
