/*
 * Models what the SQL designer edits (tables, columns, foreign keys), saved connection profiles,
 * and a mapper from declared SQL type strings to value categories. A table's Validate lists design
 * problems by checking names, columns, duplicates and foreign-key columns. The connection profile
 * gives each engine its default port and browsing family. Categorize sorts a type by testing its
 * name in a fixed order, where earlier tests take precedence.
 */
namespace Lorlato.Core.Models;

/// <summary>A table as the SQL designer edits it; <see cref="SqlTableDesigner"/> turns it into DDL.</summary>
public sealed class DatabaseTableDesign
{
    public string? Schema { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Comment { get; set; }
    public List<DatabaseColumnDesign> Columns { get; set; } = new();
    public List<DatabaseForeignKeyDesign> ForeignKeys { get; set; } = new();

    /// <summary>
    /// Yields the key columns in list order and runs the query again on each enumeration.
    /// </summary>
    public IEnumerable<DatabaseColumnDesign> PrimaryKeyColumns => Columns.Where(c => c.IsPrimaryKey);

    /// <summary>Problems that would make the CREATE TABLE fail; empty when the design is valid.</summary>
    public IReadOnlyList<string> Validate()
    {
        // Collects every problem instead of stopping at the first, in the order name, columns,
        // blank column names, duplicates, foreign keys.
        var issues = new List<string>();
        if (string.IsNullOrWhiteSpace(Name)) issues.Add("The table has no name.");
        if (Columns.Count == 0) issues.Add($"Table '{Name}' has no columns.");
        if (Columns.Any(c => string.IsNullOrWhiteSpace(c.Name))) issues.Add($"Table '{Name}' has a column with no name.");
        // Blank names are left out because the check above already reports them; "Id" and "id"
        // count as one name and are reported once, under the first spelling in the list.
        foreach (var dup in Columns.Where(c => !string.IsNullOrWhiteSpace(c.Name))
                     .GroupBy(c => c.Name, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
            issues.Add($"Table '{Name}' has column '{dup.Key}' more than once.");
        // Only the local column is matched against this table, ignoring case.
        foreach (var fk in ForeignKeys.Where(fk => !Columns.Any(c => c.Name.Equals(fk.Column, StringComparison.OrdinalIgnoreCase))))
            issues.Add($"Foreign key '{fk.EffectiveName}' uses column '{fk.Column}', which table '{Name}' lacks.");
        return issues;
    }
}

public sealed class DatabaseColumnDesign
{
    public string Name { get; set; } = string.Empty;
    public string DataType { get; set; } = "text";
    public bool IsNullable { get; set; } = true;
    public bool IsPrimaryKey { get; set; }
    public bool IsUnique { get; set; }
    public bool IsAutoIncrement { get; set; }
    public string? DefaultValue { get; set; }
    public string? Comment { get; set; }
}

public sealed class DatabaseForeignKeyDesign
{
    /// <summary>Constraint name; null lets <see cref="EffectiveName"/> make one up.</summary>
    public string? Name { get; set; }
    public string Column { get; set; } = string.Empty;
    public string? ReferencesSchema { get; set; }
    public string ReferencesTable { get; set; } = string.Empty;
    public string ReferencesColumn { get; set; } = string.Empty;
    public string? OnDelete { get; set; }
    public string? OnUpdate { get; set; }

    /// <summary>
    /// Without a name, Column "user_id" and ReferencesTable "users" give "fk_user_id_users".
    /// </summary>
    public string EffectiveName => string.IsNullOrWhiteSpace(Name) ? $"fk_{Column}_{ReferencesTable}" : Name;
}

/// <summary>A saved database connection; its password lives in secret storage under SecretKey.</summary>
public sealed class DatabaseConnectionProfile
{
    /// <summary>
    /// Each new profile gets a fresh GUID in "N" form, 32 hex digits without dashes.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = string.Empty;
    public DatabaseEngine Engine { get; set; } = DatabaseEngine.PostgreSql;
    public string Host { get; set; } = "localhost";
    /// <summary>
    /// Starts at 0 whatever the Engine is; DefaultPort gives the engine's usual port.
    /// </summary>
    public int Port { get; set; }
    public string? Database { get; set; }
    public string Username { get; set; } = string.Empty;
    public string? FilePath { get; set; }
    public bool UseSsl { get; set; }
    public bool TrustServerCertificate { get; set; }
    public string? AdditionalOptions { get; set; }
    public DatabaseDiscoverySource Discovery { get; set; } = DatabaseDiscoverySource.Manual;
    public string? DiscoveredFrom { get; set; }
    public bool ReadOnly { get; set; }
    public bool IsFavorite { get; set; }
    public string? ColorTag { get; set; }
    public string SecretKey { get; set; } = string.Empty;

    /// <summary>The engine's usual TCP port; 0 for file-based engines.</summary>
    public static int DefaultPort(DatabaseEngine engine) => engine switch
    {
        DatabaseEngine.PostgreSql => 5432,
        DatabaseEngine.MySql or DatabaseEngine.MariaDb => 3306,
        DatabaseEngine.SqlServer => 1433,
        DatabaseEngine.Oracle => 1521,
        DatabaseEngine.CockroachDb => 26257,
        DatabaseEngine.MongoDb => 27017,
        DatabaseEngine.CouchDb => 5984,
        DatabaseEngine.Redis => 6379,
        DatabaseEngine.Memcached => 11211,
        DatabaseEngine.Cassandra => 9042,
        DatabaseEngine.Elasticsearch => 9200,
        _ => 0,
    };

    /// <summary>The family an engine is browsed as (the groups of <see cref="DatabaseEngine"/>).</summary>
    public static DatabaseFamily Family(DatabaseEngine engine) => engine switch
    {
        DatabaseEngine.MongoDb or DatabaseEngine.CouchDb => DatabaseFamily.Document,
        DatabaseEngine.Redis or DatabaseEngine.Memcached => DatabaseFamily.KeyValue,
        DatabaseEngine.Cassandra or DatabaseEngine.Elasticsearch => DatabaseFamily.WideColumn,
        _ => DatabaseFamily.Relational,
    };
}

/// <summary>Sorts a column's declared SQL type into the category a cell is edited and quoted as.</summary>
public static class DatabaseTypeMapper
{
    public static DatabaseValueCategory Categorize(string? dataType)
    {
        // Null, empty or whitespace types are Other.
        if (string.IsNullOrWhiteSpace(dataType)) return DatabaseValueCategory.Other;
        // Lower-cased and cut at the first parenthesis, so "VARCHAR(255)" is tested as "varchar";
        // the full string is kept for the tinyint(1) check.
        var type = dataType.Trim().ToLowerInvariant();
        var paren = type.IndexOf('(');
        var name = paren >= 0 ? type[..paren].Trim() : type;

        // Has to come before the integer test, whose "int" substring match would otherwise make
        // tinyint(1) an Integer.
        if (name is "bool" or "boolean" or "bit" || type == "tinyint(1)") return DatabaseValueCategory.Boolean;
        // A substring match, so "bigint", "smallint", "mediumint" and "integer" all land here.
        if (name.Contains("int") || name is "serial" or "bigserial" or "smallserial") return DatabaseValueCategory.Integer;
        // The "float" prefix also catches sized names such as "float4" and "float8".
        if (name is "numeric" or "decimal" or "real" or "float" or "double" or "double precision" or "money" or "number"
            || name.StartsWith("float")) return DatabaseValueCategory.Decimal;
        // Catches "jsonb" as well as "json".
        if (name.Contains("json")) return DatabaseValueCategory.Json;
        // "date" covers "datetime" and "time" covers "timestamp", "timestamptz" and "timestamp
        // with time zone".
        if (name.Contains("date") || name.Contains("time") || name == "interval") return DatabaseValueCategory.Date;
        // The "blob" suffix covers "tinyblob", "mediumblob" and "longblob".
        if (name is "bytea" or "blob" or "binary" or "varbinary" or "image" || name.EndsWith("blob")) return DatabaseValueCategory.Binary;
        // Substrings cover "varchar", "nvarchar", "character varying" and "mediumtext"; tested
        // only after the binary check.
        if (name.Contains("char") || name.Contains("text") || name is "uuid" or "string" or "clob" or "xml" or "citext")
            return DatabaseValueCategory.Text;
        // Any name that none of the tests above match, e.g. "geometry", falls through to Other.
        return DatabaseValueCategory.Other;
    }
}
