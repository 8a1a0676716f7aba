using Lorlato.Core.Models;

namespace Lorlato.Client;

/// <summary>
/// Turns a Server session into the Desktop's own history records.
///
/// A remote session appears in the Desktop's conversation list as a distinct
/// item — labelled by where its loop lives — rather than through a second screen.
///
/// Kept free of the history store so it is testable on its own.
/// </summary>
public static class RemoteHistoryMapper
{
    /// <summary>Projects one remote session for the Desktop's list.</summary>
    public static ConversationSessionItem ToHistoryItem(RemoteSessionInfo session, string serverName)
    {
        // The "remote:" prefix keeps server ids apart from local history ids; RemoteIdFrom strips
        // it back off.
        var item = new ConversationSessionItem
        {
            Id = "remote:" + session.Id,
            Title = string.IsNullOrWhiteSpace(session.Title) ? "Untitled session" : session.Title,
            // UTC, as the local items keep it and as RelativeTime measures it.
            LastUpdatedAt = session.UpdatedAtUtc == default
                ? DateTime.UtcNow
                : session.UpdatedAtUtc,
            MessageCount = session.BlockCount,
            PreviewSnippet = session.Preview ?? string.Empty
        };

        var suffix = new List<string> { "Server" };
        if (!string.IsNullOrWhiteSpace(serverName))
        {
            suffix.Add(serverName);
        }
        if (session.NeedsUser)
        {
            suffix.Add("needs you");
        }

        // Example: "Fix build · Server · lab · needs you"; with no server name and no waiting
        // state it is "Fix build · Server".
        item.Title = $"{item.Title} · {string.Join(" · ", suffix)}";
        return item;
    }

    /// <summary>
    /// The server's session id behind a history item's id, or null when the item
    /// is a local session.
    /// </summary>
    public static string? RemoteIdFrom(string? historyId) =>
        !string.IsNullOrEmpty(historyId) && historyId.StartsWith("remote:", StringComparison.Ordinal)
            ? historyId["remote:".Length..]
            : null;
}
