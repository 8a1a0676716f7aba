namespace Lorlato.App.ViewModels;

/// <summary>
/// A pending tool-approval gate read out of a remote session's chat-row log.
/// The approval card binds to this.
///
/// <para><b>What it carries.</b> <see cref="ApprovalId"/> is the server's per-card id.
/// The arguments are exposed for the caption through <see cref="ExtractCommand"/>.</para>
/// </summary>
public sealed class PendingRemoteApproval
{
    /// <summary>The server's id for this approval request.</summary>
    public string ApprovalId { get; init; } = string.Empty;

    /// <summary>
    /// The tool arguments as JSON, taken straight off the approval request row.
    /// </summary>
    public string ToolArgumentsJson { get; init; }

    /// <summary>
    /// The parameter strip's caption: the command/path the remote card says it would run,
    /// pulled off the JSON arguments. Whole-argument fallback keeps the strip
    /// informative for a tool whose JSON carries none of the known keys.
    /// </summary>
    public string CommandSummary => ExtractCommand(ToolArgumentsJson);
    public bool HasCommandSummary => !string.IsNullOrWhiteSpace(CommandSummary);

    /// <summary>
    /// The tool's name and the card body's text as the request row carries them.
    /// </summary>
    public string ToolName { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// The approval request row matching <paramref name="pendingApprovalId"/>, or null if
    /// there is no pending id or no matching request row (yet).
    /// </summary>
    public static PendingRemoteApproval? FromSessionState(
        string? pendingApprovalId,
        IEnumerable<Lorlato.Client.Sessions.ChatRow> rows)
    {
        if (string.IsNullOrWhiteSpace(pendingApprovalId)) return null;
        if (rows == null) return null;

        var pending = rows.FirstOrDefault(r =>
            r.Kind == Lorlato.Client.Sessions.ChatRowKind.Approval
            && string.Equals(r.ApprovalId, pendingApprovalId, StringComparison.Ordinal));
        if (pending == null) return null; // the id didn't match a persisted request row (yet)

        return new PendingRemoteApproval
        {
            ApprovalId = pendingApprovalId,
            ToolName = pending.ToolName ?? string.Empty,
            ToolArgumentsJson = pending.ToolArguments,
            Description = string.IsNullOrWhiteSpace(pending.Text)
                ? "The agent wants to run a tool that changes something."
                : pending.Text,
        };
    }

    /// <summary>
    /// Pull the command text off a remote card's arguments, trying the "command", "path",
    /// "file", "query" and "script" keys in turn. Deliberately naive - UI caption only -
    /// and falls back to the whole blob.
    /// </summary>
    internal static string ExtractCommand(string? argumentsJson)
    {
        if (string.IsNullOrWhiteSpace(argumentsJson)) return string.Empty;
        foreach (var key in new[] { "command", "path", "file", "query", "script" })
        {
            var value = TryReadStringProperty(argumentsJson, key);
            if (!string.IsNullOrWhiteSpace(value)) return value;
        }
        return argumentsJson;
    }

    internal static string? TryReadStringProperty(string json, string key)
    {
        var token = "\"" + key + "\"";
        var keyIndex = json.IndexOf(token, StringComparison.OrdinalIgnoreCase);
        if (keyIndex < 0) return null;

        var colon = json.IndexOf(':', keyIndex + token.Length);
        if (colon < 0) return null;

        var i = colon + 1;
        while (i < json.Length && char.IsWhiteSpace(json[i])) i++;
        if (i >= json.Length) return null;

        if (json[i] == '"') // string value: read to the unescaped closing quote
        {
            i++;
            var sb = new System.Text.StringBuilder();
            while (i < json.Length && json[i] != '"')
            {
                if (json[i] == '\\' && i + 1 < json.Length)
                {
                    char next = json[i + 1];
                    sb.Append(next switch { 'n' => '\n', 't' => '\t', 'r' => '\r', _ => next });
                    i += 2;
                }
                else
                {
                    sb.Append(json[i]);
                    i++;
                }
            }
            return sb.ToString();
        }

        // Non-string (number/bool): read the raw token up to a delimiter.
        var end = i;
        while (end < json.Length && json[end] is not (',' or '}' or ']')) end++;
        var raw = json[i..end].Trim();
        return raw.Length == 0 ? null : raw;
    }
}
