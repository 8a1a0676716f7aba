using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Lorlato.App.Converters;

/// <summary>
/// One-way width → bool converter: returns <c>true</c> when the bound width
/// value is greater than or equal to the parameter threshold, otherwise
/// <c>false</c>. A missing or non-positive width yields <c>true</c>.
///
/// Usage in XAML:
///   <![CDATA[<Border IsVisible="{Binding $parent[Window].Bounds.Width,
///              Converter={StaticResource WidthThresholdConverter},
///              ConverterParameter=1100}" />]]>
/// </summary>
public class WidthThresholdConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // A zero, negative or non-double width, as before first layout, counts as wide, so
        // elements stay visible until a real width arrives.
        if (value is not double width || width <= 0)
            return true;

        var threshold = ParseThreshold(parameter);
        return width >= threshold;
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException("WidthThresholdConverter is one-way: it only decides visibility.");
    }

    private static double ParseThreshold(object? parameter)
    {
        if (parameter is null) return 0;
        var s = parameter.ToString()?.Trim() ?? string.Empty;
        if (s.Length == 0) return 0;

        // Invariant culture keeps a parameter such as "1100.5" parsing the same under any locale;
        // an unparsable value gives threshold 0, which every positive width meets.
        return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)
            ? v
            : 0;
    }
}
