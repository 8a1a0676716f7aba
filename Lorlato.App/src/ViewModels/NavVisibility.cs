using Lorlato.Core.Models;

namespace Lorlato.App.ViewModels;

/// <summary>
/// The names and rules of the nav strip's sections: what each one is called and says in the
/// settings list, and which ones may be hidden.
/// </summary>
public static class NavVisibility
{
    /// <summary>Create and Settings always show, so the way back to the switches never disappears.</summary>
    public static bool CanHide(NavSection section) => section is not (NavSection.Create or NavSection.Settings);

    public static string DisplayName(NavSection section) => section switch
    {
        NavSection.Run => "Run & Debug",
        NavSection.Git => "Source Control",
        _ => section.ToString(),
    };

    public static string Description(NavSection section) => section switch
    {
        NavSection.Create => "Chat and the editor",
        NavSection.Search => "Search across the workspace",
        NavSection.Context => "Files and budget sent to the model",
        NavSection.Agents => "Sub-agent pipeline and history",
        NavSection.Routing => "Auto router, fallback and auto-continue",
        NavSection.Activity => "Usage and system logs",
        NavSection.Tools => "Developer tools",
        NavSection.Run => "Build, tests and the debugger",
        NavSection.Containers => "Containers and dev containers",
        NavSection.Server => "Paired servers",
        NavSection.Workflows => "Saved workflows",
        NavSection.Terminal => "The integrated terminal",
        NavSection.Extensions => "Marketplace and MCP servers",
        NavSection.Git => "Changes, commits and branches",
        NavSection.Databases => "Database connections and queries",
        NavSection.Settings => "Appearance and settings",
        NavSection.Profile => "Your profile",
        _ => string.Empty,
    };
}
