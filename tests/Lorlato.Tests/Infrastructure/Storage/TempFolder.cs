using Microsoft.Data.Sqlite;

namespace Lorlato.Tests.Infrastructure.Storage;

/// <summary>A throwaway folder for one test class, removed with its pooled SQLite connections.</summary>
public sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("lorlato-tests-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose()
    {
        SqliteConnection.ClearAllPools();
        Directory.Delete(Path, recursive: true);
    }
}
