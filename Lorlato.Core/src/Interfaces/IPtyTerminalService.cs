namespace Lorlato.Core.Interfaces;

/// <summary>
/// Creates pseudo-terminal shells whose output streams through events.
/// </summary>
public interface IPtyTerminalService
{
    /// <summary>
    /// Spawns a new interactive PTY shell session.
    /// </summary>
    /// <param name="workingDirectory">Optional working directory.</param>
    /// <param name="shellPath">Optional path to the shell executable (PowerShell or bash).</param>
    Task<IPtyTerminalSession> CreateSessionAsync(string? workingDirectory, string? shellPath = null);
}

/// <summary>
/// Disposing a session is expected to end its shell process.
/// </summary>
public interface IPtyTerminalSession : IAsyncDisposable
{
    string SessionId { get; }
    /// <summary>
    /// OS id of the shell process, usable to kill or inspect it outside the session.
    /// </summary>
    int ProcessId { get; }

    /// <summary>
    /// Raised whenever the shell emits standard output or error characters.
    /// </summary>
    event Action<string>? OutputReceived;

    /// <summary>
    /// Writes user input (e.g. keyboard stroke or shell command) into the shell.
    /// </summary>
    Task WriteInputAsync(string input);

    /// <summary>
    /// Resizes the pseudo console dimensions.
    /// </summary>
    Task ResizeAsync(int columns, int rows);

    /// <summary>
    /// Kills the running shell process.
    /// </summary>
    Task KillAsync();
}
