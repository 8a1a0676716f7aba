using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

// <summary>
// Pure rules for the Project tree's multiple selection.
//
// Each action on the tree must work for any number of selected entries, including
// zero. Keeping the arithmetic here, with no Avalonia in sight, means the rules are
// testable and the view only decides how to ask for confirmation.
// </summary>
public static class ProjectSelection
{
    // <summary>A status-bar friendly name for what is selected.</summary>
    public static string Label(IReadOnlyList<ProjectFileItem> items)
    {
        if (items.Count == 0) return "No selection";
        if (items.Count == 1) return items[0].Name;
        return $"{items.Count} selected";
    }

    public static bool HasSelection(IReadOnlyList<ProjectFileItem> items)
        => items.Count > 0;

    // <summary>
    // What a confirmation dialog should call the selection — "3 files and 1 folder
    // selected" reads better than silence when the user asks to delete.
    // </summary>
    public static string Summary(IReadOnlyList<ProjectFileItem> items)
    {
        var files = 0;
        var folders = 0;

        foreach (var item in items)
        {
            if (item.IsDirectory) folders++;
            else files++;
        }

        if (files == 0 && folders == 0) return string.Empty;

        var parts = new List<string>();
        if (files > 0) parts.Add(files == 1 ? "1 file" : $"{files} files");
        if (folders > 0) parts.Add(folders == 1 ? "1 folder" : $"{folders} folders");

        return $"{string.Join(" and ", parts)} selected";
    }

    // <summary>The files to open, skipping any directories mixed in by a double click.</summary>
    public static IReadOnlyList<ProjectFileItem> FilesToOpen(IReadOnlyList<ProjectFileItem> items)
        => items.Where(i => !i.IsDirectory).ToList();

    // <summary>
    // The directories to expand, as a double click on the whole selection would.
    // </summary>
    public static IReadOnlyList<ProjectFileItem> FoldersToExpand(IReadOnlyList<ProjectFileItem> items)
        => items.Where(i => i.IsDirectory).ToList();
}
