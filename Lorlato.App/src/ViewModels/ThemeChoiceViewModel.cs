using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lorlato.App.ViewModels;

// <summary>
// Everything a settings row needs to show one selectable theme: name, light/dark,
// which one is the default, and the two colours that give the row its character.
// </summary>
public sealed class ThemeChoiceViewModel : ObservableObject
{
    public ThemeChoiceViewModel(
        string themeName,
        bool isDark,
        IBrush background,
        IBrush accent)
    {
        ThemeName = themeName;
        IsDark = isDark;
        BackgroundBrush = background;
        AccentBrush = accent;
    }

    public string ThemeName { get; }

    // <summary>“Amethyst  ·  light” / “Citrus  ·  dark”.</summary>
    public string DisplayName => IsDark
        ? $"{ThemeName}  ·  dark"
        : $"{ThemeName}  ·  light";

    public bool IsDark { get; }

    // <summary>“default” on the one theme a fresh install starts from, otherwise empty.</summary>
    public string DefaultMarker => ThemeName == "Amethyst"
        ? "default"
        : string.Empty;

    public IBrush BackgroundBrush { get; }
    public IBrush AccentBrush { get; }
}
