/*
 * Starts plugins from manifests, calls a plugin's methods by id with JSON parameters, stops them
 * and lists active ones.
 */
using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

public interface IPluginHost
{
    Task<bool> StartPluginAsync(PluginManifest manifest, CancellationToken cancellationToken = default);

    Task<string> CallPluginMethodAsync(string pluginId, string method, string paramsJson, CancellationToken cancellationToken = default);

    Task StopPluginAsync(string pluginId);

    IReadOnlyList<PluginManifest> GetActivePlugins();
}
