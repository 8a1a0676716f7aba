using System.IO;
using System.Text.Json;

namespace Lorlato.Core.Models;

/// <summary>
/// Per-project editor run/debug settings, persisted as
/// <c>lorlato.run.json</c> in the project root (indented JSON).
///
/// <see cref="Save(string)"/> refuses to create a brand-new file for empty
/// arguments.
/// </summary>
public sealed class RunConfiguration
{
    public const string FileName = "lorlato.run.json";

    /// <summary>User-supplied program arguments, exactly as typed (not parsed).</summary>
    public string Arguments { get; set; } = string.Empty;

    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

    /// <summary>
    /// Case-insensitive reading accepts hand-edited files whose property name differs in case from
    /// the "Arguments" key that Save writes.
    /// </summary>
    private static readonly JsonSerializerOptions ReadOptions = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>
    /// File path for the configuration inside <paramref name="projectRoot"/>:
    /// <c>&lt;projectRoot&gt;/lorlato.run.json</c>.
    /// </summary>
    public static string PathFor(string projectRoot) => Path.Combine(projectRoot, FileName);

    /// <summary>
    /// Reads the configuration for <paramref name="projectRoot"/>, or a
    /// default-empty one when the file is absent, unreadable, or unparsable.
    /// Never throws.
    /// </summary>
    public static RunConfiguration Load(string projectRoot)
    {
        try
        {
            var path = PathFor(projectRoot);
            // Load and Save each resolve the same path through PathFor, so a missing file reads as
            // default-empty settings.
            if (!File.Exists(path)) return new RunConfiguration();

            var json = File.ReadAllText(path);
            // An empty or whitespace-only file would make the deserializer throw; returning
            // defaults here avoids relying on the catch.
            if (string.IsNullOrWhiteSpace(json)) return new RunConfiguration();

            // A JSON literal null deserializes to null, hence the fallback.
            return JsonSerializer.Deserialize<RunConfiguration>(json, ReadOptions)
                ?? new RunConfiguration();
        }
        catch
        {
            // A corrupt or unreadable config must not take down the
            // debugger — fall back to empty settings.
            return new RunConfiguration();
        }
    }

    /// <summary>
    /// Persists the configuration into <paramref name="projectRoot"/>,
    /// overwriting any existing file. If <see cref="Arguments"/> is empty
    /// AND no prior file exists, the save is a no-op so the project is not
    /// littered with empty settings. Never throws.
    /// </summary>
    public bool Save(string projectRoot)
    {
        try
        {
            var path = PathFor(projectRoot);
            // An existing file is still overwritten with empty arguments, so clearing the
            // arguments persists instead of leaving stale values on disk.
            if (string.IsNullOrWhiteSpace(Arguments) && !File.Exists(path))
                return false; // nothing worth persisting, nothing on disk yet

            var json = JsonSerializer.Serialize(this, WriteOptions);
            File.WriteAllText(path, json);
            return true;
        }
        catch
        {
            // False covers both the skipped save and any I/O or serialization failure; callers
            // cannot tell them apart.
            return false;
        }
    }
}
