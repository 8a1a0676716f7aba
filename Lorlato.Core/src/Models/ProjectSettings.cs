namespace Lorlato.Core.Models;

/// <summary>
/// The aggregate a project is loaded from and saved to under <c>.lorlato/</c>. Owns the
/// open-file / active-item manifest, the project's database connections and its saved queries
/// (see <c>Architecture.md</c> §5.2-5.3).
/// </summary>
public sealed class LorlatoProjectSettings
{
    /// <summary>
    /// Format version of this project's settings file, written as <c>project.json</c> (or
    /// <c>manifest.json</c> in legacy folder-based workspaces). Defaults to the current format;
    /// <see cref="Lorlato.Core.Utils.ProjectSettingsStore"/> runs its loaded version through the
    /// migration pipeline before the rest of the IDE sees it, and refuses versions this build of
    /// Lorlato does not recognise.
    /// </summary>
    public int FormatVersion { get; set; } = 1;

    /// <summary>
    /// Used when the file has no name of its own.
    /// </summary>
    public string Name { get; set; } = "Untitled project";

    public string? Description { get; set; }

    /// <summary>
    /// The editor's open files, active tab, camera state and per-view state, mirrored here so the
    /// project stands alone in git or a zip. Missing for projects written before the format version
    /// existed, which migration fills in with an empty manifest.
    /// </summary>
    public WorkspaceManifest Manifest { get; set; } = new();

    /// <summary>
    /// Database connections this project points at. These are inherently per-machine (localhost port
    /// numbers, service names that never leave a laptop), so they belong with the project that uses
    /// them, not in one global list.
    /// </summary>
    public List<DatabaseConnectionFileEntry> DatabaseConnections { get; set; } = new();

    /// <summary>Saved queries stored as files under the project's <c>queries/</c> folder.</summary>
    public List<SavedQueryEntry> SavedQueries { get; set; } = new();

    /// <summary>
    /// Anything read from disk that this version does not model, written back verbatim on save. A
    /// project edited by a newer or older Lorlato must not silently lose settings it does not know
    /// about, and losing data Lorlato cannot read is the single biggest trust break in the IDE.
    /// </summary>
    public Dictionary<string, string> Extras { get; set; } = new();
}

/// <summary>
/// A project's tracked state under <c>.lorlato/workspace.json</c>. Everything here was a sidecar file
/// before project ownership landed; the payloads are unchanged, only the file that holds them moved.
/// </summary>
public sealed class WorkspaceManifest
{
    /// <summary>Format version of <c>workspace.json</c>. Forward-compatible across Lorlato versions.</summary>
    public int FormatVersion { get; set; } = 1;

    /// <summary>
    /// The folder every files path in this manifest is relative to. Projects are portable, so the
    /// absolute directory a project found this last time is recorded too and used when it still
    /// exists - nothing else reads it.
    /// </summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>
    /// Recorded alongside WorkingDirectory so a moved project can still be opened by its relative
    /// path.
    /// </summary>
    public string? WorkingDirectoryAbsolute { get; set; }

    /// <summary>
    /// Root-relative paths of every file open in the editor. Survives the project dropdown: switching
    /// projects and back restores exactly these tabs.
    /// </summary>
    public List<string> OpenFiles { get; set; } = new();

    /// <summary>The tab that was active — the file a reopen drops the caret back into.</summary>
    public string? ActiveFile { get; set; }

    /// <summary>
    /// Caret position is 1-based, so 1 means the first line or column and 0 is never a valid
    /// default.
    /// </summary>
    public int ActiveFileLine { get; set; } = 1;

    public int ActiveFileColumn { get; set; } = 1;

    /// <summary>
    /// Where the active tab was scrolled, in the editor's document-line numbering (1-based). Restored
    /// into the tab's own <c>WorkspaceTabViewState.FirstVisibleLine</c>, which the bare
    /// <see cref="ActiveFileLine"/>/<see cref="ActiveFileColumn"/> caret write leaves at its default
    /// of 1 — so without this the active file always reopened scrolled to the top.
    /// </summary>
    public int ActiveFileFirstVisibleLine { get; set; }

    /// <summary>
    /// Every open design surface, in tab order, as manifest <c>designs[]</c>.
    /// </summary>
    public List<ManifestDesignRef> OpenDesigns { get; set; } = new();

    /// <summary>The design that was active; the workspace opens it after file tabs restore.</summary>
    public string? ActiveDesignId { get; set; }

    /// <summary>
    /// The .NET TFM the project's designs open against - not derived from the project file on every
    /// open, because the designs themselves live under <c>designs/</c>, outside any one project.
    /// </summary>
    public string? DesignTargetFramework { get; set; }

    /// <summary>Database connection ids that are actively connected (Connected state only).</summary>
    public List<string> ActiveConnectionIds { get; set; } = new();

    /// <summary>Managed container workspaces provisioned for this project.</summary>
    public List<ManifestContainerRef> Containers { get; set; } = new();

    /// <summary>The container room's active container/workspace name, resolved on attach.</summary>
    public string? LorlatoServerName { get; set; }

    /// <summary>Left navigation surface: files, databases, lorlato-server, or debug.</summary>
    public string? ViewMode { get; set; }

    /// <summary>Nav bands the operator closed down to their headers, as NavSection keys.</summary>
    public List<string> HiddenNavSections { get; set; } = new();
}

/// <summary>An open or known design surface, recorded in <c>workspace.json</c> under "designs".</summary>
public sealed class ManifestDesignRef
{
    /// <summary>
    /// Matched against ActiveDesignId to find the active design.
    /// </summary>
    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Project-relative path of the design's own directory (<c>designs/&lt;id&gt;</c>). This is where
    /// the design's files now live, not a pointer outside the project.
    /// </summary>
    public string? Path { get; set; }

    /// <summary>TFM this design was authored against.</summary>
    public string? Framework { get; set; }
}

/// <summary>A provisioned container track, recorded in <c>workspace.json</c> under "containers".</summary>
public sealed class ManifestContainerRef
{
    /// <summary>
    /// The container's name, used as its identity in this list.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>ContainerWorkspacePurpose as string (Database, Debug, Localhost, Project, Migration).</summary>
    public string? Purpose { get; set; }

    /// <summary>DatabaseConnectionProfile.Id for Database / Migration rooms.</summary>
    public string? ConnectionId { get; set; }
}
