namespace Lorlato.Core.Models;

public enum DatabaseEngine
{
    // Relational — every table/view/routine/index browser, catalog query, export and
    // injection check is driven by one SQL framing per engine, not by a per-engine
    // browser, since every one of these shares that structure.
    Sqlite,
    /// <summary>
    /// Each relational engine shares one catalog browser and differs only in SQL dialect.
    /// </summary>
    PostgreSql,
    MySql,
    MariaDb,
    SqlServer,
    Oracle,
    CockroachDb,

    // Document — flat collection listing + key-filter only; relational catalog SQL
    // doesn't apply (README §6.6).
    MongoDb,
    /// <summary>
    /// Document stores list collections and filter by key only; relational catalog SQL is not run
    /// against them.
    /// </summary>
    CouchDb,

    // Key-value — a single documented browse plus format guidance only, no catalog.
    Redis,
    /// <summary>
    /// Key-value stores get one browse view and no catalog.
    /// </summary>
    Memcached,

    // Wide-column / search — browse as a flat table only; a schema/index catalog isn't
    // uniformly available to an unprivileged connection — for Elasticsearch this lists
    // indices via `GET _cat/indices?format=json`, no admin credentials needed (README §6.7).
    Cassandra,
    /// <summary>
    /// Browsed as a flat table; for Elasticsearch the index list needs no admin credentials.
    /// </summary>
    Elasticsearch
}

/// <summary>
/// Groups engines by the browsing features they support.
/// </summary>
public enum DatabaseFamily
{
    Relational,
    Document,
    KeyValue,
    WideColumn
}

/// <summary>
/// How a connection was produced — a hand-typed entry, or a host/endpoint found by
/// scanning (README §6.6 local-host/container/Kubernetes scanning).
/// </summary>
public enum DatabaseDiscoverySource
{
    /// <summary>
    /// Manual entries were typed by the user; the rest came from scanning.
    /// </summary>
    Manual,
    LocalScan,
    Container,
    Kubernetes
}

/// <summary>
/// The kind of object a catalog entry or table browser is opened on (README §6.6
/// schema explorer) — one enum across every engine's own catalog vocabulary.
/// </summary>
public enum DatabaseObjectKind
{
    Table,
    View,
    MaterializedView,
    Routine,
    Index,
    Sequence,
    Trigger,
    Collection
}

/// <summary>
/// One column's declared type, normalized to a small set of categories so the editor
/// can render the right inline control and don't attempt to edit a value it can't
/// faithfully round-trip (e.g. a binary/blob cell).
/// </summary>
public enum DatabaseValueCategory
{
    /// <summary>
    /// Values outside these categories fall to Other; Binary cells are not edited inline.
    /// </summary>
    Text,
    Number,
    Integer,
    Decimal,
    Boolean,
    Date,
    Json,
    Binary,
    Other
}

public enum DatabaseExportFormat
{
    /// <summary>
    /// SqlInsert exports rows as INSERT statements rather than delimited text.
    /// </summary>
    Csv,
    Tsv,
    Json,
    SqlInsert
}
