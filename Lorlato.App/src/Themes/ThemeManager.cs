using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Media;

namespace Lorlato.App.Themes;

/// <summary>
/// Swaps Lorlato's theme at runtime. Each theme lives in its own ResourceDictionary under
/// Lorlato.App/Themes/*.axaml. Switching a theme is just replacing the first merged dictionary entry -
/// DynamicResource bindings re-resolve and the UI updates immediately.
/// </summary>
public static class ThemeManager
{
    public const string CherryDark = "Cherry Dark";
    public const string ObsidianDark = "Obsidian Dark";
    public const string DeepOcean = "Deep Ocean";
    public const string Nord = "Nord";
    public const string Dracula = "Dracula";
    public const string OneDark = "One Dark";
    public const string TokyoNight = "Tokyo Night";
    public const string CatppuccinMocha = "Catppuccin Mocha";
    public const string GitHubDark = "GitHub Dark";
    public const string HighContrastDark = "High Contrast Dark";
    public const string CherryLight = "Cherry Light";
    public const string SolarizedLight = "Solarized Light";

    // The Amethyst family (2026-06-20) - distinct-hue dark + light themes.
    public const string Amethyst = "Amethyst";
    public const string Moss = "Moss";
    public const string Spot = "Spot";
    public const string Cobalt = "Cobalt";
    public const string Ember = "Ember";
    public const string Slate = "Slate";
    public const string Nebula = "Nebula";
    public const string Forest = "Forest";
    public const string Midnight = "Midnight";
    public const string Iris = "Iris";
    public const string Parchment = "Parchment";
    public const string Daylight = "Daylight";
    public const string Mint = "Mint";

    // Second batch - signature / atmospheric themes (2026-06-21).
    public const string Cyber = "Cyber";
    public const string Terminal = "Terminal";
    public const string Molten = "Molten";
    public const string Arctic = "Arctic";
    public const string Plum = "Plum";
    public const string Basalt = "Basalt";
    public const string Photon = "Photon";
    public const string Porcelain = "Porcelain";
    public const string Saffron = "Saffron";
    public const string Iceberg = "Iceberg";

    /// <summary>
    /// This must name an entry in AvailableThemes. FileFor also falls back to Amethyst's file for
    /// unknown names.
    /// </summary>
    public const string DefaultTheme = Amethyst;

    /// <summary>The available themes, in the order shown in the configuration screen's Theme dropdown.</summary>
    public static readonly string[] AvailableThemes =
    [
        // Amethyst family (2026-06-20) - dark, light, then distinct-hue accents.
        Amethyst,
        Moss,
        Spot,
        Cobalt,
        Ember,
        Slate,
        Nebula,
        Forest,
        Midnight,
        Iris,
        Parchment,
        Daylight,
        Mint,
        // Second batch - signature / atmospheric themes (2026-06-21).
        Cyber,
        Terminal,
        Molten,
        Arctic,
        Plum,
        Basalt,
        Photon,
        Porcelain,
        Saffron,
        Iceberg,
        // Pre-existing themes.
        CherryDark,
        ObsidianDark,
        DeepOcean,
        Nord,
        Dracula,
        OneDark,
        TokyoNight,
        CatppuccinMocha,
        GitHubDark,
        HighContrastDark,
        CherryLight,
        SolarizedLight
    ];

    /// <summary>Themes that render on a light background, so callers can pick matching chrome.</summary>
    public static readonly IReadOnlySet<string> LightThemes = new HashSet<string>
    {
        // The Amethyst light family first, then the pre-existing light themes.
        Iris, Parchment, Daylight, Mint,
        // Second batch light themes.
        Porcelain, Saffron, Iceberg,
        CherryLight, SolarizedLight
    };

    /// <summary>True when the named theme is one of the LightThemes set.</summary>
    public static bool IsLightTheme(string themeName) => LightThemes.Contains(themeName);

    /// <summary>Swaps the active theme. Call on the UI thread.</summary>
    public static void ApplyTheme(string themeName)
    {
        // Without an application there is no resource tree to swap into, so the call is a no-op.
        var app = global::Avalonia.Application.Current;
        if (app is null)
        {
            return;
        }

        // Imported VS Code themes resolve colours from the file itself rather than an .axaml in the assembly.
        if (_importedThemes.TryGetValue(themeName, out var imported))
        {
            // Imported themes are checked before built-in names, so registering an import under a
            // built-in name shadows that built-in theme.
            ApplyImportedTheme(imported);
            return;
        }

        // An unknown name resolves to the fallback file in FileFor, so this still loads a theme
        // rather than failing.
        var relative = FileFor(themeName);
        try
        {
            // The App.axaml base URI anchors relative lookups. Source is absolute here.
            var replacement = new ResourceInclude(new Uri("avares://Lorlato.App/App.axaml"))
            {
                Source = new Uri(relative)
            };

            // Replace the first merged dictionary, or add it when there is none yet.
            var mergedDictionaries = app.Resources.MergedDictionaries;
            // Slot 0 of MergedDictionaries is reserved for the theme. Anything else merged at
            // index 0 would be overwritten on the next switch.
            if (mergedDictionaries.Count > 0)
            {
                mergedDictionaries[0] = replacement;
            }
            else
            {
                mergedDictionaries.Add(replacement);
            }
        }
        catch
        {
            // If the resource URI doesn't resolve, the current theme stays.
        }
    }

    /// <summary>
    /// Names without a case here use the Amethyst file. A new theme needs an entry both here and in
    /// AvailableThemes.
    /// </summary>
    public static string FileFor(string themeName) => themeName switch
    {
        Amethyst => "avares://Lorlato.App/Themes/Amethyst.axaml",
        Moss => "avares://Lorlato.App/Themes/Moss.axaml",
        Spot => "avares://Lorlato.App/Themes/Spot.axaml",
        Cobalt => "avares://Lorlato.App/Themes/Cobalt.axaml",
        Ember => "avares://Lorlato.App/Themes/Ember.axaml",
        Slate => "avares://Lorlato.App/Themes/Slate.axaml",
        Nebula => "avares://Lorlato.App/Themes/Nebula.axaml",
        Forest => "avares://Lorlato.App/Themes/Forest.axaml",
        Midnight => "avares://Lorlato.App/Themes/Midnight.axaml",
        Iris => "avares://Lorlato.App/Themes/Iris.axaml",
        Parchment => "avares://Lorlato.App/Themes/Parchment.axaml",
        Daylight => "avares://Lorlato.App/Themes/Daylight.axaml",
        Mint => "avares://Lorlato.App/Themes/Mint.axaml",
        Cyber => "avares://Lorlato.App/Themes/Cyber.axaml",
        Terminal => "avares://Lorlato.App/Themes/Terminal.axaml",
        Molten => "avares://Lorlato.App/Themes/Molten.axaml",
        Arctic => "avares://Lorlato.App/Themes/Arctic.axaml",
        Plum => "avares://Lorlato.App/Themes/Plum.axaml",
        Basalt => "avares://Lorlato.App/Themes/Basalt.axaml",
        Photon => "avares://Lorlato.App/Themes/Photon.axaml",
        Porcelain => "avares://Lorlato.App/Themes/Porcelain.axaml",
        Saffron => "avares://Lorlato.App/Themes/Saffron.axaml",
        Iceberg => "avares://Lorlato.App/Themes/Iceberg.axaml",
        CherryDark => "avares://Lorlato.App/Themes/CherryDark.axaml",
        ObsidianDark => "avares://Lorlato.App/Themes/ObsidianDark.axaml",
        DeepOcean => "avares://Lorlato.App/Themes/DeepOcean.axaml",
        Nord => "avares://Lorlato.App/Themes/Nord.axaml",
        Dracula => "avares://Lorlato.App/Themes/Dracula.axaml",
        OneDark => "avares://Lorlato.App/Themes/OneDark.axaml",
        TokyoNight => "avares://Lorlato.App/Themes/TokyoNight.axaml",
        CatppuccinMocha => "avares://Lorlato.App/Themes/CatppuccinMocha.axaml",
        GitHubDark => "avares://Lorlato.App/Themes/GitHubDark.axaml",
        HighContrastDark => "avares://Lorlato.App/Themes/HighContrastDark.axaml",
        CherryLight => "avares://Lorlato.App/Themes/CherryLight.axaml",
        SolarizedLight => "avares://Lorlato.App/Themes/SolarizedLight.axaml",
        _ => "avares://Lorlato.App/Themes/Amethyst.axaml"
    };

    /// <summary>One-line identity for a theme - what it is, for the browser.</summary>
    public static string DescribeTheme(string themeName) => themeName switch
    {
        Amethyst => "Violet with vibrant teal-green accents. The most saturated dark theme - the default.",
        Moss => "Muted charcoal-purple with forest-green accents. Low saturation, easy on the eye for long sessions.",
        Spot => "Deep indigo with pale lavender text and a seafoam accent. Strong contrast between chrome and highlights.",
        Cobalt => "Vibrant blue with deep green accents. A cool, clean dark theme with a strong blue.",
        Ember => "Warm charcoal with an amber accent. The warm counterpart to Moss's cool greens.",
        Slate => "Near-neutral grey with a single blue accent. For when coloured chrome is a distraction.",
        Nebula => "Deep space blue-violet with a bright magenta accent. Matches the Nebula Sound System look.",
        Forest => "Deep green with a leaf accent. A calm, natural dark theme.",
        Midnight => "Near-black with a vivid cyan accent. Maximum contrast, minimum glow.",
        Iris => "A light theme: indigo and forest green on near-white surfaces. The calm daylight option.",
        Parchment => "Warm off-white with a burnt-orange accent. The daylight counterpart to Ember.",
        Daylight => "A clean, neutral light theme with a strong blue accent. The conventional daylight look.",
        Mint => "Very light cool green-white with a deep teal accent. Easy on the eyes in a bright room.",
        Cyber => "Synthwave neon: magenta and cyan on a deep purple-black. Loud and unmistakable.",
        Terminal => "Phosphor green on true black. The classic CRT look, minimal and high-contrast.",
        Molten => "Lava orange-red on near-black with warm greys. Intense and energetic.",
        Arctic => "Icy frost blues on deep navy. Cool, clean and spacious.",
        Plum => "Rich plum with a rose-pink accent. Warm purple, distinct from Amethyst's teal.",
        Basalt => "Warm stone grey with a sage accent. Earthy and calm, the warm neutral.",
        Photon => "True OLED black with a single electric-blue accent. Absolute minimum glow.",
        Porcelain => "Pure white with an indigo accent. Minimal, airy and precise.",
        Saffron => "Warm cream with a saffron-amber accent. Sunny and warm, distinct from Parchment.",
        Iceberg => "Cool bright grey-blue with a deep-sky accent. The light counterpart to Arctic.",
        CherryDark => "The original Lorlato dark theme.",
        CherryLight => "The original Lorlato light theme.",
        _ => string.Empty
    };

    /// <summary>Swatch colours for the theme browser thumbnails: the theme's background and its accent.</summary>
    public static (global::Avalonia.Media.IBrush Background, global::Avalonia.Media.IBrush Accent) ReadSwatch(string themeName)
    {
        // These neutral brushes are used when the theme file can't be loaded or lacks a key, so
        // the browser thumbnail never comes back empty.
        var fallback = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Color.Parse(IsLightTheme(themeName) ? "#F0F0F0" : "#202020"));
        var accent = new global::Avalonia.Media.SolidColorBrush(global::Avalonia.Media.Color.Parse("#808080"));
        try
        {
            // This loads the theme dictionary separately, without touching the app's merged
            // dictionaries. Each call parses the file again.
            var include = new ResourceInclude(new Uri("avares://Lorlato.App/App.axaml")) { Source = new Uri(FileFor(themeName)) };
            var resources = include.Loaded;
            // The swatch uses LorlatoBgDeep and LorlatoCyan. A theme missing either key shows the grey
            // fallback for that half.
            var background = resources.TryGetResource("LorlatoBgDeep", null, out var b) && b is global::Avalonia.Media.IBrush bb ? bb : fallback;
            var accentBrush = resources.TryGetResource("LorlatoCyan", null, out var f) && f is global::Avalonia.Media.IBrush ff ? ff : accent;
            return (background, accentBrush);
        }
        catch
        {
            return (fallback, accent);
        }
    }

    // ----- Imported VS Code themes (feature 55) -----------------------------------------------------------------
    // Themes imported from VS Code have no .axaml in the assembly - their colour slots are read from the file and
    // applied as a plain resource dictionary in place of themes/<Name>.axaml.
    private static readonly Dictionary<string, Dictionary<string, string>> _importedThemes = new();

    /// <summary>Registers an imported VS Code theme's colour slots (slot key → colour string) so Apply can resolve it.</summary>
    public static void RegisterImportedTheme(string themeName, Dictionary<string, string> slots)
    {
        // Blank names and empty slot maps are ignored, so a failed import never registers a theme
        // that would apply nothing.
        if (string.IsNullOrWhiteSpace(themeName) || slots.Count == 0)
        {
            return;
        }

        // A repeat registration replaces the earlier one. The dictionary is stored by reference,
        // so later changes to it by the caller show on the next apply.
        _importedThemes[themeName] = slots;
    }

    /// <summary>True when the named theme is an imported VS Code theme (registered via RegisterImportedTheme).</summary>
    public static bool IsImportedTheme(string themeName) => _importedThemes.ContainsKey(themeName);

    // Builds a plain resource dictionary from the slot values that parse as colours and swaps it in like any
    // other theme.
    private static void ApplyImportedTheme(Dictionary<string, string> slots)
    {
        try
        {
            var dictionary = new ResourceDictionary();
            // Values that don't parse as colours are skipped. Any key they would have defined
            // keeps resolving from lower dictionaries, or not at all.
            foreach (var (key, value) in slots)
            {
                if (Avalonia.Media.Color.TryParse(value, out var color))
                {
                    dictionary[key] = new global::Avalonia.Media.SolidColorBrush(color);
                }
            }

            // The dictionary is built before this check, so a missing application only discards
            // the work.
            var app = global::Avalonia.Application.Current;
            if (app is null)
            {
                return;
            }

            var mergedDictionaries = app.Resources.MergedDictionaries;
            if (mergedDictionaries.Count > 0)
            {
                // This uses the same slot-0 rule as the .axaml path, so switching between imported
                // and built-in themes replaces one with the other cleanly.
                mergedDictionaries[0] = dictionary;
            }
            else
            {
                mergedDictionaries.Add(dictionary);
            }
        }
        catch
        {
            // Fail soft, same as the .axaml path - applying nothing keeps the current theme.
        }
    }
}
