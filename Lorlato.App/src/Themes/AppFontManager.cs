using Avalonia;
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorlato.App.Themes;

/// <summary>The app's bundled UI and code fonts (feature 20). The variable Inter covers the body; Monaspace Neon
/// is the code default. Swapping a font writes the shared <c>LorlatoFont</c> / <c>LorlatoCodeFont</c> resources.</summary>
public static class AppFontManager
{
    /// <summary>
    /// Order matters: index 0 is the fallback that UiFontFamily uses for an unknown name. Each
    /// family string is a comma-separated fallback chain, so a missing font degrades to the next
    /// entry.
    /// </summary>
    public static readonly FontOption[] AvailableUiFonts =
    [
        new("Inter", "Inter, Inter Variable, Segoe UI Variable Text, Segoe UI, system-ui, sans-serif"),
        new("Public Sans", "Public Sans, Segoe UI Variable Text, Segoe UI, system-ui, sans-serif"),
        new("Geist", "Geist, Geist Sans, Segoe UI Variable Text, Segoe UI, system-ui, sans-serif"),
        new("System (Segoe UI)", "Segoe UI Variable Text, Segoe UI, system-ui, sans-serif")
    ];

    /// <summary>
    /// Index 0 is the fallback that CodeFontFamily uses for an unknown name, so keep the default
    /// code font first.
    /// </summary>
    public static readonly CodeFontOption[] AvailableCodeFonts =
    [
        new("Monaspace Neon", "Monaspace Neon, Monaspace, Cascadia Code, JetBrains Mono, Consolas, monospace"),
        new("Cascadia Code", "Cascadia Code, JetBrains Mono, Consolas, monospace"),
        new("Geist Mono", "Geist Mono, Cascadia Code, JetBrains Mono, Consolas, monospace"),
        new("JetBrains Mono", "JetBrains Mono, Cascadia Code, Consolas, monospace")
    ];

    public static string DefaultUiFontName { get; } = "Inter";
    public static string DefaultCodeFontName { get; } = "Monaspace Neon";

    /// <summary>
    /// This builds a new list on every access. Cache it if a hot path reads it.
    /// </summary>
    public static IReadOnlyList<string> UiFontNames =>
        AvailableUiFonts.Select(f => f.Name).ToList();

    public static IReadOnlyList<string> CodeFontNames =>
        AvailableCodeFonts.Select(f => f.Name).ToList();

    /// <summary>
    /// These are structs, so FirstOrDefault on no match returns default with a null FontFamily. The
    /// lookups rely on that null to reach their ?? fallback.
    /// </summary>
    public readonly record struct FontOption(string Name, string FontFamily);
    public readonly record struct CodeFontOption(string Name, string FontFamily);

    /// <summary>Resolves a UI font name to its font-family string; falls back to Inter.</summary>
    public static string UiFontFamily(string name)
        => AvailableUiFonts.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)).FontFamily
           ?? AvailableUiFonts[0].FontFamily;

    /// <summary>Resolves a code font name to its font-family string; falls back to Monaspace Neon.</summary>
    public static string CodeFontFamily(string name)
        => AvailableCodeFonts.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)).FontFamily
           ?? AvailableCodeFonts[0].FontFamily;

    /// <summary>Applies the chosen fonts to the live <c>LorlatoFont</c> / <c>LorlatoCodeFont</c> resources. DynamicResource
    /// bindings re-resolve, so existing UI follows immediately.</summary>
    public static void Apply(string uiFontName, string codeFontName)
    {
        // Outside a running Avalonia application there is nothing to write to, so the call does
        // nothing.
        var resources = Avalonia.Application.Current?.Resources;
        if (resources is null) return;
        // The font is stored under a fixed key that the XAML looks up by name. Renaming the key
        // silently leaves controls on their old font.
        resources["LorlatoFont"] = new FontFamily(UiFontFamily(uiFontName));
        resources["LorlatoCodeFont"] = new FontFamily(CodeFontFamily(codeFontName));
    }
}
