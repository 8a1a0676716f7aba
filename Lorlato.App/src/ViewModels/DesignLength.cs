namespace Lorlato.App.ViewModels;

/// <summary>
/// Parses a CSS/XAML numeric length.
/// </summary>
public static class DesignLength
{
    /// <summary>
    /// Parses a CSS/XAML numeric length, tolerating a trailing "px". Returns
    /// <paramref name="fallback"/> when the value is absent or malformed, so
    /// a partially typed Inspector field never raises.
    /// </summary>
    public static double Read(string? raw, double fallback)
    {
        if (string.IsNullOrWhiteSpace(raw))
        {
            return fallback;
        }

        var text = raw.Trim();
        // The unit check ignores case, so "12PX" reads as 12; a space before the unit is trimmed
        // too, so "12 px" also reads as 12.
        if (text.EndsWith("px", StringComparison.OrdinalIgnoreCase))
        {
            text = text[..^2].Trim();
        }

        // Invariant culture means "1.5" is always one and a half; "1,5" fails and returns the
        // fallback.
        return double.TryParse(text, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var value)
            ? value
            : fallback;
    }
}
