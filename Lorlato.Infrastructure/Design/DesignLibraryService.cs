/*
 * Stores each design as indented JSON in its own subdirectory of the project's designs folder,
 * named by the design id, and turns each stored design into the manifest reference that points
 * back at that subdirectory. List scans every subdirectory, skips any whose file is missing or
 * fails to parse, and sorts the references by name ignoring case. Load and Save both set the
 * document's FilePath to the file they used.
 */
using System.Text.Json;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Design;

/// <summary>
/// Keeps each design of a project as <c>designs/&lt;id&gt;/design.json</c>, the directory the
/// workspace manifest's design references point at.
/// </summary>
public sealed class DesignLibraryService : IDesignLibraryService
{
    public const string DesignsFolder = "designs";
    public const string DesignFileName = "design.json";

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public IReadOnlyList<ManifestDesignRef> List(string projectDirectory)
    {
        var folder = Path.Combine(projectDirectory, DesignsFolder);
        // A project that has no designs folder yet lists as empty instead of throwing.
        if (!Directory.Exists(folder)) return [];
        return Directory.EnumerateDirectories(folder)
            .Select(dir => Read(Path.Combine(dir, DesignFileName)))
            .Where(d => d is not null)
            .Select(d => Reference(d!))
            .OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public DesignDocument? Load(string projectDirectory, string designId)
    {
        var path = Path.Combine(projectDirectory, DesignsFolder, designId, DesignFileName);
        var document = Read(path);
        if (document is not null) document.FilePath = path;
        return document;
    }

    public ManifestDesignRef Save(string projectDirectory, DesignDocument document)
    {
        var directory = Path.Combine(projectDirectory, DesignsFolder, document.Id);
        Directory.CreateDirectory(directory);
        // The timestamp is set before serializing, so the written file carries the save time.
        document.LastModifiedAt = DateTime.UtcNow;
        var path = Path.Combine(directory, DesignFileName);
        // An earlier file for the same id is overwritten.
        File.WriteAllText(path, JsonSerializer.Serialize(document, JsonOptions));
        document.FilePath = path;
        return Reference(document);
    }

    /// <summary>Null for a missing or unreadable file, so one damaged design does not hide the rest.</summary>
    private static DesignDocument? Read(string path)
    {
        // Only JSON errors are caught below; any other failure while reading the file reaches the
        // caller.
        if (!File.Exists(path)) return null;
        try
        {
            return JsonSerializer.Deserialize<DesignDocument>(File.ReadAllText(path), JsonOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The reference path is relative to the project directory and always uses a forward slash,
    /// e.g. "designs/abc" for id "abc".
    /// </summary>
    private static ManifestDesignRef Reference(DesignDocument document) => new()
    {
        Id = document.Id,
        Name = document.Name,
        Path = $"{DesignsFolder}/{document.Id}",
        Framework = document.TargetFramework,
    };
}
