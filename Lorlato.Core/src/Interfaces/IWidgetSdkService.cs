using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// The WidgetSDK (README §6.2): loads, validates, installs and uninstalls custom
/// widget packages (.axwidget). Installing one registers its widgets with the
/// host's <see cref="IWidgetCatalog"/> so the design editor's palette picks them up.
/// </summary>
public interface IWidgetSdkService
{
    /// <summary>
    /// Packages currently installed through this service.
    /// </summary>
    IReadOnlyList<WidgetPackage> Packages { get; }

    /// <summary>
    /// Reads a .axwidget file without validating or installing it.
    /// </summary>
    WidgetPackage LoadPackage(string filePath);
    WidgetValidationResult Validate(WidgetPackage package);
    /// <summary>
    /// Validates first; the result reports whether registration with the widget catalog happened.
    /// </summary>
    WidgetValidationResult Install(WidgetPackage package);
    /// <summary>
    /// Removes the package's widgets from the catalog.
    /// </summary>
    void Uninstall(WidgetPackage package);

    /// <summary>Loads and installs every .axwidget in a folder; returns the ones that installed cleanly.</summary>
    IReadOnlyList<WidgetPackage> LoadFromFolder(string folderPath);
}
