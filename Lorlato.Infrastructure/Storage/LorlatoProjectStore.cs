/*
 * Loads and saves three JSON files: project settings and the workspace manifest under a project's
 * .lorlato folder, and the installation's lorlato.json. All of them go through ReadAsync and
 * WriteAsync with one shared serializer setup: camelCase names, case-insensitive reads and
 * indented writes. ReadAsync refuses a formatVersion above CurrentFormatVersion and removes keys
 * the model type lacks before deserialising. For types given an Extras dictionary, those keys are
 * kept there as raw JSON, and WriteAsync puts them back as top-level keys. A missing file loads as
 * a new default model.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Storage;

/// <summary>
/// Reads and writes the project files under <c>.lorlato/</c> and the installation's
/// <c>lorlato.json</c> as JSON. Files newer than this build's format version are refused rather
/// than half-read; unknown keys round-trip through the models' Extras.
/// </summary>
public sealed class LorlatoProjectStore : ILorlatoProjectStore
{
    /// <summary>
    /// The first four names live under the project folder; lorlato.json lives in the user's data
    /// folder.
    /// </summary>
    public const string FolderName = ".lorlato";
    public const string ProjectFileName = "project.json";
    public const string LegacyProjectFileName = "manifest.json";
    public const string WorkspaceFileName = "workspace.json";
    public const string InstallationFileName = "lorlato.json";

    /// <summary>The newest format version of each file this build reads.</summary>
    public const int CurrentFormatVersion = 1;

    /// <summary>
    /// Case-insensitive reads let a hand-edited "FormatVersion" still bind.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = new FileNamingPolicy(),
        PropertyNameCaseInsensitive = true,
        WriteIndented = true
    };

    private readonly string _installationConfigPath;

    /// <summary>Uses <c>Lorlato/lorlato.json</c> under the user's application data folder.</summary>
    public LorlatoProjectStore()
        : this(string.Empty)
    {
    }

    /// <summary>An empty path means the default <c>lorlato.json</c>.</summary>
    public LorlatoProjectStore(string installationConfigPath)
    {
        // The default path is fixed at construction; its folder is created only by a save.
        _installationConfigPath = string.IsNullOrEmpty(installationConfigPath)
            ? Path.Combine(EncryptedSqliteFile.DataFolder, InstallationFileName)
            : installationConfigPath;
    }

    /// <summary>Falls back to the legacy <c>manifest.json</c> when there is no <c>project.json</c>.</summary>
    public async Task<LorlatoProjectSettings> LoadProjectSettingsAsync(string projectRoot, CancellationToken cancellationToken = default)
    {
        // manifest.json is read only when project.json is absent. Saves go to project.json, so the
        // legacy file is left untouched.
        var path = Path.Combine(projectRoot, FolderName, ProjectFileName);
        if (!File.Exists(path))
        {
            path = Path.Combine(projectRoot, FolderName, LegacyProjectFileName);
        }

        var settings = await ReadAsync<LorlatoProjectSettings>(path, s => s.Extras, cancellationToken) ?? new LorlatoProjectSettings();
        // Files from before the format version existed read as version 0 and lack the manifest;
        // the empty manifest they deserialise with is their migration.
        settings.FormatVersion = CurrentFormatVersion;
        // Stamping the current version means the next save writes version 1.
        return settings;
    }

    public Task SaveProjectSettingsAsync(string projectRoot, LorlatoProjectSettings settings, CancellationToken cancellationToken = default)
        => WriteAsync(Path.Combine(projectRoot, FolderName, ProjectFileName), settings, settings.Extras, cancellationToken);

    /// <summary>
    /// No extras accessor is passed, so the manifest's unknown keys are dropped on read and are
    /// gone after the next save.
    /// </summary>
    public async Task<WorkspaceManifest> LoadWorkspaceManifestAsync(string projectRoot, CancellationToken cancellationToken = default)
        => await ReadAsync<WorkspaceManifest>(Path.Combine(projectRoot, FolderName, WorkspaceFileName), null, cancellationToken) ?? new WorkspaceManifest();

    public Task SaveWorkspaceManifestAsync(string projectRoot, WorkspaceManifest manifest, CancellationToken cancellationToken = default)
        => WriteAsync(Path.Combine(projectRoot, FolderName, WorkspaceFileName), manifest, null, cancellationToken);

    public async Task<LorlatoInstallationConfig> LoadInstallationConfigAsync(CancellationToken cancellationToken = default)
        => await ReadAsync<LorlatoInstallationConfig>(_installationConfigPath, c => c.Extras, cancellationToken) ?? new LorlatoInstallationConfig();

    public Task SaveInstallationConfigAsync(LorlatoInstallationConfig config, CancellationToken cancellationToken = default)
        => WriteAsync(_installationConfigPath, config, config.Extras, cancellationToken);

    /// <summary>Null when the file does not exist.</summary>
    private static async Task<T?> ReadAsync<T>(string path, Func<T, Dictionary<string, string>>? extras, CancellationToken cancellationToken)
        where T : class
    {
        // Returning null lets each caller pick its own default.
        if (!File.Exists(path))
        {
            return null;
        }

        // A top-level array or number throws here; text that is not JSON throws from
        // JsonNode.Parse.
        var node = JsonNode.Parse(await File.ReadAllTextAsync(path, cancellationToken)) as JsonObject
            ?? throw new InvalidDataException($"{path} does not hold a JSON object.");
        // A missing formatVersion counts as 0, and a file with version 2 is refused with this
        // build's maximum in the message.
        var version = node.TryGetPropertyValue("formatVersion", out var versionNode) ? versionNode!.GetValue<int>() : 0;
        if (version > CurrentFormatVersion)
        {
            throw new InvalidDataException($"{path} has format version {version}; this build of Lorlato reads up to version {CurrentFormatVersion}.");
        }

        // Known names are the type's property names passed through the naming policy, such as
        // OpenDesigns → "designs". Extras is left out, so an "extras" key in the file is treated
        // as unknown.
        var known = typeof(T).GetProperties().Where(p => p.Name != "Extras").Select(p => Json.PropertyNamingPolicy!.ConvertName(p.Name)).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Copied to a list because the loop below removes entries from the node.
        var unknown = node.Where(p => !known.Contains(p.Key)).ToList();
        foreach (var property in unknown)
        {
            node.Remove(property.Key);
        }

        // Unknown keys are already removed, so the serializer sees only the type's properties.
        var value = node.Deserialize<T>(Json)!;
        if (extras is not null)
        {
            foreach (var property in unknown)
            {
                // Stored as raw JSON text: "theme": {"dark": true} gives Extras["theme"] =
                // {"dark":true}, and a JSON null gives "null".
                extras(value)[property.Key] = property.Value?.ToJsonString() ?? "null";
            }
        }

        return value;
    }

    private static async Task WriteAsync<T>(string path, T value, Dictionary<string, string>? extras, CancellationToken cancellationToken)
    {
        var node = JsonSerializer.SerializeToNode(value, Json)!.AsObject();
        // The Extras dictionary is removed and its entries re-added one level up. An extra with
        // the same name as a property overwrites that property, and each value must parse as JSON.
        node.Remove("extras");
        foreach (var (key, json) in extras ?? [])
        {
            node[key] = JsonNode.Parse(json);
        }

        // Creates the .lorlato or data folder on the first save.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        await File.WriteAllTextAsync(path, node.ToJsonString(Json), cancellationToken);
    }

    /// <summary>camelCase, except the names the file formats give their lists ("designs").</summary>
    private sealed class FileNamingPolicy : JsonNamingPolicy
    {
        /// <summary>
        /// Only OpenDesigns is renamed; every other name goes through the built-in camelCase
        /// policy.
        /// </summary>
        public override string ConvertName(string name)
            => name == nameof(WorkspaceManifest.OpenDesigns) ? "designs" : CamelCase.ConvertName(name);
    }
}
