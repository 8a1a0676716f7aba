using Avalonia.Media;
using AvaloniaEdit.TextMate;
using TextMateSharp.Grammars;

namespace Lorlato.App.Themes;

/// <summary>
/// The colour theme applied to the code editor's syntax highlighting (AvaloniaEdit.TextMate + TextMateSharp). It's a
/// separate choice from the UI theme - the app can be dark while the editor is light (and vice versa) - but the UI
/// theme name doubles as the default when the editor theme is set to follow it.
/// </summary>
public static class EditorTheme
{
    /// <summary>The sentinel the editor-theme setting uses to mean "follow the app theme".</summary>
    public const string FollowUi = "Match UI theme";

    /// <summary>TextMateSharp's bundled themes (<see cref="ThemeName"/>), as friendly names. The first entry is the
    /// sentinel that derives from the app theme.</summary>
    public static readonly string[] Available =
    [
        FollowUi,
        "Dark+ (default dark)",
        "Light+ (default light)",
        "Monokai",
        "Solarized (dark)",
        "Solarized (light)",
        "Dracula",
        "Nord",
        "GitHub Dark",
        "GitHub Light",
        "One Dark Pro",
        "Tokyo Night",
        "High Contrast"
    ];

    /// <summary>Resolves the editor-theme setting to a TextMateSharp theme. Anything unrecognised, the sentinel, or
    /// an empty string follows the UI theme (light when the app's light, dark Plus otherwise).</summary>
    public static ThemeName Resolve(string? editorThemeChoice, string uiThemeName)
    {
        // The sentinel comparison is exact and case-sensitive. Any other casing of it goes through
        // the keyword loop and then reaches the same fallback below.
        if (string.IsNullOrWhiteSpace(editorThemeChoice) || editorThemeChoice == FollowUi)
        {
            return ThemeManager.IsLightTheme(uiThemeName) ? ThemeName.LightPlus : ThemeName.DarkPlus;
        }

        // Matching is a lowercase substring test, so keywords must stay lowercase. Longer names
        // such as "Dark+ (default dark)" or "One Dark Pro" match by fragment.
        var name = editorThemeChoice.Trim().ToLowerInvariant();
        // The first matching keyword wins, so KnownThemes order decides overlaps. Put a more
        // specific fragment before any shorter fragment it contains.
        foreach (var (keyword, member, _) in KnownThemes)
        {
            // If the member name doesn't parse to a ThemeName, the loop keeps going. A later
            // keyword may still match, or the UI-derived default applies.
            if (name.Contains(keyword) && TryParse(member, out var theme))
            {
                return theme;
            }
        }

        // Unrecognised names land here, the same as the follow-UI case.
        return ThemeManager.IsLightTheme(uiThemeName) ? ThemeName.LightPlus : ThemeName.DarkPlus;
    }

    /// <summary>Whether the resolved editor theme is a light theme (so callers can match surrounding chrome).</summary>
    public static bool IsLight(string? editorThemeChoice, string uiThemeName)
    {
        // These branches mirror Resolve: the same sentinel test, keyword order and fallback. Keep
        // the two methods in step.
        if (string.IsNullOrWhiteSpace(editorThemeChoice) || editorThemeChoice == FollowUi)
        {
            return ThemeManager.IsLightTheme(uiThemeName);
        }

        var name = editorThemeChoice.Trim().ToLowerInvariant();
        // Only the keyword is checked here, not whether the member parses. The answer comes from
        // the table's IsLight flag.
        foreach (var (keyword, _, isLight) in KnownThemes)
        {
            if (name.Contains(keyword))
            {
                return isLight;
            }
        }

        return ThemeManager.IsLightTheme(uiThemeName);
    }

    /// <summary>
    /// This tries the member name as given, then with hyphens removed, then with hyphens turned
    /// into underscores. For example, "Solarized-dark" is tried as "Solarized-dark", then
    /// "Solarizeddark", then "Solarized_dark", all case-insensitively.
    /// </summary>
    private static bool TryParse(string name, out ThemeName theme)
    {
        if (System.Enum.TryParse(name, ignoreCase: true, out theme)) return true;
        if (System.Enum.TryParse(name.Replace("-", string.Empty), ignoreCase: true, out theme)) return true;
        if (System.Enum.TryParse(name.Replace("-", "_"), ignoreCase: true, out theme)) return true;
        // On failure the out value is set to DarkPlus, but callers only use it when this returns
        // true.
        theme = ThemeName.DarkPlus;
        return false;
    }

    // Maps a friendly theme-name fragment to its TextMateSharp member name and whether it's a light theme.
    private static readonly (string Keyword, string Member, bool IsLight)[] KnownThemes =
    [
        ("monokai", "Monokai", false),
        ("solarized (dark)", "Solarized-dark", false),
        ("solarized (light)", "Solarized-light", true),
        ("dracula", "Dracula", false),
        ("nord", "Nord", false),
        ("github dark", "DarkPlus", false),
        ("github light", "LightPlus", true),
        ("one dark", "DarkPlus", false),
        ("tokyo night", "DarkPlus", false),
        ("high contrast", "HighContrast", false),
        ("dark+", "DarkPlus", false),
        ("light+", "LightPlus", true)
    ];
}
