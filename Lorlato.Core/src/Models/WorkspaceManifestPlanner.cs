/*
 * Turns a saved workspace manifest into a restore report by checking which parts of the saved
 * state still exist on this machine. The caller supplies a file-existence callback and the names
 * of running containers. Plan runs four resolvers that each fill their own lists on one shared
 * report: working directory, open files with the active file, designs, then containers. The
 * summary is written last because it reads everything they recorded. Saved paths are resolved
 * against the project directory, and ResolveCursor separately clamps a saved cursor to a file's
 * current length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lorlato.Core.Models;

/// <summary>
/// Decides what reopening a project will actually restore. File checks are passed
/// in so the bit users feel -- "why isn't it back where I left it" -- can be unit
/// tested without an IDE shell.
/// </summary>
public static class WorkspaceManifestPlanner
{
    /// <summary>
    /// Summarise must run after all four resolvers because it reads every list they fill; the
    /// resolvers themselves do not depend on each other.
    /// </summary>
    public static WorkspaceRestoreReport Plan(
        WorkspaceManifest manifest,
        string projectDirectory,
        Func<string, bool> fileExists,
        IReadOnlyCollection<string> runningContainers)
    {
        var report = new WorkspaceRestoreReport();

        ResolveWorkingDirectory(manifest, projectDirectory, fileExists, report);
        ResolveFiles(manifest, projectDirectory, fileExists, report);
        ResolveDesigns(manifest, projectDirectory, fileExists, report);
        ResolveContainers(manifest, runningContainers, report);

        report.Summary = Summarise(report);
        return report;
    }

    private static void ResolveWorkingDirectory(
        WorkspaceManifest manifest,
        string projectDirectory,
        Func<string, bool> fileExists,
        WorkspaceRestoreReport report)
    {
        string? resolved = null;

        if (!string.IsNullOrWhiteSpace(manifest.WorkingDirectory))
        {
            // A saved relative path is tried first, joined to the project directory.
            var fromProject = Path.GetFullPath(Path.Combine(projectDirectory, manifest.WorkingDirectory));
            if (DirectoryExists(fromProject, fileExists))
            {
                resolved = fromProject;
            }
        }

        // Only used when the relative path could not be resolved.
        if (resolved is null
            && !string.IsNullOrWhiteSpace(manifest.WorkingDirectoryAbsolute)
            && DirectoryExists(manifest.WorkingDirectoryAbsolute, fileExists))
        {
            resolved = manifest.WorkingDirectoryAbsolute;
        }

        // When neither path is found the project directory is used. The fallback flag is set only
        // if a relative path had been saved, so a manifest that saved only an absolute path that
        // is now gone is not reported as a fallback.
        report.WorkingDirectory = resolved ?? projectDirectory;
        report.WorkingDirectoryWasFallback = resolved is null
            && !string.IsNullOrWhiteSpace(manifest.WorkingDirectory);
    }

    private static bool DirectoryExists(string path, Func<string, bool> fileExists)
    {
        try
        {
            // The real disk is checked first and the callback second, so the callback can vouch
            // for a path the disk does not have; any exception, such as from an invalid path,
            // reads as not found.
            return Directory.Exists(path) || fileExists(path);
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static void ResolveFiles(
        WorkspaceManifest manifest,
        string projectDirectory,
        Func<string, bool> fileExists,
        WorkspaceRestoreReport report)
    {
        foreach (var relative in manifest.OpenFiles)
        {
            if (string.IsNullOrWhiteSpace(relative)) continue;

            string full;
            try
            {
                full = Path.GetFullPath(Path.Combine(projectDirectory, relative));
            }
            catch (Exception)
            {
                // An entry whose path cannot be resolved is recorded as missing in its saved
                // relative form, the same as an absent file.
                report.FilesMissing.Add(relative);
                continue;
            }

            if (fileExists(full))
            {
                // Restored entries hold full paths, while missing ones keep the manifest's
                // relative text; blank entries land in neither list.
                report.FilesRestored.Add(full);
            }
            else
            {
                report.FilesMissing.Add(relative);
            }
        }

        if (!string.IsNullOrWhiteSpace(manifest.ActiveFile))
        {
            string? activeFull;
            try
            {
                activeFull = Path.GetFullPath(Path.Combine(projectDirectory, manifest.ActiveFile));
            }
            catch (Exception)
            {
                activeFull = null;
            }

            // The active file survives only if its full path exactly matches a restored file's
            // path string, so a missing or unresolvable active file leaves ActiveFile null.
            report.ActiveFile = activeFull is not null && report.FilesRestored.Contains(activeFull)
                ? activeFull
                : null;
        }
    }

    /// <summary>
    /// Clamps a saved cursor into the file as it is right now. Files move between
    /// sessions, so a line number saved last week may point past the end today.
    /// </summary>
    public static CursorPosition ResolveCursor(WorkspaceManifest manifest, int lineCount)
    {
        var lines = Math.Max(1, lineCount);
        return new CursorPosition(
            Line: Math.Clamp(manifest.ActiveFileLine, 1, lines),
            Column: Math.Max(1, manifest.ActiveFileColumn),
            FirstVisibleLine: manifest.ActiveFileFirstVisibleLine <= 0
                ? 0
                : Math.Clamp(manifest.ActiveFileFirstVisibleLine, 1, lines));
    }

    private static void ResolveDesigns(
        WorkspaceManifest manifest,
        string projectDirectory,
        Func<string, bool> fileExists,
        WorkspaceRestoreReport report)
    {
        foreach (var design in manifest.OpenDesigns)
        {
            // A design without a path was never saved, so there is nothing to look for.
            if (string.IsNullOrWhiteSpace(design.Path))
            {
                report.DesignsRestored.Add(design);
                continue;
            }

            string full;
            try
            {
                full = Path.GetFullPath(Path.Combine(projectDirectory, design.Path));
            }
            catch (Exception)
            {
                // A design whose path cannot be resolved is dropped from both lists, so the
                // summary shows it neither as restored nor as missing.
                continue;
            }

            if (fileExists(full))
            {
                report.DesignsRestored.Add(design);
            }
            else
            {
                report.DesignsMissing.Add(design);
            }
        }
    }

    private static void ResolveContainers(
        WorkspaceManifest manifest,
        IReadOnlyCollection<string> runningContainers,
        WorkspaceRestoreReport report)
    {
        // Names compare case-insensitively, so a saved "Db" matches a running "db".
        var running = new HashSet<string>(runningContainers, StringComparer.OrdinalIgnoreCase);

        foreach (var container in manifest.Containers)
        {
            // Containers with blank names are never reported missing, and running containers
            // absent from the manifest are ignored.
            if (!string.IsNullOrWhiteSpace(container.Name) && !running.Contains(container.Name))
            {
                report.ContainersMissing.Add(container);
            }
        }
    }

    private static string Summarise(WorkspaceRestoreReport report)
    {
        if (report.IsEmpty && !report.HasMisses && !report.WorkingDirectoryWasFallback
            && report.DesignsMissing.Count == 0)
        {
            return "Opened the project (nothing was saved to restore).";
        }

        var parts = new List<string>();

        if (report.FilesRestored.Count > 0)
        {
            // Plurals are built by hand: 1 file and 3 designs gives "Restored 1 file and 3
            // designs".
            parts.Add($"{report.FilesRestored.Count} file{(report.FilesRestored.Count == 1 ? "" : "s")}");
        }

        if (report.DesignsRestored.Count > 0)
        {
            parts.Add($"{report.DesignsRestored.Count} design{(report.DesignsRestored.Count == 1 ? "" : "s")}");
        }

        // With nothing restored the text still opens with "Opened the project", so the later
        // clauses can be appended to it.
        var text = parts.Count > 0
            ? "Restored " + string.Join(" and ", parts)
            : "Opened the project";

        if (report.WorkingDirectoryWasFallback)
        {
            text += "; the saved folder is not on this machine, using the project folder";
        }

        if (report.ContainersMissing.Count > 0)
        {
            // Only the first three missing container names are listed, with no count of the rest.
            var names = string.Join(", ", report.ContainersMissing.Take(3).Select(c => c.Name));
            text += ". Not running here: " + names;
        }

        if (report.FilesMissing.Count > 0)
        {
            text += $". {report.FilesMissing.Count} file(s) not found";
        }

        if (report.DesignsMissing.Count > 0)
        {
            text += $". {report.DesignsMissing.Count} design(s) not found";
        }

        // Clauses are joined with ". " and the final period is added once here, e.g. "Restored 2
        // files. 1 file(s) not found."
        return text + ".";
    }
}
