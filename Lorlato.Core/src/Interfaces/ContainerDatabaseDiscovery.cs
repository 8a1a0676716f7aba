using System;
using System.Collections.Generic;
using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// A database engine found running inside a Docker or Podman container, with
/// enough information to hand straight to the connect dialog.
/// </summary>
public sealed class ContainerDatabaseEndpoint
{
    public string ContainerName { get; set; } = string.Empty;
    public string Image { get; set; } = string.Empty;
    public DatabaseEngine Engine { get; set; }

    /// <summary>
    /// How the endpoint is reachable. For a rootless Podman pod this is plain
    /// "localhost", because the pod shares one network namespace for every container
    /// in it; for an ordinary bridge network it is the container's own IP address.
    /// </summary>
    public string Host { get; set; } = "localhost";

    /// <summary>Port to reach it on -- a published host port, or the container port when the network is shared.</summary>
    public int HostPort { get; set; }

    /// <summary>The port the engine listens on inside the container.</summary>
    public int ContainerPort { get; set; }

    public string? SuggestedUser { get; set; }
    public string? SuggestedDatabase { get; set; }
}

/// <summary>
/// Pure interpretation of what a container is running, split out from the process
/// and socket plumbing so it can be tested without Docker installed.
/// </summary>
public static class ContainerImageGuesser
{
    /// <summary>
    /// Maps an image reference to an engine, or <c>null</c> when it is not a database
    /// at all. Tags and registries are ignored -- "docker.io/library/postgres:16.2"
    /// is still PostgreSQL.
    /// </summary>
    public static DatabaseEngine? GuessEngine(string image)
    {
        if (string.IsNullOrWhiteSpace(image))
        {
            return null;
        }

        // Lowercased first, so "Postgres" and "postgres" map the same.
        var name = image.ToLowerInvariant();

        // A digest suffix such as "@sha256:..." is dropped before any tag is looked for.
        var at = name.IndexOf('@');
        if (at >= 0)
        {
            name = name[..at];
        }

        // The colon is searched for only after the last slash, so a registry port such as
        // "host:5000/postgres" is not mistaken for a tag.
        var colon = name.IndexOf(':', name.LastIndexOf('/') + 1);
        if (colon >= 0)
        {
            name = name[..colon];
        }

        var direct = Match(name);
        // If the full path does not match, only the last segment is tried. For example,
        // "ghcr.io/acme/mariadb" resolves to MariaDb.
        return direct ?? Match(name[(name.LastIndexOf('/') + 1)..]);
    }

    /// <summary>
    /// Tries the whole name first, then each path segment of a repository path such
    /// as "org/project/image", so an engine named by an organisation like
    /// "timescaledb" is found as well as the stock images.
    /// </summary>
    private static DatabaseEngine? Match(string name)
    {
        DatabaseEngine? direct = name switch
        {
            "postgres" or "pgvector" or "postgresql" or "timescale" or "timescaledb" or "postgis"
                => DatabaseEngine.PostgreSql,
            "mysql" or "percona" or "percona-server" => DatabaseEngine.MySql,
            "mariadb" => DatabaseEngine.MariaDb,
            "mssql" or "mssql-server" or "sqlserver" => DatabaseEngine.SqlServer,
            "mongo" or "mongodb" => DatabaseEngine.MongoDb,
            "redis" or "keydb" or "valkey" or "redis-stack" or "redis-stack-server"
                => DatabaseEngine.Redis,
            "couchdb" => DatabaseEngine.CouchDb,
            "cassandra" or "scylla" => DatabaseEngine.Cassandra,
            "elasticsearch" or "opensearch" => DatabaseEngine.Elasticsearch,
            "cockroach" or "cockroachdb" => DatabaseEngine.CockroachDb,
            "oracle" or "oracle-xe" or "oracledb" => DatabaseEngine.Oracle,
            "memcached" => DatabaseEngine.Memcached,
            _ => null,
        };

        if (direct is not null)
        {
            return direct;
        }

        // Segments are checked in order and the first hit wins, so "postgres/redis" resolves to
        // PostgreSql.
        foreach (var segment in name.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            var match = Segment(segment);
            if (match is not null)
            {
                return match;
            }
        }

        return null;
    }

    /// <summary>
    /// Segment matching accepts fewer aliases than the whole-name switch: the percona-server and
    /// redis-stack names are not recognised here.
    /// </summary>
    private static DatabaseEngine? Segment(string segment) => segment switch
    {
        "postgres" or "pgvector" or "postgresql" or "timescale" or "timescaledb" or "postgis"
            => DatabaseEngine.PostgreSql,
        "mysql" or "percona" => DatabaseEngine.MySql,
        "mariadb" => DatabaseEngine.MariaDb,
        "mssql" or "mssql-server" or "sqlserver" => DatabaseEngine.SqlServer,
        "mongo" or "mongodb" => DatabaseEngine.MongoDb,
        "redis" or "keydb" or "valkey" => DatabaseEngine.Redis,
        "couchdb" => DatabaseEngine.CouchDb,
        "cassandra" or "scylla" => DatabaseEngine.Cassandra,
        "elasticsearch" or "opensearch" => DatabaseEngine.Elasticsearch,
        "cockroach" or "cockroachdb" => DatabaseEngine.CockroachDb,
        "oracle" or "oracle-xe" or "oracledb" => DatabaseEngine.Oracle,
        "memcached" => DatabaseEngine.Memcached,
        _ => null,
    };

    /// <summary>The port an engine listens on inside its container -- the connection default.</summary>
    public static int ContainerPortFor(DatabaseEngine engine) =>
        DatabaseConnectionProfile.DefaultPort(engine);

    /// <summary>True when a container port is one this engine would use.</summary>
    public static bool LooksLikeEnginePort(int containerPort, DatabaseEngine engine) =>
        ContainerPortFor(engine) == containerPort;

    /// <summary>
    /// The login these images advertise through their environment, or the engine's
    /// usual default login where it has one.
    /// </summary>
    public static string? SuggestUser(
        DatabaseEngine engine,
        IReadOnlyDictionary<string, string> environment) => engine switch
    {
        DatabaseEngine.PostgreSql => Env(environment, "POSTGRES_USER"),
        DatabaseEngine.MySql or DatabaseEngine.MariaDb => Env(environment, "MYSQL_USER") ?? "root",
        DatabaseEngine.MongoDb => Env(environment, "MONGO_INITDB_ROOT_USERNAME"),
        DatabaseEngine.SqlServer => "sa",
        DatabaseEngine.Redis => null,
        _ => null,
    };

    /// <summary>
    /// Suggests a database name from the image environment. MongoDB falls back to "admin".
    /// </summary>
    public static string? SuggestDatabase(
        DatabaseEngine engine,
        IReadOnlyDictionary<string, string> environment) => engine switch
    {
        DatabaseEngine.PostgreSql => Env(environment, "POSTGRES_DB"),
        DatabaseEngine.MySql or DatabaseEngine.MariaDb => Env(environment, "MYSQL_DATABASE"),
        DatabaseEngine.MongoDb => Env(environment, "MONGO_INITDB_DATABASE") ?? "admin",
        _ => null,
    };

    /// <summary>
    /// A key that is present but blank is treated as absent, so the defaults above still apply.
    /// </summary>
    private static string? Env(IReadOnlyDictionary<string, string> environment, string key) =>
        environment.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value) ? value : null;
}
