/*
 * Reads widget manifests, either from .axwidget zips or from bare JSON files, checks them, and
 * installs them by unpacking any bundle and registering a widget definition with the injected
 * catalog. LoadPackage returns a package marked as not installed. Install runs Validate first and
 * stops on any error. Uninstall takes the widget out of the catalog, drops the package from the
 * list and deletes its unpacked folder. LoadFromFolder runs these steps over a folder that holds
 * packages and folders unpacked earlier. The package list is keyed by package id, while the
 * catalog is keyed by widget type.
 */
using System.IO.Compression;
using System.Text.Json;
using System.Text.RegularExpressions;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Design;

/// <summary>
/// Widget packages (.axwidget): a zip holding <c>widget.json</c> (the <see cref="WidgetPackage"/>
/// fields in camelCase) beside the widget's bundle files. Installing unpacks the package into
/// <see cref="InstallDirectory"/> and registers its widget with the <see cref="IWidgetCatalog"/>.
/// </summary>
public sealed class WidgetSdkService(IWidgetCatalog catalog) : IWidgetSdkService
{
    public const string ManifestName = "widget.json";
    public const string PackageExtension = ".axwidget";

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };
    /// <summary>
    /// A type must be a letter followed by letters, digits or '_': "Chart_2" passes, while "2Chart"
    /// and "my-chart" fail.
    /// </summary>
    private static readonly Regex TypeName = new("^[A-Za-z][A-Za-z0-9_]*$", RegexOptions.Compiled);
    /// <summary>
    /// These are the only property type names Validate accepts, and the comparison is
    /// case-sensitive, so "String" is refused.
    /// </summary>
    private static readonly string[] PropertyTypes = ["string", "int", "double", "bool", "color", "enum"];
    private readonly List<WidgetPackage> _packages = new();

    /// <summary>Where installed packages are unpacked, one folder per package id.</summary>
    public string InstallDirectory { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lorlato", "widgets");

    /// <summary>
    /// Returns a copy, so a list already handed out does not change when a later install or
    /// uninstall runs.
    /// </summary>
    public IReadOnlyList<WidgetPackage> Packages => _packages.ToList();

    /// <summary>Reads a package, or a bare manifest (.json) of a widget with no bundle files.</summary>
    /// <exception cref="InvalidDataException">The file is not a zip or holds no widget.json.</exception>
    public WidgetPackage LoadPackage(string filePath)
    {
        // A path without the package extension opens no zip. The using declaration accepts null,
        // and the file itself is then read as the manifest.
        using var zip = IsPackage(filePath) ? ZipFile.OpenRead(filePath) : null;
        // With a zip, a missing manifest entry is an error; the zip's own bytes are never parsed
        // as JSON.
        var entry = zip is null ? null : zip.GetEntry(ManifestName) ?? throw new InvalidDataException($"{Path.GetFileName(filePath)} holds no {ManifestName}.");
        // The entry stream is disposed before the zip, because using declarations are disposed in
        // reverse order.
        using var stream = entry?.Open() ?? File.OpenRead(filePath);
        var package = JsonSerializer.Deserialize<WidgetPackage>(stream, JsonOptions) ?? throw new InvalidDataException($"{ManifestName} is empty.");
        // A manifest with no id takes its type as the id, so the install folder and the
        // package-list key become the type name.
        if (string.IsNullOrWhiteSpace(package.Id)) package.Id = package.Type;
        package.SourcePath = package.BundlePath = Path.GetFullPath(filePath);
        package.IsInstalled = false;
        // BundlePath is the file that was read. Install unpacks it only when it has the package
        // extension, so a bare .json manifest is registered without extraction.
        return package;
    }

    public WidgetValidationResult Validate(WidgetPackage package)
    {
        var result = new WidgetValidationResult();
        // The built-in check runs only for a well-formed type. It ignores case, as the catalog
        // does, so a package that passes here is not then refused by RegisterCustomWidget.
        if (!TypeName.IsMatch(package.Type))
            result.Errors.Add("Type must start with a letter and hold only letters, digits and '_'.");
        else if (DesignerToolbox.BuildAll().Any(w => string.Equals(w.Type, package.Type, StringComparison.OrdinalIgnoreCase)))
            result.Errors.Add($"'{package.Type}' is already a built-in widget.");
        if (string.IsNullOrWhiteSpace(package.DisplayName))
            result.Errors.Add("DisplayName is required.");
        if (string.IsNullOrWhiteSpace(package.AvaloniaControl) && string.IsNullOrWhiteSpace(package.HtmlTag) && string.IsNullOrWhiteSpace(package.ReactComponent))
            result.Errors.Add("The widget maps to no framework: set AvaloniaControl, HtmlTag or ReactComponent.");
        if (!Version.TryParse(package.Version, out _))
            result.Warnings.Add($"Version '{package.Version}' is not of the form 1.2.3.");
        // Names are grouped case-sensitively, so "Color" and "color" count as two properties. Each
        // repeated name is reported once, however many times it appears.
        foreach (var group in package.Properties.GroupBy(p => p.Name, StringComparer.Ordinal).Where(g => g.Count() > 1))
            result.Errors.Add($"Property '{group.Key}' is declared more than once.");
        foreach (var property in package.Properties)
        {
            if (string.IsNullOrWhiteSpace(property.Name))
                result.Errors.Add("A property has no name.");
            if (!PropertyTypes.Contains(property.Type))
                result.Errors.Add($"Property '{property.Name}' has unknown type '{property.Type}'.");
            // An empty default is not checked against the allowed values. With allowed values "a"
            // and "b", a default of "c" is an error, but a default of "" is not.
            if (property.AllowedValues.Count > 0 && property.DefaultValue.Length > 0 && !property.AllowedValues.Contains(property.DefaultValue))
                result.Errors.Add($"Property '{property.Name}' defaults to '{property.DefaultValue}', which is not an allowed value.");
            if (property.IsRequired && property.DefaultValue.Length == 0)
                result.Warnings.Add($"Required property '{property.Name}' has no default value.");
        }
        package.HasErrors = !result.IsValid;
        return result;
    }

    /// <summary>
    /// Only a package that validates is installed, but the result is returned in both cases so the
    /// caller sees the errors or warnings. IsInstalling is reset even when extraction or
    /// registration throws, and the exception still reaches the caller.
    /// </summary>
    public WidgetValidationResult Install(WidgetPackage package)
    {
        var result = Validate(package);
        if (!result.IsValid) return result;
        package.IsInstalling = true;
        try
        {
            // The package id names the folder, so reinstalling the same id replaces the earlier
            // unpacking. That folder is deleted first because ExtractToDirectory does not
            // overwrite existing files.
            var directory = Path.Combine(InstallDirectory, package.Id);
            if (IsPackage(package.BundlePath) && File.Exists(package.BundlePath))
            {
                if (Directory.Exists(directory)) Directory.Delete(directory, recursive: true);
                ZipFile.ExtractToDirectory(package.BundlePath, directory);
                package.BundleDirectory = directory;
            }
            // Registration replaces any earlier custom widget of the same type. Only properties
            // with a non-empty default go into DefaultProperties. ToDictionary would throw on a
            // repeated name, but Validate has already refused those.
            catalog.RegisterCustomWidget(new WidgetDefinition
            {
                Type = package.Type,
                DisplayName = package.DisplayName,
                Category = package.Category,
                Description = package.Description,
                CanContainChildren = package.CanContainChildren,
                DefaultProperties = package.Properties.Where(p => p.DefaultValue.Length > 0).ToDictionary(p => p.Name, p => p.DefaultValue),
                AvaloniaControl = package.AvaloniaControl,
                HtmlTag = package.HtmlTag,
                ReactComponent = package.ReactComponent,
            });
            // Any earlier package with the same id is dropped first, so each id appears in the
            // list only once.
            _packages.RemoveAll(p => p.Id == package.Id);
            _packages.Add(package);
            package.IsInstalled = true;
        }
        finally
        {
            package.IsInstalling = false;
        }
        return result;
    }

    /// <summary>
    /// Works from the package passed in: its type leaves the catalog and its id leaves the list.
    /// For a package loaded in place from an unpacked folder, BundleDirectory is that folder, so
    /// that folder is the one deleted.
    /// </summary>
    public void Uninstall(WidgetPackage package)
    {
        catalog.UnregisterCustomWidget(package.Type);
        _packages.RemoveAll(p => p.Id == package.Id);
        if (Directory.Exists(package.BundleDirectory)) Directory.Delete(package.BundleDirectory, recursive: true);
        package.BundleDirectory = string.Empty;
        package.IsInstalled = false;
    }

    /// <summary>
    /// Only the extension is checked, ignoring case, so "Chart.AXWIDGET" counts as a package.
    /// </summary>
    private static bool IsPackage(string path) => path.EndsWith(PackageExtension, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Packages that fail to read or validate are skipped. The folders of packages unpacked there
    /// (an <see cref="InstallDirectory"/>) are taken in again from their widget.json, in place.
    /// </summary>
    public IReadOnlyList<WidgetPackage> LoadFromFolder(string folderPath)
    {
        var installed = new List<WidgetPackage>();
        if (!Directory.Exists(folderPath)) return installed;
        // Each subfolder with a widget.json at its top level counts as an unpacked package.
        var unpacked = Directory.EnumerateDirectories(folderPath).Select(d => Path.Combine(d, ManifestName)).Where(File.Exists);
        // Zips and unpacked manifests are handled together in ordinal path order, so the load
        // order is the same on every run. A later package with the same id or type replaces an
        // earlier one.
        foreach (var file in Directory.EnumerateFiles(folderPath, "*" + PackageExtension).Concat(unpacked).Order(StringComparer.Ordinal))
        {
            WidgetPackage package;
            try
            {
                package = LoadPackage(file);
            }
            catch (Exception e) when (e is InvalidDataException or JsonException)
            {
                // Only manifests that are unreadable or not valid JSON are skipped; other
                // failures, such as IO errors, reach the caller.
                continue;
            }
            // A manifest read from a folder keeps that folder as its bundle. Its BundlePath is the
            // .json file, so Install registers it without extracting anything.
            if (!IsPackage(file)) package.BundleDirectory = Path.GetDirectoryName(file)!;
            // A package that fails validation is not installed and is left out of the result.
            if (Install(package).IsValid) installed.Add(package);
        }
        return installed;
    }
}
