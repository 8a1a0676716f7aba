using System.Collections.ObjectModel;

namespace Lorlato.Core.Models;

/// <summary>
/// View-model state for the contextual palette panel — opens beside the inspector when a colour
/// descriptor is clicked, shows the generated palette, blend tool, and contrast/accessibility.
/// <para>
/// What: state only (IsOpen, seed, generated chips, blend result). Generation itself is the
/// <see cref="PaletteGenerator"/> job; this is the layout-agnostic record the right panel binds to.
/// </para>
/// <para>How: deterministic, no IO. <see cref="Open"/> seeds the panel and computes the palette;
/// <see cref="Refresh"/> recomputes it for a new seed and also writes the blend output.</para>
/// </summary>
public sealed class DesignPalettePanel
{
    /// <summary>Generated colours in display order.</summary>
    public ObservableCollection<PaletteColour> Colours { get; } = new();

    /// <summary>True when the panel is showing.</summary>
    public bool IsOpen { get; private set; }

    /// <summary>The seed the current palette was generated from, or null when closed.</summary>
    public string? SeedHex { get; private set; }

    /// <summary>Active generation kind, e.g. "Monochromatic". Two-way bound by the picker.</summary>
    public string Kind { get; set; } = nameof(PaletteKind.Monochromatic);

    /// <summary>Blend target hex e.g. "#FFFFFF". Two-way bound by the blend input.</summary>
    public string BlendTarget { get; set; } = "#FFFFFF";

    /// <summary>Blend amount 0–1 (0 = seed, 1 = target). Two-way bound by 0–1 slider.</summary>
    public double BlendAmount { get; set; } = 0.5;

    /// <summary>The last blend result hex, or an empty string when no blend has run.</summary>
    public string BlendResult { get; private set; } = string.Empty;

    /// <summary>
    /// Opens the panel anchored to <paramref name="seedHex"/> and computes the palette
    /// immediately, so the caller can flip a layout switch and find the chips already there.
    /// Ignores non-colour-shaped strings.
    /// </summary>
    public void Open(string seedHex)
    {
        // The seed is validated before any state changes. An invalid seed leaves an already-open
        // panel, its seed and its chips as they were.
        if (PaletteGenerator.TryParse(seedHex) is null) return;
        IsOpen = true;
        // The seed is kept exactly as passed in, not normalised.
        SeedHex = seedHex;
        Refresh(seedHex);
    }

    /// <summary>Closes the panel and clears every generated colour and blend.</summary>
    public void Close()
    {
        IsOpen = false;
        SeedHex = null;
        Colours.Clear();
        BlendResult = string.Empty;
    }

    /// <summary>
    /// Recomputes <see cref="Colours"/> for the current (or supplied) seed using the active
    /// <see cref="Kind"/>. No-op when nothing has been opened yet (no seed to mix into).
    /// </summary>
    public void Refresh(string seedHex)
    {
        // A blank argument reuses the stored seed, so Refresh("") after a Kind or blend change
        // regenerates from the same seed. A non-blank argument is used but not stored in SeedHex.
        if (string.IsNullOrWhiteSpace(seedHex))
            seedHex = SeedHex;
        // When the panel is closed, SeedHex is null, so this returns without touching Colours.
        if (string.IsNullOrWhiteSpace(seedHex)) return;

        // The collection is cleared and refilled rather than replaced, so anything bound to this
        // instance keeps working.
        Colours.Clear();
        foreach (var colour in PaletteGenerator.Generate(seedHex, KindFor(Kind)))
            Colours.Add(colour);

        // The blend is recomputed on every refresh, even when only Kind changed. BlendAmount is
        // passed through without clamping here.
        BlendResult = PaletteGenerator.Blend(seedHex, BlendTarget, BlendAmount);
    }

    /// <summary>Generation kinds the picker offers, in display order.</summary>
    public static IReadOnlyList<string> Kinds => Enum.GetNames<PaletteKind>();

    /// <summary>Chip lookup by role or hex.</summary>
    public PaletteColour? Find(string roleOrHex)
    {
        // Role is compared case-sensitively and Hex case-insensitively. The first match in display
        // order wins.
        return Colours.FirstOrDefault(
            c => c.Role == roleOrHex || string.Equals(c.Hex, roleOrHex, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// An unknown or mistyped Kind falls back to Monochromatic instead of throwing. Enum.TryParse
    /// also accepts numeric strings.
    /// </summary>
    private static PaletteKind KindFor(string kind)
        => Enum.TryParse<PaletteKind>(kind, ignoreCase: true, out var parsed)
            ? parsed
            : PaletteKind.Monochromatic;
}
