using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Inspects a third-party extension's package manifest (e.g. VS Code's package.json, or
/// Zed's extension.toml) and reports what Lorlato can realistically do with it.
/// </summary>
public interface IExternalExtensionAnalyzer
{
    /// <summary>
    /// <paramref name="packageJsonText"/> is the manifest's raw text.
    /// </summary>
    ExternalCompatibilityReport Analyze(string packageJsonText);
}
