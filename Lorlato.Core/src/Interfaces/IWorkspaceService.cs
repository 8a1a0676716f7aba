/*
 * Persists workspace state: recent workspaces, open tabs, a UI mode per workspace, app-wide
 * settings stored as JSON strings under a key, and conversation sessions with their messages.
 * Per-workspace data is addressed by a string workspace id, and ScanProjectTreeAsync builds a file
 * tree from a root path.
 */
using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

public interface IWorkspaceService
{
    Task<IReadOnlyList<Workspace>> GetRecentWorkspacesAsync(CancellationToken cancellationToken = default);

    Task<Workspace> OpenWorkspaceAsync(string folderPath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tabs are saved together with their workspace; GetOpenTabsAsync reads them back by that
    /// workspace's id.
    /// </summary>
    Task SaveWorkspaceStateAsync(Workspace workspace, IEnumerable<EditorTab> openTabs, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<EditorTab>> GetOpenTabsAsync(string workspaceId, CancellationToken cancellationToken = default);

    Task<ProjectFileItem> ScanProjectTreeAsync(string rootPath, CancellationToken cancellationToken = default);

    Task SaveWorkspaceUiModeAsync(string workspaceId, string mode, CancellationToken cancellationToken = default);
    Task<string> LoadWorkspaceUiModeAsync(string workspaceId, CancellationToken cancellationToken = default);

    Task SaveAppSettingAsync(string key, string valueJson, CancellationToken cancellationToken = default);
    Task<string?> LoadAppSettingAsync(string key, CancellationToken cancellationToken = default);

    // Conversation History (persistent session logs)
    Task SaveConversationSessionAsync(string workspaceId, ConversationSessionItem session, IEnumerable<ChatMessage> messages, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<ConversationSessionItem>> GetConversationSessionsAsync(string workspaceId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Messages are read by conversation id, while sessions are listed by workspace id.
    /// </summary>
    Task<IReadOnlyList<ChatMessage>> GetConversationMessagesAsync(string conversationId, CancellationToken cancellationToken = default);
    Task DeleteConversationSessionAsync(string conversationId, CancellationToken cancellationToken = default);
}
