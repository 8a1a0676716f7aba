namespace Lorlato.Core.Models;

/// <summary>
/// One <c>.lorlato</c> solution: a named group of projects plus the one thing that spans them — the
/// database connections used to share a query across projects.
/// <para>
/// This is deliberately not <c>.slnx</c>. A .slnx is a build manifest: ordered references to
/// <c>.csproj</c>/<c>.fsproj</c> files, each compiled into shared output. A .lorlato solution writes
/// nothing Lorlato does not already have somewhere better to live, so it holds only
/// <see cref="Projects"/>, the solution's own <see cref="DatabaseConnections"/> and the
/// <see cref="Extras"/> it does not model. Everything else
/// that previously described a workspace — open tabs, container workspaces, history, active
/// connections — moved to a project's own <c>.lorlato/workspace.json</c>, where it travels with the
/// project instead of being owned by one installation.
/// </para>
/// <para>
/// A project is still never stored as an inline workspace object; <see cref="Projects"/> are
/// references only, the same way an .slnx's project entries are. See <c>Architecture.md</c> §5.2.
/// </para>
/// </summary>
public sealed class LorlatoSolutionSettings
{
    /// <summary>
    /// Format version of the <c>.lorlato</c> file as it exists on disk. Unchanged by the move to
    /// project-owned workspace.json — a 0.x file read under v1 still reports 1 here, because a
    /// file's version is what the writer stamped onto it, not what the migration pipeline could
    /// reconstruct afterwards.
    /// </summary>
    public int FormatVersion { get; set; } = 1;

    /// <summary>
    /// Used when the .lorlato file has no name of its own.
    /// </summary>
    public string Name { get; set; } = "Untitled solution";

    /// <summary>Projects that belong to this solution. References only; paths resolved relative to the .lorlato file.</summary>
    public List<LorlatoSolutionProjectRef> Projects { get; set; } = new();

    /// <summary>Database connections — the one identifier shared across every project in the solution.</summary>
    public List<DatabaseConnectionFileEntry> DatabaseConnections { get; set; } = new();

    /// <summary>Anything read from disk that this version does not model, written back verbatim.</summary>
    public Dictionary<string, string> Extras { get; set; } = new();
}

/// <summary>An <c>.lorlato</c> "projects" entry — always a reference, never an inline project.</summary>
public sealed class LorlatoSolutionProjectRef
{
    /// <summary>
    /// Relative to the .lorlato file, not to the current directory.
    /// </summary>
    public string Path { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}
