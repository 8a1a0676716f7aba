using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// The designs of a project on disk, each in its own directory <c>designs/&lt;id&gt;</c>, as the
/// workspace manifest records them.
/// </summary>
public interface IDesignLibraryService
{
    /// <summary>Every saved design of the project, by name; empty when it has none.</summary>
    IReadOnlyList<ManifestDesignRef> List(string projectDirectory);

    /// <summary>Returns null when the project holds no design with that id.</summary>
    DesignDocument? Load(string projectDirectory, string designId);

    /// <summary>Writes the design into its directory and returns the reference to record.</summary>
    ManifestDesignRef Save(string projectDirectory, DesignDocument document);
}
