using System.IO;
using AvaloniaEdit;
using AvaloniaEdit.TextMate;
using Lorlato.Core.Models;
using Lorlato.App.Themes;
using TextMateSharp.Grammars;

namespace Lorlato.App.Controls;

public static class TextMateHelper
{
    /// <summary>
    /// Installs TextMate syntax highlighting into an AvaloniaEdit TextEditor, choosing
    /// the grammar by the file's extension.
    /// </summary>
    /// <returns>The TextMate installation (null if highlighting could not be set up).</returns>
    public static TextMate.Installation? InstallSyntaxHighlighting(
        TextEditor editor, string filePath, string? editorThemeChoice = "Match UI theme", string uiThemeName = "Amethyst")
    {
        try
        {
            // Themes are resolved from the editor choice and the UI theme name; by default the
            // editor follows the UI theme.
            var registryOptions = new RegistryOptions(EditorTheme.Resolve(editorThemeChoice, uiThemeName));
            
            var textMateInstallation = TextMate.InstallTextMate(editor, registryOptions);
            
            var extension = Path.GetExtension(filePath);
            var scopeName = registryOptions.GetScopeByExtension(extension);
            // An unknown extension keeps the installation without a grammar, so the theme is still
            // applied.
            if (!string.IsNullOrEmpty(scopeName))
            {
                textMateInstallation.SetGrammar(scopeName);
            }
            
            return textMateInstallation;
        }
        catch
        {
            // Highlighting is best-effort.
            return null;
        }
    }

    /// <summary>
    /// Swaps the theme on a live TextMate installation so a new colour scheme takes
    /// effect without reopening files.  Returns false on failure (the caller keeps its
    /// current paint) instead of throwing.
    /// </summary>
    public static bool TryReapplyTheme(TextMate.Installation? installation, string? editorThemeChoice, string uiThemeName)
    {
        if (installation is null)
        {
            return false;
        }
        try
        {
            // A new RegistryOptions is built only to resolve the theme; the installed grammar is
            // kept.
            var registryOptions = new RegistryOptions(EditorTheme.Resolve(editorThemeChoice, uiThemeName));
            installation.SetTheme(registryOptions.GetDefaultTheme());
            return true;
        }
        catch
        {
            return false;
        }
    }
}
