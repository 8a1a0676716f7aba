using System.Text;
using Lorlato.Core.Interfaces;
using Porta.Pty;

namespace Lorlato.Infrastructure.Terminal;

/// <summary>
/// Starts shells in a pseudo-terminal through Porta.Pty (ConPTY on Windows, a Unix pty
/// elsewhere): PowerShell on Windows, otherwise <c>$SHELL</c> or <c>/bin/bash</c>.
/// </summary>
public sealed class ConPtyTerminalService : IPtyTerminalService
{
    public async Task<IPtyTerminalSession> CreateSessionAsync(string? workingDirectory, string? shellPath = null)
    {
        var shell = !string.IsNullOrWhiteSpace(shellPath) ? shellPath
            : OperatingSystem.IsWindows() ? "powershell.exe"
            : Environment.GetEnvironmentVariable("SHELL") is { Length: > 0 } s ? s : "/bin/bash";
        var options = new PtyOptions
        {
            Name = "Lorlato",
            App = shell,
            CommandLine = [],
            Cwd = string.IsNullOrWhiteSpace(workingDirectory) ? Environment.CurrentDirectory : workingDirectory,
            Cols = 120,
            Rows = 30,
            Environment = new Dictionary<string, string> { ["TERM"] = "xterm-256color" },
        };
        var connection = await PtyProvider.SpawnAsync(options, CancellationToken.None);
        return new ConPtyTerminalSession(connection);
    }
}

/// <summary>One shell in a pseudo-terminal; its output is read on a background task and raised as text.</summary>
public sealed class ConPtyTerminalSession : IPtyTerminalSession
{
    private readonly IPtyConnection _connection;
    private readonly Task _reader;
    private readonly TaskCompletionSource<int> _exit = new(TaskCreationOptions.RunContinuationsAsynchronously);

    internal ConPtyTerminalSession(IPtyConnection connection)
    {
        _connection = connection;
        _connection.ProcessExited += (_, e) => _exit.TrySetResult(e.ExitCode);
        _reader = Task.Run(ReadLoopAsync);
    }

    public string SessionId { get; } = Guid.NewGuid().ToString("N");
    public int ProcessId => _connection.Pid;
    public event Action<string>? OutputReceived;

    /// <summary>The shell's exit code, once it has ended.</summary>
    public Task<int> Exited => _exit.Task;

    public async Task WriteInputAsync(string input)
    {
        var bytes = Encoding.UTF8.GetBytes(input);
        await _connection.WriterStream.WriteAsync(bytes);
        await _connection.WriterStream.FlushAsync();
    }

    public Task ResizeAsync(int columns, int rows)
    {
        _connection.Resize(columns, rows);
        return Task.CompletedTask;
    }

    public Task KillAsync()
    {
        if (!_connection.HasExited) _connection.Kill();
        return Task.CompletedTask;
    }

    public async ValueTask DisposeAsync()
    {
        await KillAsync();
        await Task.WhenAny(_reader, Task.Delay(TimeSpan.FromSeconds(2)));
        (_connection as IDisposable)?.Dispose();
    }

    private async Task ReadLoopAsync()
    {
        var buffer = new byte[4096];
        var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
        // A decoder keeps multi-byte characters split across reads whole.
        var decoder = Encoding.UTF8.GetDecoder();
        try
        {
            int read;
            while ((read = await _connection.ReaderStream.ReadAsync(buffer)) > 0)
            {
                var count = decoder.GetChars(buffer, 0, read, chars, 0);
                if (count > 0) OutputReceived?.Invoke(new string(chars, 0, count));
            }
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException)
        {
            // The pty reports an I/O error once the shell has gone; that ends the stream.
        }
    }
}
