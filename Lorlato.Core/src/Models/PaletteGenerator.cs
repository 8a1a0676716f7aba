using Wacton.Unicolour;

namespace Lorlato.Core.Models;

/// <summary>
/// Derives a ready-to-use palette from one seed colour with Unicolour. Blending is done in OKLAB, so equal steps
/// look like equal amounts of change.
/// </summary>
public static class PaletteGenerator
{
    /// <summary>Derive a palette of <paramref name="kind"/> from the seed colour. Returns a single neutral "none" entry for an unusable seed.</summary>
    public static IReadOnlyList<PaletteColour> Generate(string seedHex, PaletteKind kind)
    {
        var seed = Normalise(seedHex);
        if (seed.Length == 0) return EmptyPalette();
        var unicolour = new Unicolour(seed);
        return kind switch
        {
            PaletteKind.Monochromatic => Ramp(unicolour, "base"),
            PaletteKind.Tints         => BlendRamp(unicolour, towardWhite: true, "tint"),
            PaletteKind.Shades        => BlendRamp(unicolour, towardWhite: false, "shade"),
            PaletteKind.Analogous     => HuePalette(unicolour, "analogous", -30, +30),
            PaletteKind.Complementary => HuePalette(unicolour, "complement", 180),
            PaletteKind.Triadic       => HuePalette(unicolour, "triad", 120, 240),
            _                         => EmptyPalette()
        };
    }

    /// <summary>Mix two colours. <paramref name="amount"/> is 0–1, weighted toward the first colour at 0.</summary>
    public static string Blend(string firstHex, string secondHex, double amount)
    {
        var first = Normalise(firstHex);
        var second = Normalise(secondHex);
        if (first.Length == 0) return second.Length > 0 ? second : "#000000";
        if (second.Length == 0) return first;
        amount = Math.Clamp(amount, 0, 1);
        return new Unicolour(first).Mix(new Unicolour(second), ColourSpace.Oklab, amount).Hex;
    }

    /// <summary>
    /// The colour as sRGB bytes, or <c>null</c> when it isn't a colour.
    /// </summary>
    public static (byte R, byte G, byte B)? TryParse(string hex)
    {
        var normalised = Normalise(hex);
        if (normalised.Length == 0) return null;
        try
        {
            var colour = new Unicolour(normalised);
            return ((byte)Math.Round(colour.Rgb.R * 255), (byte)Math.Round(colour.Rgb.G * 255), (byte)Math.Round(colour.Rgb.B * 255));
        }
        catch (Exception) { return null; }
    }

    private static IReadOnlyList<PaletteColour> Ramp(Unicolour seed, string role)
    {
        var (hue, chroma, lightness) = (seed.Hsl.H, Math.Clamp(seed.Hsl.S, 0.35, 0.85), Math.Clamp(seed.Hsl.L, 0.15, 0.85));
        // Five key lightnesses, brightest to darkest, keeping the seed's hue and saturation.
        var lightnesses = new[]
        {
            Math.Clamp(lightness + 0.40, 0.05, 0.95),
            Math.Clamp(lightness + 0.20, 0.05, 0.95),
            lightness,
            Math.Clamp(lightness - 0.22, 0.05, 0.95),
            Math.Clamp(lightness - 0.40, 0.05, 0.95)
        };
        var palette = new List<PaletteColour>();
        for (var i = 0; i < lightnesses.Length; i++)
        {
            var colour = new Unicolour(ColourSpace.Hsl, (hue, chroma, lightnesses[i]));
            palette.Add(new PaletteColour { Hex = colour.Hex, Role = i == 2 ? role : $"{role}-{i + 1}" });
        }
        palette[2].Hex = seed.Hex; // The seed itself is the core entry, not a re-derived approximation.
        return palette;
    }

    private static IReadOnlyList<PaletteColour> HuePalette(Unicolour seed, string role, params double[] offsets)
    {
        var (hue, chroma, lightness) = (seed.Hsl.H, Math.Clamp(seed.Hsl.S, 0.3, 0.9), Math.Clamp(seed.Hsl.L, 0.25, 0.75));
        var palette = new List<PaletteColour> { new() { Hex = seed.Hex, Role = role } };
        foreach (var offset in offsets)
        {
            var shifted = (hue + offset + 360) % 360;
            var colour = new Unicolour(ColourSpace.Hsl, (shifted, chroma, lightness));
            palette.Add(new PaletteColour { Hex = colour.Hex, Role = $"hue{(int)offset}" });
        }
        return palette;
    }

    private static IReadOnlyList<PaletteColour> BlendRamp(Unicolour seed, bool towardWhite, string role)
    {
        var amounts = new[] { 0.2, 0.4, 0.6, 0.8, 0.95 };
        var target = towardWhite ? new Unicolour("#FFFFFF") : new Unicolour("#000000");
        return amounts.Select((amount, i) => new PaletteColour
        {
            Hex = seed.Mix(target, ColourSpace.Oklab, amount).Hex,
            Role = $"{role}-{i + 1}"
        }).ToList();
    }

    private static IReadOnlyList<PaletteColour> EmptyPalette() =>
        new List<PaletteColour> { new PaletteColour { Hex = "#888888", Role = "none" } };

    private static string Normalise(string? hex)
    {
        if (string.IsNullOrWhiteSpace(hex)) return string.Empty;
        var trimmed = hex.Trim();
        if (trimmed.StartsWith('#')) trimmed = trimmed[1..];
        if (trimmed.Length == 3) trimmed = string.Concat(trimmed.Select(c => new string(c, 2)));
        if (trimmed.Length != 6 || !trimmed.All(Uri.IsHexDigit)) return string.Empty;
        return "#" + trimmed.ToUpperInvariant();
    }
}
