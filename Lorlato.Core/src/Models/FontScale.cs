using System;
using System.Collections.Generic;

namespace Lorlato.Core.Models;

/// <summary>
/// Shared in-app UI font-size scale math.
///
/// Lorlato carries a fixed set of font-size tokens:
///
///     LorlatoFontSize8 ... LorlatoFontSize26   (8px .. 26px, 14 tokens)
///
/// This scale lets those values respond to an in-app zoom percentage.
/// </summary>
public static class FontScale
{
    /// <summary>Minimum zoom level (percent). Values below this are clamped.</summary>
    public const double MinZoom = 70;

    /// <summary>Maximum zoom level (percent). Values above this are clamped.</summary>
    public const double MaxZoom = 200;

    /// <summary>Default zoom level (100% = unchanged from the static token values).</summary>
    public const double DefaultZoom = 100;

    /// <summary>
    /// Percent per zoom step. Every increase/decrease clamps into
    /// [<see cref="MinZoom"/>, <see cref="MaxZoom"/>].
    /// </summary>
    public const double ZoomStep = 10;

    /// <summary>Lowest practically readable font size a scaled token may reach.</summary>
    public const double MinimumReadableSize = 8;

    /// <summary>
    /// The base font-size token values the scale operates on. The token <i>key</i> is given
    /// by <see cref="TokenName"/>.
    /// </summary>
    public static readonly IReadOnlyList<int> BaseSizes =
        [8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 20, 22, 26];

    /// <summary>Returns the ResourceDictionary key for a given base token size, e.g. "LorlatoFontSize8".</summary>
    public static string TokenName(int baseSize) => "LorlatoFontSize" + baseSize;

    /// <summary>
    /// Returns the scaled font size for a base token, rounded so the result
    /// stays crisp and never collapses to zero at extreme downward zoom.
    /// </summary>
    public static double Scaled(int baseSize, double zoomPercent)
    {
        var zoom = ClampZoom(zoomPercent);
        var raw = baseSize * (zoom / DefaultZoom);
        // 0.1px granularity keeps text crisp while still reacting to small
        // +/- 10% steps; the floor prevents ever producing a non-positive size.
        return Math.Max(MinimumReadableSize, Math.Round(Math.Max(raw, 1), 1));
    }

    /// <summary>Clamps an arbitrary zoom percentage into [MinZoom, MaxZoom].</summary>
    public static double ClampZoom(double zoomPercent)
    {
        if (double.IsNaN(zoomPercent))
        {
            return DefaultZoom;
        }

        return Math.Clamp(zoomPercent, MinZoom, MaxZoom);
    }

    /// <summary>
    /// Returns the zoom level one step larger (+10%), clamped so it never exceeds MaxZoom.
    /// </summary>
    public static double ZoomIn(double current) => ClampZoom(current + ZoomStep);

    /// <summary>
    /// Returns the zoom level one step smaller (-10%), clamped so it never drops below MinZoom.
    /// </summary>
    public static double ZoomOut(double current) => ClampZoom(current - ZoomStep);

    /// <summary>True when the zoom level is at the minimum boundary of the range.</summary>
    public static bool IsAtMinimum(double current) => ClampZoom(current) <= MinZoom;

    /// <summary>True when the zoom level is at the maximum boundary of the range.</summary>
    public static bool IsAtMaximum(double current) => ClampZoom(current) >= MaxZoom;

    /// <summary>Friendly label for display, e.g. "100%".</summary>
    public static string Describe(double zoomPercent) => $"{(int)Math.Round(ClampZoom(zoomPercent))}%";
}
