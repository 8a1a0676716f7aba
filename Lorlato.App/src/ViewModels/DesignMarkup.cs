namespace Lorlato.App.ViewModels;

/// <summary>
/// Recognition rules for authored design surfaces, decided by file extension.
/// </summary>
public static class DesignMarkup
{
    /// <summary>
    /// Entries are lower-case with the leading dot, because ExtensionOf lower-cases its result and
    /// the match is ordinal.
    /// </summary>
    public static readonly IReadOnlyList<string> Extensions =
        new[] { ".axaml", ".html", ".htm", ".jsx", ".cs" };

    /// <summary>
    /// Null or blank paths yield an empty string, which matches no entry, so they are never markup.
    /// </summary>
    public static string ExtensionOf(string? path) =>
        string.IsNullOrWhiteSpace(path) ? string.Empty : System.IO.Path.GetExtension(path).ToLowerInvariant();

    public static bool IsDesignMarkupFile(string? path) =>
        Extensions.Contains(ExtensionOf(path), StringComparer.Ordinal);
}
