using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// Reads and writes a project's <c>.lorlato/project.json</c> and <c>.lorlato/workspace.json</c>, and
/// this machine's <c>lorlato.json</c>. Keys a file holds that this build does not model are kept in
/// the model's Extras and written back unchanged.
/// </summary>
public interface ILorlatoProjectStore
{
    /// <summary>A project without a settings file gets new default settings.</summary>
    Task<LorlatoProjectSettings> LoadProjectSettingsAsync(string projectRoot, CancellationToken cancellationToken = default);

    Task SaveProjectSettingsAsync(string projectRoot, LorlatoProjectSettings settings, CancellationToken cancellationToken = default);

    /// <summary>A project without a workspace file gets an empty manifest.</summary>
    Task<WorkspaceManifest> LoadWorkspaceManifestAsync(string projectRoot, CancellationToken cancellationToken = default);

    Task SaveWorkspaceManifestAsync(string projectRoot, WorkspaceManifest manifest, CancellationToken cancellationToken = default);

    /// <summary>A machine without the file gets the default configuration.</summary>
    Task<LorlatoInstallationConfig> LoadInstallationConfigAsync(CancellationToken cancellationToken = default);

    Task SaveInstallationConfigAsync(LorlatoInstallationConfig config, CancellationToken cancellationToken = default);
}
