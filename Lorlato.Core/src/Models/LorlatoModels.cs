namespace Lorlato.Core.Models;

/// <summary>
/// File kind detection for .lorlato files (README §6.5).
/// </summary>
public enum LorlatoFileKind
{
    /// <summary>
    /// Unknown is the result when a file matches none of the kinds.
    /// </summary>
    Unknown,
    Project,
    Solution,
    Installation
}

/// <summary>
/// For an Installation .lorlato file: whether downloaded models are visible to
/// the whole installation, or scoped per solution (README §6.5).
/// </summary>
public enum LorlatoConnectionScope
{
    Installation,
    Solution,
    Project
}

/// <summary>
/// CRDT Context Synchronizer (README §6.3.4): LSP-Native is preferred
/// whenever a language server is available; the rest are registered as
/// fallback/extension compactors.
/// </summary>
public enum CompactorType
{
    /// <summary>
    /// LspNative is preferred whenever a language server is running; the others act as fallbacks.
    /// </summary>
    Repomix,
    Code2Prompt,
    UniversalCtags,
    LspNative,
    Gitingest,
    /// <summary>No compactor chosen: the pipeline takes the first one available.</summary>
    None
}
