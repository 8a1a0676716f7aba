/*
 * Plain result and request types passed between the IDE views and its LSP client, MCP bridge, test
 * runner and tokenizer service. They hold only what those services fill in. Their read-only text
 * and count properties are recomputed from the stored values on every read, so they never go stale
 * after a set. Line and column properties start at 1 and are shown to the user as "Ln" numbers.
 */
namespace Lorlato.Core.Models;

// ---- LSP results (ILspClient) -----------------------------------------------------------

/// <summary>Text edits per file, as a rename or code action returns them.</summary>
public class LspWorkspaceEdit
{
    /// <summary>
    /// Keyed by the file as the server names it. Files walks this dictionary in its own order and
    /// builds new LspFileEdits wrappers around the same edit lists on each read.
    /// </summary>
    public Dictionary<string, List<LspTextEdit>> Changes { get; set; } = new();

    /// <summary>The changes file by file, as the code-action panel shows them.</summary>
    public IEnumerable<LspFileEdits> Files => Changes.Select(change => new LspFileEdits(change.Key, change.Value));
}

/// <summary>The text edits of one file of a workspace edit; FilePath may be the server's URI.</summary>
public sealed record LspFileEdits(string FilePath, List<LspTextEdit> Edits)
{
    public string FileName => Path.GetFileName(FilePath);
    /// <summary>
    /// One edit gives "1 edit", three give "3 edits".
    /// </summary>
    public string EditCountText => Edits.Count == 1 ? "1 edit" : $"{Edits.Count} edits";
}

public class LspCodeAction
{
    public string Title { get; set; } = string.Empty;
    public string? Kind { get; set; }
    public LspWorkspaceEdit? Edit { get; set; }
    public string? Command { get; set; }
    public bool IsPreferred { get; set; }
    /// <summary>
    /// Falls back to "action" when the server sent no kind or an empty one.
    /// </summary>
    public string KindText => string.IsNullOrEmpty(Kind) ? "action" : Kind;

    /// <summary>The server's own action as JSON, sent back unchanged to codeAction/resolve.</summary>
    public string? Data { get; set; }
}

public class LspSignatureHelp
{
    public string Label { get; set; } = string.Empty;
    public string Documentation { get; set; } = string.Empty;
    public List<LspParameterInfo> Parameters { get; set; } = [];
    public int ActiveParameter { get; set; }
}

public class LspDocumentSymbol
{
    public string Name { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public int Line { get; set; } = 1;
    public int Column { get; set; } = 1;
    public List<LspDocumentSymbol> Children { get; set; } = [];
    public string DisplayText => $"{Kind} {Name} (Ln {Line})";
}

public class LspWorkspaceSymbol
{
    public string Name { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public int Line { get; set; } = 1;
    public int Column { get; set; } = 1;
    public string ContainerName { get; set; } = string.Empty;
    /// <summary>
    /// Container "Foo" and name "Bar" give "Foo.Bar"; an empty container leaves just "Bar".
    /// </summary>
    public string QualifiedName => string.IsNullOrEmpty(ContainerName) ? Name : $"{ContainerName}.{Name}";
    public string LocationText => $"{Path.GetFileName(FilePath)}:{Line}";
}

public class LspFoldingRange
{
    public int StartLine { get; set; } = 1;
    public int EndLine { get; set; } = 1;
    public int StartOffset { get; set; }
    public string KindText { get; set; } = string.Empty;
    /// <summary>
    /// A range that starts and ends on the same line cannot be folded.
    /// </summary>
    public bool IsFoldable => EndLine > StartLine;
}

public class LspSelectionRange
{
    /// <summary>
    /// Parent points to the next larger enclosing range, so following Parent walks outward until it
    /// is null. Columns are set separately through init.
    /// </summary>
    public LspSelectionRange(int startLine, int endLine, LspSelectionRange? parent = null)
    {
        StartLine = startLine;
        EndLine = endLine;
        Parent = parent;
    }

    public int StartLine { get; }
    public int EndLine { get; }
    public LspSelectionRange? Parent { get; }
    public int StartColumn { get; init; } = 1;
    public int EndColumn { get; init; } = 1;
    public string RangeText => StartLine == EndLine ? $"Ln {StartLine}" : $"Ln {StartLine}–{EndLine}";
}

public class LspSemanticToken
{
    public int Line { get; set; } = 1;
    public int Column { get; set; } = 1;
    public int EndColumn { get; set; } = 1;
    public string TokenType { get; set; } = string.Empty;
}

public class LspInlayHint
{
    public int Line { get; set; } = 1;
    public int Column { get; set; } = 1;
    public string Label { get; set; } = string.Empty;
    public bool PaddingLeft { get; set; }
    public bool PaddingRight { get; set; }
}

/// <summary>A function the call hierarchy starts from.</summary>
public class LspCallHierarchyItem
{
    public string Name { get; set; } = string.Empty;
    public string FilePath { get; set; } = string.Empty;
    public int Line { get; set; } = 1;
    public int Column { get; set; } = 1;
    public string Detail { get; set; } = string.Empty;
    public string LocationText => $"{Path.GetFileName(FilePath)}:{Line}";

    /// <summary>The server's own item as JSON, sent back unchanged when asking for its calls.</summary>
    public string? Data { get; set; }
}

/// <summary>One incoming or outgoing call.</summary>
public class LspCallHierarchyEntry : LspCallHierarchyItem
{
    /// <summary>
    /// Direction and Kind can only be set here; the inherited properties stay settable afterwards.
    /// </summary>
    public LspCallHierarchyEntry(string name, string filePath, int line, int column, string direction, string kind, string detail)
    {
        Name = name;
        FilePath = filePath;
        Line = line;
        Column = column;
        Direction = direction;
        Kind = kind;
        Detail = detail;
    }

    public string Direction { get; }
    public string Kind { get; }

    /// <summary>The calling or called function, as the call-hierarchy rows read it.</summary>
    public LspCallHierarchyEntry Item => this;
}

// ---- MCP (IMcpServerBridge) --------------------------------------------------------------

public class McpToolDefinition
{
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    /// <summary>JSON schema of the tool's arguments.</summary>
    public string InputSchemaJson { get; set; } = "{\"type\":\"object\"}";
}

public class McpResourceDefinition
{
    public string Uri { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string MimeType { get; set; } = "text/plain";
}

public class McpToolCall
{
    public string ToolName { get; set; } = string.Empty;
    /// <summary>
    /// The default is an empty JSON object, i.e. a call with no arguments.
    /// </summary>
    public string ArgumentsJson { get; set; } = "{}";
}

public class McpToolResult
{
    public bool IsError { get; set; }
    public string Content { get; set; } = string.Empty;
}

/// <summary>An MCP server to start: a command with arguments and environment, or a URL.</summary>
public class McpServerDefinition
{
    public string Name { get; set; } = string.Empty;
    public string Command { get; set; } = string.Empty;
    public List<string> Arguments { get; set; } = [];
    public Dictionary<string, string> Environment { get; set; } = new();
    public string? Url { get; set; }
}

// ---- Tests (ITestRunner) -----------------------------------------------------------------

public class TestFrameworkDefinition
{
    public string Name { get; set; } = string.Empty;
    public string Command { get; set; } = string.Empty;
    public List<string> Arguments { get; set; } = [];

    /// <summary>File names whose presence in the root marks this framework.</summary>
    public List<string> MarkerFiles { get; set; } = [];
}

public class TestRunSummary
{
    public string FrameworkName { get; set; } = string.Empty;
    public List<TestCaseResult> Results { get; set; } = [];
    /// <summary>
    /// Each count re-scans Results on every read. An outcome other than these three is counted in
    /// none of them, and ExitCode is kept separately from the counts.
    /// </summary>
    public int Passed => Results.Count(r => r.Outcome == TestOutcome.Passed);
    public int Failed => Results.Count(r => r.Outcome == TestOutcome.Failed);
    public int Skipped => Results.Count(r => r.Outcome == TestOutcome.Skipped);
    public int ExitCode { get; set; }
    public TimeSpan Duration { get; set; }
    public string Output { get; set; } = string.Empty;
}

// ---- Tokens (ITokenizerService) ----------------------------------------------------------

/// <summary>Token counts of each part of a prompt against the model's context limit.</summary>
public class TokenBreakdown
{
    public int SystemPromptTokens { get; set; }
    public int ContextTokens { get; set; }
    public int HistoryTokens { get; set; }
    public int InputDraftTokens { get; set; }
    public int Limit { get; set; }
    /// <summary>
    /// Parts of 1000, 3000, 2000 and 500 tokens total 6500.
    /// </summary>
    public int TotalTokens => SystemPromptTokens + ContextTokens + HistoryTokens + InputDraftTokens;
    /// <summary>
    /// Clamped at zero: 6500 tokens against a limit of 8000 leave 1500, and against 6000 they leave
    /// 0.
    /// </summary>
    public int RemainingTokens => Math.Max(0, Limit - TotalTokens);
    /// <summary>
    /// A limit of zero or less reads as 0 so nothing divides by zero. Otherwise the value is capped
    /// at 1: 6500 of 8000 gives 0.8125, and 6500 of 6000 gives 1.0.
    /// </summary>
    public double UsedFraction => Limit <= 0 ? 0 : Math.Min(1.0, (double)TotalTokens / Limit);
}
