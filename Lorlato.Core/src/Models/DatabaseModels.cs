namespace Lorlato.Core.Models;

/// <summary>Outcome of running a query or statement: either a row set or a command summary.</summary>
public sealed class DatabaseQueryResult
{
    /// <summary>Column shape of the result set — empty for non-SELECT commands.</summary>
    public List<DatabaseResultColumn> Columns { get; set; } = [];

    /// <summary>Result rows, each the same width as <see cref="Columns" />, cells pre-formatted as text.</summary>
    public List<List<string>> Rows { get; set; } = [];

    /// <summary>Rows changed by a write command; <see langword="null" /> when not reported.</summary>
    public int? RowsAffected { get; set; }

    /// <summary>Wall-clock time the round trip took.</summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Engine message with no row set, e.g. <c>CREATE TABLE</c>, <c>Query OK</c>, an informational notice;
    /// <see langword="null" /> when the command is silent and reports only <see cref="RowsAffected" />.
    /// </summary>
    public string? Message { get; set; }

    /// <summary>Execution error message; <see langword="null" /> on success.</summary>
    public string? Error { get; set; }

    /// <summary>The command produced a row set (SELECT-shaped).</summary>
    public bool HasResultSet => Columns.Count > 0;

    /// <summary>The command failed.</summary>
    public bool Failed => !string.IsNullOrEmpty(Error);

    /// <summary>Result was cut short at the executor's row or cell budget.</summary>
    public bool WasTruncated { get; set; }

    /// <summary>One-line human summary suitable for a results-pane status strip.</summary>
    public string Describe()
    {
        // Failure wins over everything else, so a result that carries both rows and an error still
        // reads as failed rather than as a row count.
        if (Failed) return "Failed: " + Error;
        // The duration is rounded to whole milliseconds with no decimals, so a 0.4 ms round trip
        // reads "0 ms" and 12.6 ms reads "13 ms".
        var duration = $"{Duration.TotalMilliseconds:0} ms";
        // A row set takes precedence over RowsAffected and Message; a SELECT returning 3 rows in
        // 12.6 ms reads "3 row(s) · 13 ms", with " (truncated)" appended only when the executor
        // hit its budget.
        if (HasResultSet) return $"{Rows.Count} row(s) · {duration}{(WasTruncated ? " (truncated)" : string.Empty)}";
        // Checked before Message, so a command reporting both a count and an engine notice shows
        // only the count; zero affected rows still lands here because the value is present.
        if (RowsAffected is { } count) return $"{count} row(s) affected · {duration}";
        // Whitespace-only messages are treated as absent and fall through to the generic "Done"
        // line.
        if (!string.IsNullOrWhiteSpace(Message)) return Message + " · " + duration;
        return "Done · " + duration;
    }

    /// <summary>Empty success result used as a placeholder before the first execution.</summary>
    public static DatabaseQueryResult Empty() => new();
}

/// <summary>Metadata for one column of a returned row set.</summary>
public sealed class DatabaseResultColumn
{
    /// <summary>Column name as the engine reports it.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Engine-native data type name, when the driver exposes one.</summary>
    public string? DataType { get; set; }

    /// <summary>Editing category the cell renders and commits as.</summary>
    public DatabaseValueCategory Category => DatabaseTypeMapper.Categorize(DataType);
}

/// <summary>One column of a table as its catalogue describes it; the primary key finds a row to edit.</summary>
public sealed class DatabaseColumnInfo
{
    public string Name { get; set; } = string.Empty;

    public string DataType { get; set; } = string.Empty;

    public bool IsPrimaryKey { get; set; }
}

/// <summary>Server-level facts shown in the inspector and used by the connection editor.</summary>
public sealed class DatabaseServerInfo
{
    /// <summary>Engine the server runs.</summary>
    public DatabaseEngine Engine { get; set; }

    /// <summary>Raw server version string as reported (e.g. <c>16.3 (Ubuntu)</c>).</summary>
    public string Version { get; set; } = string.Empty;

    /// <summary>Server process uptime, when the engine reports it.</summary>
    public TimeSpan? Uptime { get; set; }

    /// <summary>Number of connections currently in use.</summary>
    public int? ActiveConnections { get; set; }

    /// <summary>Configured connection ceiling.</summary>
    public int? MaxConnections { get; set; }

    /// <summary>Total size across all user databases, in bytes.</summary>
    public long? TotalSizeBytes { get; set; }

    /// <summary>Server-reported instance name (SQL Server's <c>@@SERVERNAME</c>), when distinct from the host.</summary>
    public string? ServerName { get; set; }

    /// <summary>
    /// The database the session is operating against — the answer to "where am I", with
    /// <c>public</c>, <c>dbo</c> or <c>main</c> inferring nothing. Differs from the connection's
    /// configured database whenever the server's idea of the current one moved.
    /// </summary>
    public string? CurrentDatabase { get; set; }

    /// <summary>
    /// Whether the engine currently answers. Independent of whether the <em>queries</em> the
    /// inspector runs succeeded.
    /// </summary>
    public bool IsReachable { get; set; }

    /// <summary>Notable runtime settings rendered as label/value pairs (max_connections, work_mem, …).</summary>
    public Dictionary<string, string> Settings { get; set; } = [];
}

/// <summary>A login role or user, as listed by the manager's user view.</summary>
public sealed class DatabaseUserInfo
{
    /// <summary>Role name.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>True for superusers, which bypass all permission checks.</summary>
    public bool IsSuperuser { get; set; }

    /// <summary>True if the role may create databases.</summary>
    public bool CanCreateDatabase { get; set; }

    /// <summary>True if the role may create other roles.</summary>
    public bool CanCreateRole { get; set; }

    /// <summary>True if login is allowed; <see langword="false" /> means it is a non-login group role.</summary>
    public bool CanLogin { get; set; } = true;

    /// <summary>True while the account is locked (failed-password policy or DBA lock).</summary>
    public bool IsLocked { get; set; }

    /// <summary>When the password was last set, when the engine tracks it.</summary>
    public DateTimeOffset? PasswordChangedAt { get; set; }

    /// <summary>When the account expires, or <see langword="null" /> for never.</summary>
    public DateTimeOffset? ExpiresAt { get; set; }

    /// <summary>Names of the roles this account is a member of.</summary>
    public List<string> MemberOf { get; set; } = [];

    /// <summary>Open sessions for this role right now, or <see langword="null" /> when not reported.</summary>
    public int? ActiveConnections { get; set; }

    /// <summary>One-line capability summary, e.g. <c>superuser, create db</c>.</summary>
    public string Describe()
    {
        // Locked short-circuits the flag list, so a locked superuser reads just "locked" and its
        // other capabilities are hidden.
        if (IsLocked) return "locked";
        var flags = new List<string>();
        if (IsSuperuser) flags.Add("superuser");
        if (CanCreateDatabase) flags.Add("create db");
        if (CanCreateRole) flags.Add("create role");
        // Only the absence of login is listed, because login is the default and listing it would
        // add noise to every ordinary account.
        if (!CanLogin) flags.Add("no login");
        // An account with no flags set reads "standard" instead of an empty string; multiple flags
        // join in fixed order, e.g. "superuser, create db".
        return flags.Count == 0 ? "standard" : string.Join(", ", flags);
    }
}

/// <summary>A single privilege grant on a schema object.</summary>
public sealed class DatabaseGrantInfo
{
    /// <summary>Role or user the privilege is granted to.</summary>
    public string Grantee { get; set; } = string.Empty;

    /// <summary>Schema-qualified name of the object, e.g. <c>public.t</c>.</summary>
    public string ObjectName { get; set; } = string.Empty;

    /// <summary>Engine kind tag — <c>TABLE</c>, <c>VIEW</c>, <c>SEQUENCE</c>, <c>FUNCTION</c>, <c>SCHEMA</c>.</summary>
    public string ObjectKind { get; set; } = "TABLE";

    /// <summary>Privilege keywords, e.g. <c>SELECT</c>, <c>INSERT</c>, <c>USAGE</c>.</summary>
    public List<string> Privileges { get; set; } = [];

    /// <summary>True when the grantee may pass the privilege on (<c>WITH GRANT OPTION</c>).</summary>
    public bool WithGrantOption { get; set; }

    /// <summary>One-line render for the access tab.</summary>
    public string Describe() => $"{string.Join(", ", Privileges)}{(WithGrantOption ? " (grantable)" : string.Empty)} on {ObjectKind} {ObjectName}";
}

/// <summary>One session or query visible in the server's activity view.</summary>
public sealed class DatabaseActivityInfo
{
    /// <summary>Engine session identifier (PID, or equivalent) used for cancel/terminate.</summary>
    public string SessionId { get; set; } = string.Empty;

    /// <summary>Login user associated with the session.</summary>
    public string? User { get; set; }

    /// <summary>Database the session is attached to.</summary>
    public string? Database { get; set; }

    /// <summary>Engine-native session state, e.g. <c>active</c>, <c>idle</c>.</summary>
    public string State { get; set; } = string.Empty;

    /// <summary>How long the current statement has been running.</summary>
    public TimeSpan? Duration { get; set; }

    /// <summary>Text of the statement currently executing, when exposed.</summary>
    public string? Query { get; set; }

    /// <summary>True when the session is waiting on another session's lock.</summary>
    public bool IsBlocked { get; set; }

    /// <summary>The activity view exposes a cancel action (active statements only).</summary>
    public bool CanCancel { get; set; } = true;

    /// <summary>Human-readable wait reason (lock, IO, event) when blocked or stalled.</summary>
    public string? WaitEvent { get; set; }
}

/// <summary>Where one result row lives in its source table — the edit pane's write-back target.</summary>
public sealed class DatabaseRowIdentity
{
    /// <summary>Primary key columns and their values for this row; the WHERE clause source.</summary>
    public Dictionary<string, string> PrimaryKeyValues { get; set; } = [];

    /// <summary>
    /// Every column's original value, keyed by name — the optimistic-concurrency check compares
    /// these against what a fresh read says is there now. On a primary-key-less table this is the
    /// whole row identity, which is exactly why it cannot be assumed: an unchecked write there is
    /// last-write-wins against duplicates by construction.
    /// </summary>
    public Dictionary<string, string> AllOriginalValues { get; set; } = [];

    /// <summary>True when at least one primary key column resolved to a value for this row.</summary>
    public bool HasPrimaryKey { get; set; }

    /// <summary>Human-readable <c>pk=value, pk2=value2</c> for the edit pane's target line.</summary>
    public string Describe() => HasPrimaryKey
        ? string.Join(", ", PrimaryKeyValues.Select(kv => kv.Key + "=" + kv.Value))
        : "(no primary key)";
}

/// <summary>A pending batch of structure-editing statements, surfaced for the user to review before running.</summary>
public sealed class DatabaseStatementPreview
{
    /// <summary>One complete statement per entry, no trailing semicolon.</summary>
    public List<string> Statements { get; set; } = [];

    /// <summary>User-facing one-liner, e.g. <c>Add column "email" on public.users</c> for a one-statement batch.</summary>
    public string Summary { get; set; } = string.Empty;

    /// <summary>
    /// True for batches that cannot be taken back — drops, and rewrites of columns that already hold
    /// data.
    /// </summary>
    public bool IsDestructive { get; set; }

    /// <summary>True when the executor wraps the batch in one transaction — every change lands or none does.</summary>
    public bool RunsInTransaction { get; set; } = true;

    /// <summary>Full script as the editor would run it, each statement on a new line, separated by the trailing semicolon.</summary>
    public string Script => string.Join(";\n", Statements) + ";";
}
