/*
 * Starts each plugin's process, keeps it in a map by manifest id, and runs one background reader
 * per plugin. A call takes the next id, registers a waiting TaskCompletionSource, and writes one
 * request line under a write lock. The reader completes the matching waiter from each stdout line
 * with the result JSON or an exception. When stdout ends, the reader marks the plugin closed,
 * drops its map entry and fails every call still waiting. Stopping removes the entry first, closes
 * stdin, waits up to StopGrace and kills the process tree if it is late.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;

namespace Lorlato.Infrastructure.Plugins;

/// <summary>
/// Runs each plugin as a child process and talks JSON-RPC 2.0 to it over its standard streams,
/// one JSON message per line: requests go to the plugin's stdin, responses come back on stdout.
/// Closing stdin asks the plugin to exit.
/// </summary>
public sealed class PluginHostService : IPluginHost, IAsyncDisposable
{
    private readonly ConcurrentDictionary<string, PluginProcess> _plugins = new(StringComparer.Ordinal);

    /// <summary>How long a stopping plugin gets to exit after its stdin closes before it is killed.</summary>
    public TimeSpan StopGrace { get; set; } = TimeSpan.FromSeconds(3);

    /// <summary>True when the plugin runs, also when it already ran; false when its executable does not start.</summary>
    public Task<bool> StartPluginAsync(PluginManifest manifest, CancellationToken cancellationToken = default)
    {
        // A mapped plugin whose process has exited is not reused; it falls through and is replaced
        // by a new process under the same id.
        if (_plugins.TryGetValue(manifest.Id, out var running) && !running.Process.HasExited) return Task.FromResult(true);
        var start = new ProcessStartInfo(manifest.EntryPointExecutable, manifest.Arguments)
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = manifest.WorkingDirectory,
        };
        Process process;
        try
        {
            process = Process.Start(start)!;
        }
        catch (Win32Exception)
        {
            // Only Win32Exception, as when the executable cannot be started, becomes false; other
            // exceptions reach the caller.
            return Task.FromResult(false);
        }
        var plugin = new PluginProcess(manifest, process);
        _plugins[manifest.Id] = plugin;
        // The empty handler with BeginErrorReadLine keeps draining stderr and throws its lines
        // away, so a plugin that writes much there does not stall on a full pipe.
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        // The key-value overload removes the entry only while it is still this plugin, so a newer
        // process started under the same id stays mapped. The reader task is not awaited.
        _ = plugin.ReadAsync(() => _plugins.TryRemove(new KeyValuePair<string, PluginProcess>(manifest.Id, plugin)));
        return Task.FromResult(true);
    }

    /// <exception cref="InvalidOperationException">The plugin is not running, exits during the call, or answers with an error.</exception>
    public async Task<string> CallPluginMethodAsync(string pluginId, string method, string paramsJson, CancellationToken cancellationToken = default)
    {
        if (!_plugins.TryGetValue(pluginId, out var plugin))
            throw new InvalidOperationException($"Plugin '{pluginId}' is not running.");
        return await plugin.CallAsync(method, paramsJson, cancellationToken);
    }

    public async Task StopPluginAsync(string pluginId)
    {
        // Removing before shutdown makes new calls fail at once with "not running" while this
        // plugin is still exiting.
        if (!_plugins.TryRemove(pluginId, out var plugin)) return;
        try
        {
            plugin.Process.StandardInput.Close();
            // WaitAsync throws TimeoutException once StopGrace passes; that, or an IOException
            // while closing stdin, leads to the kill.
            await plugin.Process.WaitForExitAsync().WaitAsync(StopGrace);
        }
        catch (Exception e) when (e is TimeoutException or IOException)
        {
            plugin.Process.Kill(entireProcessTree: true);
        }
        plugin.Process.Dispose();
    }

    public IReadOnlyList<PluginManifest> GetActivePlugins() => _plugins.Values.Select(p => p.Manifest).ToList();

    public async ValueTask DisposeAsync()
    {
        // The keys are copied first because each StopPluginAsync removes its entry from the map
        // during the loop.
        foreach (var id in _plugins.Keys.ToList())
            await StopPluginAsync(id);
    }

    private sealed class PluginProcess(PluginManifest manifest, Process process)
    {
        /// <summary>
        /// Whichever of response, write failure, cancellation or exit removes an id first is the
        /// one that completes its waiter; TryRemove makes the others skip it.
        /// </summary>
        private readonly ConcurrentDictionary<long, TaskCompletionSource<string>> _pending = new();
        private readonly SemaphoreSlim _writeGate = new(1, 1);
        /// <summary>
        /// Incremented before use, so the first id is 1.
        /// </summary>
        private long _nextId;
        private volatile bool _closed;

        public PluginManifest Manifest { get; } = manifest;
        public Process Process { get; } = process;

        public async Task<string> CallAsync(string method, string paramsJson, CancellationToken cancellationToken)
        {
            var id = Interlocked.Increment(ref _nextId);
            // Continuations run asynchronously so completing a call does not run the caller's code
            // on the reader loop.
            var answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = answer;
            // Registering before this check means a call racing the reader's exit sweep is failed
            // either by the sweep or here, never left waiting; TryRemove keeps both from acting.
            if (_closed && _pending.TryRemove(id, out _))
                throw new InvalidOperationException($"Plugin '{Manifest.Id}' exited.");
            var request = new JsonObject
            {
                ["jsonrpc"] = "2.0",
                ["id"] = id,
                ["method"] = method,
                ["params"] = JsonNode.Parse(string.IsNullOrWhiteSpace(paramsJson) ? "null" : paramsJson),
            };
            // The gate keeps concurrent requests from interleaving their lines on stdin.
            await _writeGate.WaitAsync(cancellationToken);
            try
            {
                await Process.StandardInput.WriteLineAsync(request.ToJsonString());
                await Process.StandardInput.FlushAsync(cancellationToken);
            }
            catch (IOException e)
            {
                _pending.TryRemove(id, out _);
                throw new InvalidOperationException($"Plugin '{Manifest.Id}' is not accepting calls.", e);
            }
            finally
            {
                _writeGate.Release();
            }
            // Cancellation removes the waiter and cancels it; a response that arrives afterwards
            // finds no entry and is dropped.
            using (cancellationToken.Register(() => { if (_pending.TryRemove(id, out var t)) t.TrySetCanceled(cancellationToken); }))
                return await answer.Task;
        }

        /// <summary>Matches responses to calls until stdout closes, then fails what is still waiting.</summary>
        public async Task ReadAsync(Action exited)
        {
            while (await Process.StandardOutput.ReadLineAsync() is { } line)
            {
                JsonObject? message;
                try { message = JsonNode.Parse(line) as JsonObject; }
                catch (JsonException) { continue; }
                // Lines that are not JSON objects, lack a numeric id, or name an id no longer
                // waiting are skipped.
                if (message?["id"] is not JsonValue idValue || !idValue.TryGetValue<long>(out var id) || !_pending.TryRemove(id, out var call))
                    continue;
                // The error's "message" string is used when present, else the whole error object
                // as JSON.
                if (message["error"] is JsonObject error)
                    call.TrySetException(new InvalidOperationException($"Plugin '{Manifest.Id}': {(string?)error["message"] ?? error.ToJsonString()}"));
                else
                    call.TrySetResult(message["result"]?.ToJsonString() ?? "null");
            }
            // _closed is set before the sweep so that a CallAsync registering afterwards sees it
            // and fails itself.
            _closed = true;
            exited();
            foreach (var id in _pending.Keys)
                if (_pending.TryRemove(id, out var call))
                    call.TrySetException(new InvalidOperationException($"Plugin '{Manifest.Id}' exited."));
        }
    }
}
