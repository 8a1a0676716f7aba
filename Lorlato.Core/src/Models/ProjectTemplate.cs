namespace Lorlato.Core.Models;

/// <summary>
/// A starter project for one language and kind of project. <see cref="Platforms"/> lists the platforms it
/// targets; an empty list means any.
/// </summary>
public sealed class ProjectTemplate
{
    public string Language { get; init; } = string.Empty;
    public string Kind { get; init; } = string.Empty;
    public string DisplayName => $"{Language} — {Kind}";
    public List<string> Platforms { get; init; } = [];
    public string PlatformText => Platforms.Count == 0 ? "Any" : string.Join(", ", Platforms);
    public string Description { get; init; } = string.Empty;

    /// <summary>When true the template has nothing to run.</summary>
    public bool HasNoRunTarget { get; init; }

    /// <summary>The build file, relative to the project root.</summary>
    public string BuildFile { get; init; } = string.Empty;

    /// <summary>The file whose presence marks a folder as one of *this* project.</summary>
    public string? MarkerFile { get; init; }

    /// <summary>Shown when the tools the template needs are missing.</summary>
    public string? Prerequisite { get; init; }

    /// <summary>Relative path (forward slashes) to contents; <c>{{projectName}}</c> is replaced with the project name.</summary>
    public Dictionary<string, string> Files { get; init; } = new();
}
