using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Lorlato.Infrastructure.Lsp;

/// <summary>
/// Reads and writes the <c>Content-Length</c>-framed JSON messages that language servers (LSP)
/// and debug adapters (DAP) exchange over a process's standard streams.
/// </summary>
internal sealed class MessageChannel(Stream input, Stream output)
{
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public async Task WriteAsync(JsonNode message, CancellationToken cancellationToken = default)
    {
        var body = Encoding.UTF8.GetBytes(message.ToJsonString());
        var header = Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n");
        await _writeLock.WaitAsync(cancellationToken);
        try
        {
            await output.WriteAsync(header, cancellationToken);
            await output.WriteAsync(body, cancellationToken);
            await output.FlushAsync(cancellationToken);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>Reads the next message, or null once the stream has ended.</summary>
    public async Task<JsonElement?> ReadAsync(CancellationToken cancellationToken = default)
    {
        var length = -1;
        while (true)
        {
            var line = await ReadHeaderLineAsync(cancellationToken);
            if (line is null)
                return null;
            // The blank line ends the headers; a body follows only when a length was given.
            if (line.Length == 0)
            {
                if (length >= 0)
                    break;
                continue;
            }
            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                length = int.Parse(line["Content-Length:".Length..].Trim());
        }

        var body = new byte[length];
        await input.ReadExactlyAsync(body, cancellationToken);
        using var document = JsonDocument.Parse(body);
        return document.RootElement.Clone();
    }

    private async Task<string?> ReadHeaderLineAsync(CancellationToken cancellationToken)
    {
        var bytes = new List<byte>();
        var one = new byte[1];
        while (true)
        {
            if (await input.ReadAsync(one, cancellationToken) == 0)
                return null;
            if (one[0] == '\n')
                return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
            bytes.Add(one[0]);
        }
    }
}
