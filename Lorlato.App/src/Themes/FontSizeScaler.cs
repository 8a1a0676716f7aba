using Avalonia;
using Lorlato.Core.Models;

namespace Lorlato.App.Themes;

/// <summary>
/// Scales Lorlato's font-size resources by the configured zoom factor (feature 53). Each named size token -
/// <c>LorlatoFontXs</c>, <c>LorlatoFontSm</c>, <c>LorlatoFontMd</c>, <c>LorlatoFontLg</c>, <c>LorlatoFontXl</c> - is rebound to
/// <c>round(base * zoom)</c>, multiplying everything around it at once.
/// <para>Because the tokens are <c>DynamicResource</c>, controls re-resolve immediately and nothing needs restarting.
/// Note it edits the resource VALUES rather than the deprecated global <c>FontSize</c> property, so every existing
/// control that reads these tokens scales with no per-control changes.</para>
/// </summary>
public static class FontSizeScaler
{
    /// <summary>Re-scales every font-size token to the given zoom percentage (clamped to the supported range).</summary>
    public static void Apply(double zoomPercent)
    {
        // With no running application this does nothing. Call it again once the app exists to
        // apply the zoom.
        var resources = Avalonia.Application.Current?.Resources;
        if (resources is null)
        {
            return;
        }

        // The zoom is clamped first, so an out-of-range setting still produces bounded sizes and
        // never leaves the tokens unset.
        var zoom = FontScale.ClampZoom(zoomPercent);
        foreach (var baseSize in FontScale.BaseSizes)
        {
            // Each base size is rewritten under its token name. DynamicResource consumers pick up
            // the new value without rebuilding controls.
            resources[FontScale.TokenName(baseSize)] = FontScale.Scaled(baseSize, zoom);
        }
    }
}
