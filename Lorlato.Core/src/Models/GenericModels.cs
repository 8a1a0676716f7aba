/*
 * The on-disk forms of a project's database connections and saved queries.
 * DatabaseConnectionFileEntry converts to and from DatabaseConnectionProfile. FromProfile stores
 * the enums as their names and keeps only the secret's key name. ToProfile parses those names back
 * and fills defaults for blank, missing or unrecognised values. SavedQueryEntry is a plain record
 * that gets a fresh id and timestamps when it is created.
 */
namespace Lorlato.Core.Models;

/// <summary>
/// One database connection file stored inside a project under <c>connections/&lt;host&gt;.json</c>.
/// </summary>
public sealed class DatabaseConnectionFileEntry
{
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Kept as the enum name. ToProfile parses it case-insensitively and falls back to PostgreSql
    /// when it is unrecognised.
    /// </summary>
    public string Engine { get; set; } = "PostgreSql";

    public string? Host { get; set; }

    /// <summary>
    /// Copied unchanged both ways, so a 0 read from disk stays 0 in the profile.
    /// </summary>
    public int Port { get; set; }

    public string? Database { get; set; }

    public string? Username { get; set; }

    /// <summary>SQLite database path inside the workspace.</summary>
    public string? FilePath { get; set; }

    public bool UseSsl { get; set; }

    public bool TrustServerCertificate { get; set; }

    public string? AdditionalOptions { get; set; }

    /// <summary>
    /// Parsed the same way as Engine, falling back to Manual.
    /// </summary>
    public string Discovery { get; set; } = nameof(DatabaseDiscoverySource.Manual);

    public string? DiscoveredFrom { get; set; }

    public bool ReadOnly { get; set; }

    public bool IsFavorite { get; set; }

    public string? ColorTag { get; set; }

    /// <summary>Secret Storage key name — the password is never written to disk.</summary>
    public string? SecretName { get; set; }

    /// <summary>
    /// A blank SecretKey is stored as null. ToProfile turns that back into an empty string, so a
    /// profile without a secret round-trips.
    /// </summary>
    public static DatabaseConnectionFileEntry FromProfile(DatabaseConnectionProfile profile) => new()
    {
        Id = profile.Id,
        Name = profile.Name,
        Engine = profile.Engine.ToString(),
        Host = profile.Host,
        Port = profile.Port,
        Database = profile.Database,
        Username = profile.Username,
        FilePath = profile.FilePath,
        UseSsl = profile.UseSsl,
        TrustServerCertificate = profile.TrustServerCertificate,
        AdditionalOptions = profile.AdditionalOptions,
        Discovery = profile.Discovery.ToString(),
        DiscoveredFrom = profile.DiscoveredFrom,
        ReadOnly = profile.ReadOnly,
        IsFavorite = profile.IsFavorite,
        ColorTag = profile.ColorTag,
        SecretName = string.IsNullOrWhiteSpace(profile.SecretKey) ? null : profile.SecretKey
    };

    /// <summary>The profile to restore on this machine, with its password left for Secret Storage.</summary>
    public DatabaseConnectionProfile ToProfile()
    {
        // A blank Id gets a new 32-hex-digit GUID without hyphens. The entry itself is not
        // updated, so each call on such an entry returns a different Id. A null Host becomes
        // "localhost" and a null Username becomes empty.
        return new DatabaseConnectionProfile
        {
            Id = string.IsNullOrWhiteSpace(Id) ? Guid.NewGuid().ToString("N") : Id,
            Name = string.IsNullOrWhiteSpace(Name) ? "Unnamed connection" : Name,
            Engine = Enum.TryParse<DatabaseEngine>(Engine, true, out var engine)
                ? engine
                : DatabaseEngine.PostgreSql,
            Host = Host ?? "localhost",
            Port = Port,
            Database = Database,
            Username = Username ?? string.Empty,
            FilePath = FilePath,
            UseSsl = UseSsl,
            TrustServerCertificate = TrustServerCertificate,
            AdditionalOptions = AdditionalOptions,
            Discovery = Enum.TryParse<DatabaseDiscoverySource>(Discovery, true, out var discovery)
                ? discovery
                : DatabaseDiscoverySource.Manual,
            DiscoveredFrom = DiscoveredFrom,
            ReadOnly = ReadOnly,
            IsFavorite = IsFavorite,
            ColorTag = ColorTag,
            SecretKey = SecretName ?? string.Empty
        };
    }
}

/// <summary>One saved query under a project's <c>queries/</c>. Never embeds password secrets.</summary>
public sealed class SavedQueryEntry
{
    /// <summary>
    /// Each new instance gets its own GUID, which deserialisation overwrites when the file supplies
    /// an Id.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = string.Empty;

    public string Sql { get; set; } = string.Empty;

    /// <summary>Optional DatabaseConnectionProfile.Id the query was authored against.</summary>
    public string? ConnectionId { get; set; }

    /// <summary>
    /// Both timestamps are set at construction; nothing here moves UpdatedAt when the query
    /// changes.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    public DateTimeOffset UpdatedAt { get; set; } = DateTimeOffset.UtcNow;
}
