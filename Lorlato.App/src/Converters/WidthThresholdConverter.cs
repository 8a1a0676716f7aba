using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Lorlato.Core.Models;

namespace Lorlato.App.Converters;

/// <summary>
/// Converts bottom panel width to a selected provider name for display in the split combined chip.
/// Micro (&lt;80px) → selected provider display name
/// Normal (≥80px) → "Lorlato + {provider}"
/// </summary>
public class WidthThresholdConverter : IValueConverter
{
    // Read from _provider.Provider at conversion time so the chip text stays
    // live when the user switches provider in the settings page.
    // Kept as a fallback for code paths that still construct without a lambda.
    public WidthThresholdConverter()
    {
        ProviderDisplayNameGetter = () => "Disconnected";
    }

    public WidthThresholdConverter(Func<string?> providerDisplayName)
    {
        ProviderDisplayNameGetter = providerDisplayName;
    }

    private Func<string?> ProviderDisplayNameGetter { get; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The getter runs on every conversion, so the label follows provider changes without
        // rebuilding the converter; a null name falls back to "Disconnected".
        string provider = ProviderDisplayNameGetter() ?? "Disconnected";

        // A null or non-double width, such as before first layout, yields the full label.
        if (value is not double width)
        {
            return $"Lorlato + {provider}";
        }

        const double splitThreshold = 80.0;

        // Widths below 80 show only the provider name; exactly 80 already shows the combined
        // "Lorlato + provider" text.
        return width < splitThreshold
            ? provider
            : $"Lorlato + {provider}";
    }

    /// <summary>
    /// One-way only: returning DoNothing leaves the source untouched instead of raising a
    /// conversion error.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        return BindingOperations.DoNothing;
    }
}
