using System.Security.Cryptography;
using Microsoft.Data.Sqlite;

namespace Lorlato.Infrastructure.Storage;

/// <summary>
/// Opens the IDE's local SQLite file through SQLite3 Multiple Ciphers, so the file on disk is
/// encrypted with a password. The workspace store and the activity log share the default file.
/// </summary>
internal sealed class EncryptedSqliteFile
{
    private readonly string _connectionString;
    private readonly string _schemaSql;
    private bool _schemaReady;

    /// <summary>
    /// An empty <paramref name="databasePath"/> means <c>Lorlato/lorlato.db</c> under the user's
    /// application data folder. A null <paramref name="password"/> means the per-user key kept in a
    /// <c>.key</c> file beside the database, created on first use; an empty one leaves the file
    /// unencrypted.
    /// </summary>
    public EncryptedSqliteFile(string databasePath, string? password, string schemaSql)
    {
        if (string.IsNullOrEmpty(databasePath))
        {
            databasePath = Path.Combine(DataFolder, "lorlato.db");
        }

        FilePath = Path.GetFullPath(databasePath);
        _connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = FilePath,
            Password = password ?? ReadOrCreateKey(Path.ChangeExtension(FilePath, ".key"))
        }.ToString();
        _schemaSql = schemaSql;
    }

    /// <summary>The user's Lorlato folder under the application data folder, whether or not it exists yet.</summary>
    public static string DataFolder
        => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "Lorlato");

    /// <summary>Full path of the database file.</summary>
    public string FilePath { get; }

    /// <summary>
    /// Opens a connection, creating the folder and the tables on first use. A wrong password shows
    /// here as a <see cref="SqliteException"/> ("file is not a database").
    /// </summary>
    public async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        var connection = new SqliteConnection(_connectionString);
        try
        {
            await connection.OpenAsync(cancellationToken);
            if (!_schemaReady)
            {
                await using var command = connection.CreateCommand();
                command.CommandText = _schemaSql;
                await command.ExecuteNonQueryAsync(cancellationToken);
                _schemaReady = true;
            }

            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }

    private static string ReadOrCreateKey(string keyPath)
    {
        if (File.Exists(keyPath))
        {
            return File.ReadAllText(keyPath).Trim();
        }

        Directory.CreateDirectory(Path.GetDirectoryName(keyPath)!);
        var key = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        var options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
        if (!OperatingSystem.IsWindows())
        {
            options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
        }

        try
        {
            using var writer = new StreamWriter(keyPath, options);
            writer.Write(key);
            return key;
        }
        catch (IOException) when (File.Exists(keyPath))
        {
            // Another instance created the key first; use that one.
            return File.ReadAllText(keyPath).Trim();
        }
    }
}
