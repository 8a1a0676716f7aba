using Lorlato.Core.Models;

namespace Lorlato.Core.Interfaces;

/// <summary>
/// One running language server; disposing it is expected to shut the server process down.
/// Positions passed in are zero-based, as LSP counts them; the models handed back count lines
/// and columns from 1, as the editor shows them.
/// </summary>
public interface ILspClient : IAsyncDisposable
{
    /// <summary>
    /// The server definition this client was started from; fixed for the client's lifetime.
    /// </summary>
    LspServerDefinition Definition { get; }
    bool IsRunning { get; }

    /// <summary>
    /// Raised for each publishDiagnostics notification with the file path and its full current
    /// list, which replaces any earlier list.
    /// </summary>
    event Action<string /* filePath */, IReadOnlyList<LspDiagnostic>> DiagnosticsPublished;

    /// <summary>
    /// Must succeed before any document or feature call; returns false if the server could not be
    /// launched.
    /// </summary>
    Task<bool> StartAsync(string workspaceRoot, CancellationToken cancellationToken = default);

    /// <summary>
    /// Documents must be opened before change or feature requests; each change sends the whole
    /// text, not a delta.
    /// </summary>
    Task OpenDocumentAsync(string filePath, string text, CancellationToken cancellationToken = default);
    Task ChangeDocumentAsync(string filePath, string text, CancellationToken cancellationToken = default);
    Task CloseDocumentAsync(string filePath, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the most recent diagnostics for a document (pushed via publishDiagnostics notifications).
    /// Returns an empty list if none have been published yet.
    /// </summary>
    Task<IReadOnlyList<LspDiagnostic>> GetDiagnosticsAsync(string filePath, CancellationToken cancellationToken = default);

    // ---- Language features ----
    Task<IReadOnlyList<LspCompletionItem>> GetCompletionsAsync(string filePath, int line, int column, CancellationToken cancellationToken = default);
    /// <summary>
    /// Line and column are zero-based, matching LSP positions.
    /// </summary>
    Task<LspLocation> GetDefinitionAsync(string filePath, int line, int column, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LspLocation>> GetReferencesAsync(string filePath, int line, int column, CancellationToken cancellationToken = default);
    Task<LspHover> GetHoverAsync(string filePath, int line, int column, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns edits across possibly many files; nothing is written until the caller applies them.
    /// </summary>
    Task<LspWorkspaceEdit> GetRenameAsync(string filePath, int line, int column, string newName, CancellationToken cancellationToken = default);
    /// <summary>
    /// Actions may come back without an edit; pass them through ResolveCodeActionAsync before
    /// applying.
    /// </summary>
    Task<IReadOnlyList<LspCodeAction>> GetCodeActionsAsync(string filePath, int line, int column, CancellationToken cancellationToken = default);
    /// <summary>Completes a code action's edit when the server deferred it (codeAction/resolve).</summary>
    Task<LspCodeAction> ResolveCodeActionAsync(LspCodeAction action, CancellationToken cancellationToken = default);
    Task<LspSignatureHelp> GetSignatureHelpAsync(string filePath, int line, int column, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns edits rather than new text; feed them to ITextEditApplier to produce the formatted
    /// document.
    /// </summary>
    Task<IReadOnlyList<LspTextEdit>> GetFormattingAsync(string filePath, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LspDocumentSymbol>> GetDocumentSymbolsAsync(string filePath, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LspWorkspaceSymbol>> GetWorkspaceSymbolsAsync(string query, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LspFoldingRange>> GetFoldingRangesAsync(string filePath, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LspSelectionRange>> GetSelectionRangesAsync(string filePath, int line, int column, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LspSemanticToken>> GetSemanticTokensAsync(string filePath, CancellationToken cancellationToken = default);
    /// <summary>
    /// Restricts hints to the visible line span so large files are not computed whole.
    /// </summary>
    Task<IReadOnlyList<LspInlayHint>> GetInlayHintsAsync(string filePath, int startLine, int endLine, CancellationToken cancellationToken = default);
    /// <summary>
    /// Call hierarchy is two-step: prepare an item at a position, then query its incoming or
    /// outgoing calls.
    /// </summary>
    Task<IReadOnlyList<LspCallHierarchyItem>> PrepareCallHierarchyAsync(string filePath, int line, int column, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LspCallHierarchyEntry>> GetIncomingCallsAsync(LspCallHierarchyItem item, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<LspCallHierarchyEntry>> GetOutgoingCallsAsync(LspCallHierarchyItem item, CancellationToken cancellationToken = default);

    /// <summary>
    /// Stops the server process; after this IsRunning is expected to be false.
    /// </summary>
    Task StopAsync();
}
