namespace Lorlato.Core.Models;

/// <summary>
/// Plans and creates a starter project from a <see cref="ProjectTemplate"/>, deliberately as two steps so the
/// writing step can check before it touches anything.
/// 
/// <para>
/// <see cref="BuildPlan"/> works out what would be written and records every file that already exists as a
/// conflict; <see cref="Apply"/> refuses to write anything while there are conflicts.
/// </para>
/// </summary>
public static class ProjectScaffolder
{
    public sealed class Plan
    {
        public Dictionary<string, string> ToCreate { get; init; } = new();
        public List<string> Conflicts { get; init; } = new();
        public bool CanApply => Conflicts.Count == 0;

        public string RefusalReason => Conflicts.Count == 0 ? string.Empty
            : $"This folder already contains {Conflicts.Count} of the files this template writes: {string.Join(", ", Conflicts.Take(5))}" +
              $"{(Conflicts.Count > 5 ? ", …" : "")}. Nothing was written. Choose an empty folder, or remove those files first.";
    }

    /// <summary>Work out, without touching the disk, exactly which files a template would create and which would collide.</summary>
    public static Plan BuildPlan(ProjectTemplate template, IEnumerable<string> existingFiles, string? projectName = null)
    {
        var existing = new HashSet<string>(
            (existingFiles ?? []).Where(f => !string.IsNullOrWhiteSpace(f)).Select(Normalize),
            StringComparer.OrdinalIgnoreCase);
        var plan = new Plan();
        foreach (var (path, contents) in template.Files)
        {
            var relative = Normalize(path);
            if (existing.Contains(relative)) plan.Conflicts.Add(path);
            else plan.ToCreate[path] = Substitute(contents, projectName);
        }
        return plan;
    }

    /// <summary>
    /// Create the planned files. Throws rather than overwriting if something appeared between plan and apply
    /// (another process, or a second click) — refusing at apply time is what makes the plan trustworthy.
    /// </summary>
    public static IReadOnlyList<string> Apply(Plan plan, string rootDirectory)
    {
        if (!plan.CanApply) throw new InvalidOperationException(plan.RefusalReason);
        var written = new List<string>();
        foreach (var (path, contents) in plan.ToCreate)
        {
            var full = Path.GetFullPath(Path.Combine(rootDirectory, path));
            var directory = Path.GetDirectoryName(full);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            if (File.Exists(full)) throw new InvalidOperationException($"'{path}' appeared while the project was being created. Nothing further was written, so no work was lost.");
            File.WriteAllText(full, contents);
            written.Add(path);
        }
        return written;
    }

    private static string Substitute(string contents, string? projectName)
    {
        if (string.IsNullOrWhiteSpace(projectName)) return contents;
        var safe = new string(projectName.Trim().ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : '-').ToArray()).Trim('-');
        if (safe.Length == 0) safe = "new-project";
        return contents.Replace("{{projectName}}", safe, StringComparison.Ordinal);
    }

    private static string Normalize(string path) => path.Replace('\\', '/').TrimStart('/');
}
