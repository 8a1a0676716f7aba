using System;
using Avalonia;
using Avalonia.Media.Fonts;

namespace Lorlato.App;

/// <summary>
/// Avalonia application entry point.
/// </summary>
public static class Program
{
    /// <summary>Initialization entry.</summary>
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);

    /// <summary>Configures the Avalonia application builder.</summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .ConfigureFonts(fontManager =>
            {
                // Registers the embedded font files under the "fonts:Lorlato" collection key, so
                // that the app's resources can refer to bundled fonts before falling back to
                // system fonts.
                fontManager.AddFontCollection(
                    new EmbeddedFontCollection(
                        new Uri("fonts:Lorlato", UriKind.Absolute),
                        new Uri("avares://Lorlato.App/Assets/Fonts", UriKind.Absolute)));
            })
            .LogToTrace();
}
