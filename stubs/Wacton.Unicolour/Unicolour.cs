// Stand-in for the Wacton.Unicolour colour library, which the package registry here does not
// serve. It holds only what Lorlato.Core's PaletteGenerator calls: hex parsing and formatting,
// HSL <-> sRGB, and mixing through OKLab.
using System.Globalization;

namespace Wacton.Unicolour;

public enum ColourSpace
{
    Rgb,
    Hsl,
    Oklab,
}

public sealed class Unicolour
{
    private readonly double r, g, b;

    public Unicolour(string hex)
    {
        var text = hex.Trim().TrimStart('#');
        if (text.Length == 3)
        {
            text = string.Concat(text.Select(c => new string(c, 2)));
        }

        // Only 3- or 6-digit hex is read here, so a hex with an alpha pair (#RRGGBBAA) throws in
        // this stub, unlike Unicolour, which takes it as alpha.
        if (text.Length != 6 || !int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
        {
            throw new ArgumentException($"Not a hex colour: {hex}", nameof(hex));
        }

        r = ((value >> 16) & 0xFF) / 255.0;
        g = ((value >> 8) & 0xFF) / 255.0;
        b = (value & 0xFF) / 255.0;
    }

    public Unicolour(ColourSpace space, (double First, double Second, double Third) tuple)
    {
        (r, g, b) = space switch
        {
            ColourSpace.Hsl => FromHsl(tuple.First, tuple.Second, tuple.Third),
            ColourSpace.Oklab => FromOklab(tuple.First, tuple.Second, tuple.Third),
            _ => tuple,
        };
    }

    /// <summary>sRGB channels, 0 to 1.</summary>
    public (double R, double G, double B) Rgb => (r, g, b);

    /// <summary>Hue in degrees, saturation and lightness 0 to 1.</summary>
    public (double H, double S, double L) Hsl
    {
        get
        {
            double cr = Clamp(r), cg = Clamp(g), cb = Clamp(b);
            var max = Math.Max(cr, Math.Max(cg, cb));
            var min = Math.Min(cr, Math.Min(cg, cb));
            var l = (max + min) / 2;
            var d = max - min;
            if (d < 1e-12)
            {
                return (0, 0, l);
            }

            var s = d / (1 - Math.Abs(2 * l - 1));
            double h;
            if (max == cr) h = 60 * (((cg - cb) / d) % 6);
            else if (max == cg) h = 60 * ((cb - cr) / d + 2);
            else h = 60 * ((cr - cg) / d + 4);
            if (h < 0) h += 360;
            return (h, s, l);
        }
    }

    public string Hex =>
        "#" + string.Concat(new[] { r, g, b }.Select(c => ((int)Math.Round(Clamp(c) * 255)).ToString("X2", CultureInfo.InvariantCulture)));

    /// <summary>Interpolates towards other in the given space; 0 keeps this colour, 1 gives other.</summary>
    public Unicolour Mix(Unicolour other, ColourSpace space, double amount)
    {
        if (space == ColourSpace.Oklab)
        {
            var a = ToOklab();
            var o = other.ToOklab();
            return new Unicolour(ColourSpace.Oklab, (Lerp(a.L, o.L, amount), Lerp(a.A, o.A, amount), Lerp(a.B, o.B, amount)));
        }

        // Every space but Oklab falls back to plain sRGB interpolation here, so mixing in Hsl
        // takes no hue path, unlike Unicolour, which interpolates in the space it is given.
        return new Unicolour(ColourSpace.Rgb, (Lerp(r, other.r, amount), Lerp(g, other.g, amount), Lerp(b, other.b, amount)));
    }

    private (double L, double A, double B) ToOklab()
    {
        double lr = ToLinear(r), lg = ToLinear(g), lb = ToLinear(b);
        var l = Math.Cbrt(0.4122214708 * lr + 0.5363325363 * lg + 0.0514459929 * lb);
        var m = Math.Cbrt(0.2119034982 * lr + 0.6806995451 * lg + 0.1073969566 * lb);
        var s = Math.Cbrt(0.0883024619 * lr + 0.2817188376 * lg + 0.6299787005 * lb);
        return (
            0.2104542553 * l + 0.7936177850 * m - 0.0040720468 * s,
            1.9779984951 * l - 2.4285922050 * m + 0.4505937099 * s,
            0.0259040371 * l + 0.7827717662 * m - 0.8086757660 * s);
    }

    private static (double, double, double) FromOklab(double lightness, double a, double bb)
    {
        var l = Math.Pow(lightness + 0.3963377774 * a + 0.2158037573 * bb, 3);
        var m = Math.Pow(lightness - 0.1055613458 * a - 0.0638541728 * bb, 3);
        var s = Math.Pow(lightness - 0.0894841775 * a - 1.2914855480 * bb, 3);
        return (
            FromLinear(4.0767416621 * l - 3.3077115913 * m + 0.2309699292 * s),
            FromLinear(-1.2684380046 * l + 2.6097574011 * m - 0.3413193965 * s),
            FromLinear(-0.0041960863 * l - 0.7034186147 * m + 1.7076147010 * s));
    }

    private static (double, double, double) FromHsl(double h, double s, double l)
    {
        h = ((h % 360) + 360) % 360;
        var c = (1 - Math.Abs(2 * l - 1)) * s;
        var x = c * (1 - Math.Abs((h / 60) % 2 - 1));
        var m = l - c / 2;
        var (r1, g1, b1) = (int)(h / 60) switch
        {
            0 => (c, x, 0.0),
            1 => (x, c, 0.0),
            2 => (0.0, c, x),
            3 => (0.0, x, c),
            4 => (x, 0.0, c),
            _ => (c, 0.0, x),
        };
        return (r1 + m, g1 + m, b1 + m);
    }

    private static double ToLinear(double c) => c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);

    private static double FromLinear(double c) => c <= 0.0031308 ? 12.92 * c : 1.055 * Math.Pow(Math.Max(c, 0), 1 / 2.4) - 0.055;

    private static double Lerp(double a, double b, double t) => a + (b - a) * t;

    private static double Clamp(double c) => Math.Min(1, Math.Max(0, c));
}
