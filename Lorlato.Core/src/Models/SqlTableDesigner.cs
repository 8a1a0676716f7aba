using System;
using System.Text;
using Lorlato.Core.Models;

namespace Lorlato.Core.Models;

/// <summary>
/// Generates engine-specific DDL from a <see cref="DatabaseTableDesign"/>, and recovers a
/// design from <c>CREATE TABLE</c> DDL. Pure — no connection, no I/O.
/// </summary>
public static class SqlTableDesigner
{
    /// <summary>Builds the <c>CREATE TABLE</c> statement.</summary>
    public static string CreateTable(DatabaseTableDesign design, DatabaseEngine engine)
    {
        // SqlDialect.For supplies both identifier quoting and the per-engine auto-increment
        // clause, so every quoted name below goes through the same dialect.
        var dialect = SqlDialect.For(engine);
        var sb = new StringBuilder();
        sb.Append("CREATE TABLE ").Append(dialect.QuoteTable(design.Name, design.Schema)).AppendLine(" (");

        var clauses = new System.Collections.Generic.List<string>();
        // Counted before the column loop because each column's inline PRIMARY KEY depends on
        // whether the key is composite.
        var pkCount = design.PrimaryKeyColumns.Count();
        // SQLite only autoincrements a column that is its table's sole `INTEGER PRIMARY KEY`,
        // so AUTOINCREMENT must be suppressed inline on a multi-column composite key (see
        // ColumnDefinition) — which also makes a composite key non-auto-incrementing, correctly.
        var compositePrimaryKey = pkCount > 1;
        foreach (var column in design.Columns)
            clauses.Add("  " + ColumnDefinition(column, dialect, compositePrimaryKey));

        // Composite primary keys need a table-level constraint.
        var pk = design.PrimaryKeyColumns.ToList();
        // A single-column key is already declared inline by ColumnDefinition, so only a composite
        // key gets this table-level clause; emitting both would declare the key twice.
        if (pk.Count > 1)
        {
            var cols = string.Join(", ", pk.Select(c => dialect.Quote(c.Name)));
            clauses.Add("  PRIMARY KEY (" + cols + ")");
        }

        foreach (var fk in design.ForeignKeys)
        {
            var refTable = dialect.QuoteTable(fk.ReferencesTable, fk.ReferencesSchema);
            var line = new StringBuilder();
            line.Append($"  CONSTRAINT {dialect.Quote(fk.EffectiveName)} FOREIGN KEY ({dialect.Quote(fk.Column)}) ")
                .Append($"REFERENCES {refTable} ({dialect.Quote(fk.ReferencesColumn)})");
            // NO ACTION is the default referential action, so it is left out and the DDL reads as
            // CreateTable would round-trip it through ParseCreateTable.
            if (!string.IsNullOrWhiteSpace(fk.OnDelete) && !IsNoAction(fk.OnDelete))
                line.Append($" ON DELETE {fk.OnDelete}");
            if (!string.IsNullOrWhiteSpace(fk.OnUpdate) && !IsNoAction(fk.OnUpdate))
                line.Append($" ON UPDATE {fk.OnUpdate}");
            clauses.Add(line.ToString());
        }

        // Clauses are joined with a comma and newline so the last clause has no trailing comma; a
        // table with no columns and no keys yields an empty body.
        sb.AppendLine(string.Join("," + Environment.NewLine, clauses));
        sb.Append(')');
        return sb.ToString();
    }

    /// <summary>
    /// Statements that carry the table and column comments. Empty on engines other than
    /// PostgreSQL, CockroachDB, MySQL and MariaDB.
    /// </summary>
    public static IReadOnlyList<string> CommentStatements(DatabaseTableDesign design, DatabaseEngine engine)
    {
        var dialect = SqlDialect.For(engine);
        var statements = new System.Collections.Generic.List<string>();

        if (!string.IsNullOrWhiteSpace(design.Comment))
        {
            var table = dialect.QuoteTable(design.Name, design.Schema);
            // Only these four engines produce text here; for any other engine the arm gives an
            // empty string that the final filter drops.
            statements.Add(engine switch
            {
                // CockroachDB speaks PostgreSQL's comment DDL.
                DatabaseEngine.PostgreSql or DatabaseEngine.CockroachDb => $"COMMENT ON TABLE {table} IS {Literal(design.Comment!)}",
                DatabaseEngine.MySql or DatabaseEngine.MariaDb => $"ALTER TABLE {table} COMMENT = {Literal(design.Comment!)}",
                _ => string.Empty
            });
        }

        foreach (var column in design.Columns.Where(c => !string.IsNullOrWhiteSpace(c.Comment)))
        {
            // The table name is quoted again for each column because the table-comment branch may
            // not have run.
            var table = dialect.QuoteTable(design.Name, design.Schema);
            var name = dialect.Quote(column.Name);
            statements.Add(engine switch
            {
                DatabaseEngine.PostgreSql or DatabaseEngine.CockroachDb => $"COMMENT ON COLUMN {table}.{name} IS {Literal(column.Comment!)}",
                // Supplying a comment to an existing column re-specifies its full type.
                DatabaseEngine.MySql or DatabaseEngine.MariaDb => $"ALTER TABLE {table} MODIFY {name} {column.DataType} COMMENT {Literal(column.Comment!)}",
                _ => string.Empty
            });
        }

        // Drops the empty strings from unsupported engines, so callers get an empty list rather
        // than blank statements.
        return statements.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
    }

    private static string ColumnDefinition(DatabaseColumnDesign column, SqlDialect dialect, bool suppressPrimaryKey = false)
    {
        var sb = new StringBuilder();
        sb.Append(dialect.Quote(column.Name)).Append(' ').Append(column.DataType);

        // A PRIMARY KEY column's NOT NULL is implied, so it is not repeated inline.
        if (!column.IsNullable && !column.IsPrimaryKey)
            sb.Append(" NOT NULL");

        if (!string.IsNullOrWhiteSpace(column.DefaultValue))
            sb.Append(" DEFAULT ").Append(NormalizeDefault(column.DefaultValue!, column.DataType, dialect));

        if (column.IsUnique && !column.IsPrimaryKey)
            sb.Append(" UNIQUE");
        if (column.IsPrimaryKey && !suppressPrimaryKey)
            sb.Append(" PRIMARY KEY");

        // An empty AutoIncrementClause means the dialect has no inline keyword, so nothing is
        // appended even when IsAutoIncrement is set.
        if (column.IsAutoIncrement && !string.IsNullOrWhiteSpace(dialect.AutoIncrementClause))
        {
            // SQLite only recognises AUTOINCREMENT in combination with a primary key.
            if (dialect.Engine != Models.DatabaseEngine.Sqlite || (column.IsPrimaryKey && !suppressPrimaryKey))
                sb.Append(' ').Append(dialect.AutoIncrementClause);
        }

        return sb.ToString();
    }

    /// <summary>Quotes a default that isn't already a valid SQL literal or expression.</summary>
    public static string NormalizeDefault(string value, string dataType, SqlDialect dialect)
    {
        var trimmed = value.Trim();
        // Whitespace-only input comes back as an empty string, not as a quoted empty literal.
        if (trimmed.Length == 0) return trimmed;

        // Valid SQL keywords like NULL and CURRENT_TIMESTAMP are unquoted.
        // Expressions wrapped in parentheses e.g. (NOW()) are also unquoted.
        if (trimmed.StartsWith('(') && trimmed.EndsWith(')')) return trimmed;

        var upper = trimmed.ToUpperInvariant();
        // Compared in upper case, but the caller's original spelling is what gets emitted.
        if (upper is "NULL" or "CURRENT_TIMESTAMP" or "GEN_RANDOM_UUID()" or "CURRENT_DATE" 
            or "CURRENT_TIME" or "NOW()" or "CURRENT_TIMESTAMP()" or "GETDATE()" or "SYSDATE" || upper == "UUID()")
            return trimmed;

        // Numerics are unquoted — quoting `60` makes it a string on some engines.
        var category = DatabaseTypeMapper.Categorize(dataType);
        // The data type decides this, not the text: a default of abc on an integer column is
        // emitted bare as abc.
        if (category is DatabaseValueCategory.Integer or DatabaseValueCategory.Decimal)
            return trimmed;
        if (upper is "TRUE" or "FALSE")
        {
            // Only these engines map TRUE and FALSE through the dialect's literals; others keep
            // the authored text unquoted.
            if (dialect.Engine is DatabaseEngine.PostgreSql or DatabaseEngine.MySql or DatabaseEngine.MariaDb)
                return upper == "TRUE" ? dialect.TrueLiteral : dialect.FalseLiteral;
            return trimmed;
        }

        // Anything left, such as the date 2024-01-01 or a word like active, becomes a quoted
        // string with embedded quotes doubled.
        return Literal(trimmed);
    }

    /// <summary>Wraps <paramref name="value"/> in single quotes, doubling any embedded quote.</summary>
    public static string Literal(string value) => "'" + value.Replace("'", "''") + "'";

    private static bool IsNoAction(string clause)
        => string.IsNullOrWhiteSpace(clause) || clause.Equals("NO ACTION", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Recovers a <see cref="DatabaseTableDesign"/> from raw <c>CREATE TABLE</c> DDL — the
    /// inverse of <see cref="CreateTable"/>. Comments live in separate statements
    /// (see <see cref="CommentStatements"/>), so they are not recovered here.
    /// </summary>
    public static DatabaseTableDesign ParseCreateTable(string sql)
    {
        var design = new DatabaseTableDesign();
        if (string.IsNullOrWhiteSpace(sql)) return design;
        var text = sql.Trim();

        var openIndex = text.IndexOf("create table", StringComparison.OrdinalIgnoreCase);
        // The first parenthesis in the text is taken as the body start, so a parenthesis before
        // CREATE TABLE leaves the name unset and throws off the body.
        var bodyOpen = text.IndexOf('(');
        if (openIndex >= 0 && bodyOpen > openIndex)
        {
            var header = text[(openIndex + "create table".Length)..bodyOpen].Trim();
            // CREATE TABLE IF NOT EXISTS names its table after the clause.
            if (header.StartsWith("IF NOT EXISTS", StringComparison.OrdinalIgnoreCase))
                header = header["IF NOT EXISTS".Length..].Trim();
            // Quote marks are stripped before the dot is searched for, so "public"."users" gives
            // Schema public and Name users.
            header = header.Trim('"', '`', '[', ']');
            var dot = header.LastIndexOf('.');
            if (dot >= 0)
            {
                design.Schema = header[..dot].Trim('"', '`', '[', ']');
                header = header[(dot + 1)..];
            }
            design.Name = header.Trim('"', '`', '[', ']');
        }

        // Called before the bodyOpen check; FindMatchingParen returns -1 for a negative index, so
        // a missing parenthesis ends parsing with an empty column list.
        var bodyClose = FindMatchingParen(text, bodyOpen);
        if (bodyOpen < 0 || bodyClose < 0) return design;

        foreach (var clause in SplitTopLevel(text[(bodyOpen + 1)..bodyClose]))
        {
            var item = clause.Trim();
            if (item.Length == 0) continue;
            var upper = item.ToUpperInvariant();

            // A table-level PRIMARY KEY constraint names the key columns; a FOREIGN KEY,
            // UNIQUE, CHECK, or CONSTRAINT clause is not a column definition.
            if (upper.StartsWith("PRIMARY KEY"))
            {
                // The column definitions must already have been added, so a PRIMARY KEY clause
                // that comes before its columns marks nothing.
                foreach (var col in ExtractIdentifiers(item))
                {
                    var existing = design.Columns.FirstOrDefault(c => c.Name.Equals(col, StringComparison.OrdinalIgnoreCase));
                    if (existing != null) { existing.IsPrimaryKey = true; existing.IsNullable = false; }
                }
                continue;
            }
            // Only the whole word counts, so column names such as unique_code or index_no stay.
            if (System.Text.RegularExpressions.Regex.IsMatch(upper, @"^(CONSTRAINT|FOREIGN KEY|UNIQUE|CHECK|INDEX)\b"))
                continue;

            var column = ParseColumnLine(item);
            if (column != null) design.Columns.Add(column);
        }
        return design;
    }

    private static DatabaseColumnDesign? ParseColumnLine(string line)
    {
        int nameEnd = 0;
        string name;
        char quote = '\0';
        // A quoted name may contain spaces; the name ends at the matching close mark, ] for [ and
        // the same character otherwise.
        if (line[0] == '"' || line[0] == '[' || line[0] == '`')
        {
            quote = line[0];
            var closing = quote == '[' ? ']' : quote;
            var end = line.IndexOf(closing, 1);
            if (end < 0) return null;
            name = line[1..end];
            nameEnd = end + 1;
        }
        else
        {
            // An unquoted name needs a following space or tab; a line that is only a name yields
            // no column.
            var space = line.IndexOfAny([' ', '\t']);
            if (space < 0) return null;
            name = line[..space];
            nameEnd = space;
        }
        if (string.IsNullOrWhiteSpace(name)) return null;
        // An unquoted PRIMARY is the keyword of `PRIMARY KEY` declared alongside another
        // column and must not be mistaken for a column.
        if (quote == '\0' && name.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase)) return null;

        var rest = line[nameEnd..].Trim();
        if (rest.Length == 0) return null;

        // The type runs to the first constraint keyword; the remainder of the line carries the
        // constraints themselves.
        var typeEnd = rest.Length;
        // Each keyword carries a leading space so it is not found inside a type name; the earliest
        // match wins, so in "varchar(20) NOT NULL DEFAULT 'x'" the type is varchar(20).
        foreach (var keyword in new[] { " NOT ", " NULL", " DEFAULT ", " PRIMARY ", " UNIQUE", " REFERENCES ", " AUTOINCREMENT",
                                         " AUTO_INCREMENT", " GENERATED ", " CHECK ", " COMMENT " })
        {
            var at = rest.IndexOf(keyword, StringComparison.OrdinalIgnoreCase);
            if (at >= 0 && at < typeEnd) typeEnd = at;
        }
        var dataType = rest[..typeEnd].Trim();
        var tail = rest[typeEnd..];

        var design = new DatabaseColumnDesign
        {
            Name = name,
            DataType = dataType.Length == 0 ? "text" : dataType,
            IsNullable = !tail.Contains("NOT NULL", StringComparison.OrdinalIgnoreCase) && !tail.Contains("PRIMARY KEY", StringComparison.OrdinalIgnoreCase),
            IsPrimaryKey = tail.Contains("PRIMARY KEY", StringComparison.OrdinalIgnoreCase),
            IsUnique = tail.Contains("UNIQUE", StringComparison.OrdinalIgnoreCase),
            IsAutoIncrement = tail.Contains("AUTO_INCREMENT", StringComparison.OrdinalIgnoreCase)
                              || tail.Contains("AUTOINCREMENT", StringComparison.OrdinalIgnoreCase)
                              || tail.Contains("IDENTITY", StringComparison.OrdinalIgnoreCase)
        };

        // "GENERATED BY DEFAULT AS IDENTITY" is not a DEFAULT clause.
        var defaultAt = System.Text.RegularExpressions.Regex.Match(tail, @"(?<!\bBY\s+)\bDEFAULT ", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        if (defaultAt.Success)
        {
            var afterDefault = tail[(defaultAt.Index + "DEFAULT ".Length)..].Trim();
            design.DefaultValue = ReadLeadingValue(afterDefault);
        }

        return design;
    }

    /// <summary>
    /// Reads the value at the start of a DEFAULT clause — a single-quoted string (with `''`
    /// as an escaped quote) or a bare token — up to the next column delimiter.
    /// </summary>
    private static string ReadLeadingValue(string text)
    {
        text = text.Trim();
        if (text.Length == 0) return string.Empty;

        if (text[0] == '\'')
        {
            var close = text.IndexOf('\'', 1);
            // A doubled quote is an escaped quote, so the search skips over it: 'it''s' reads as
            // it's.
            while (close > 0 && close + 1 < text.Length && text[close + 1] == '\'')
                close = text.IndexOf('\'', close + 2);
            if (close > 0) return text[1..close].Replace("''", "'");
            // With no closing quote the raw text, opening quote included, is returned unchanged.
            return text;
        }

        // A bare value stops at the first space or comma, so an unquoted multi-word expression
        // keeps only its first word.
        var end = text.IndexOfAny([' ', ',', '\n', '\r']);
        return end >= 0 ? text[..end] : text;
    }

    private static int FindMatchingParen(string text, int open)
    {
        if (open < 0) return -1;
        var depth = 0;
        // Starting at the opening parenthesis itself makes depth 1 at once, and the matching close
        // brings it back to 0.
        for (var i = open; i < text.Length; i++)
        {
            if (text[i] == '(') depth++;
            else if (text[i] == ')')
            {
                depth--;
                if (depth == 0) return i;
            }
        }
        return -1;
    }

    /// <summary>Splits on commas that sit outside parentheses and string literals.</summary>
    private static IEnumerable<string> SplitTopLevel(string text)
    {
        var parts = new System.Collections.Generic.List<string>();
        var depth = 0;
        var start = 0;
        var inString = false;
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            // Every single quote toggles the state; a doubled quote toggles twice and leaves the
            // state as it was, so '' inside a string does not end it.
            if (c == '\'') inString = !inString;
            else if (!inString && c == '(') depth++;
            else if (!inString && c == ')') depth--;
            else if (!inString && depth == 0 && c == ',')
            {
                parts.Add(text[start..i]);
                start = i + 1;
            }
        }
        // The text after the last comma is always added, so an empty body yields one empty part,
        // which the caller skips.
        parts.Add(text[start..]);
        return parts;
    }

    /// <summary>Pulls the bare column names out of a parenthesised list, quote marks stripped.</summary>
    private static IEnumerable<string> ExtractIdentifiers(string clause)
    {
        var open = clause.IndexOf('(');
        var close = clause.LastIndexOf(')');
        if (open < 0 || close <= open) yield break;
        foreach (var part in clause[(open + 1)..close].Split(','))
        {
            var name = part.Trim().Trim('"', '`', '[', ']');
            if (name.Length > 0) yield return name;
        }
    }
}
