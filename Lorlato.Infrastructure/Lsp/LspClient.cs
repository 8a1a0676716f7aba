/*
 * Runs one language server as a child process and talks JSON-RPC to it through a MessageChannel
 * over the server's stdin and stdout. StartAsync must run first: it starts the process, the
 * background read loop and the initialize handshake, and every later call writes through the
 * channel it creates. Each request registers a completion source by id, which the read loop
 * completes from the matching reply. Diagnostics notifications fill per-file caches and complete
 * per-file waiters. The text and version last sent for each open file are kept, so ranges can be
 * turned into offsets and unchanged text is not sent again.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using static Lorlato.Infrastructure.Lsp.JsonRead;

namespace Lorlato.Infrastructure.Lsp;

/// <summary>
/// Speaks LSP (JSON-RPC 2.0) to one language server over its standard input and output.
/// Positions going out are zero-based; the models coming back are 1-based.
/// </summary>
public sealed class LspClient(LspServerDefinition definition) : ILspClient
{
    /// <summary>
    /// This is JSON-RPC's code for an unknown method; RequestAsync turns it into an empty result
    /// instead of an exception.
    /// </summary>
    private const int MethodNotFound = -32601;

    /// <summary>
    /// Indexed by the LSP SymbolKind number, which starts at 1. Index 0 is the empty name that Name
    /// returns for a missing or out-of-range kind.
    /// </summary>
    private static readonly string[] SymbolKinds =
    [
        "", "File", "Module", "Namespace", "Package", "Class", "Method", "Property", "Field", "Constructor",
        "Enum", "Interface", "Function", "Variable", "Constant", "String", "Number", "Boolean", "Array",
        "Object", "Key", "Null", "EnumMember", "Struct", "Event", "Operator", "TypeParameter",
    ];

    /// <summary>
    /// Indexed by CompletionItemKind, which also starts at 1 with Text. Slot 0 repeats "Text" so
    /// that Name's fallback still gives a name.
    /// </summary>
    private static readonly string[] CompletionKinds =
    [
        "Text", "Text", "Method", "Function", "Constructor", "Field", "Variable", "Class", "Interface",
        "Module", "Property", "Unit", "Value", "Enum", "Keyword", "Snippet", "Color", "File", "Reference",
        "Folder", "EnumMember", "Constant", "Struct", "Event", "Operator", "TypeParameter",
    ];

    /// <summary>
    /// These are the token types offered to the server in the client capabilities. Decoding uses
    /// the legend the server returns instead.
    /// </summary>
    private static readonly string[] TokenTypes =
    [
        "namespace", "type", "class", "enum", "interface", "struct", "typeParameter", "parameter", "variable",
        "property", "enumMember", "event", "function", "method", "macro", "keyword", "modifier", "comment",
        "string", "number", "regexp", "operator", "decorator",
    ];

    /// <summary>
    /// Requests still waiting for their reply, keyed by id. The read loop completes them, and each
    /// RequestAsync removes its own entry when it finishes.
    /// </summary>
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JsonElement>> _pending = new();
    /// <summary>
    /// The converted diagnostics for each file path, replaced as a whole on every publish.
    /// </summary>
    private readonly ConcurrentDictionary<string, IReadOnlyList<LspDiagnostic>> _diagnostics = new();
    // The diagnostics as published, which a code action request hands back to the server.
    private readonly ConcurrentDictionary<string, JsonElement> _publishedDiagnostics = new();
    /// <summary>
    /// The text and version last sent for each open file. ChangeDocumentAsync numbers new versions
    /// from here, and the text is used to compute offsets for folding ranges and diagnostics.
    /// </summary>
    private readonly ConcurrentDictionary<string, (string Text, int Version)> _documents = new();
    // Per file, done once the diagnostics of the text last sent are published.
    private readonly ConcurrentDictionary<string, TaskCompletionSource> _publishes = new();
    private readonly TextEditApplier _applier = new();
    private Process? _process;
    /// <summary>
    /// Set by StartAsync. Every request and notification dereferences it, so none may be sent
    /// before a successful start.
    /// </summary>
    private MessageChannel? _channel;
    /// <summary>
    /// The server's capabilities from the initialize reply. It stays default when none were sent,
    /// which the JsonRead helpers read as empty.
    /// </summary>
    private JsonElement _capabilities;
    /// <summary>
    /// Incremented atomically for each request, so ids start at 1 and are not reused within one
    /// client.
    /// </summary>
    private int _nextId;

    public LspServerDefinition Definition { get; } = definition;
    public bool IsRunning => _process is { HasExited: false };

    public event Action<string, IReadOnlyList<LspDiagnostic>>? DiagnosticsPublished;

    /// <summary>
    /// Returns false without throwing when the command cannot be found or the process does not
    /// start. An error reply to initialize throws from RequestAsync.
    /// </summary>
    public async Task<bool> StartAsync(string workspaceRoot, CancellationToken cancellationToken = default)
    {
        var executable = ExecutableLocator.Find(Definition.Command);
        if (executable is null)
            return false;

        var start = new ProcessStartInfo(executable)
        {
            WorkingDirectory = workspaceRoot,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        // Arguments go through ArgumentList one by one, so each one reaches the server as a single
        // argument however many spaces it contains.
        Definition.Arguments.ForEach(start.ArgumentList.Add);
        _process = Process.Start(start);
        if (_process is null)
            return false;

        // Stderr is drained so a chatty server never blocks on a full pipe.
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginErrorReadLine();
        // Messages are read from the server's stdout and written to its stdin.
        _channel = new MessageChannel(_process.StandardOutput.BaseStream, _process.StandardInput.BaseStream);
        // The read loop has to be running before initialize is sent, because only the read loop
        // completes that reply.
        _ = Task.Run(ReadLoopAsync);

        var rootUri = ToUri(workspaceRoot);
        var result = await RequestAsync("initialize", new JsonObject
        {
            ["processId"] = Environment.ProcessId,
            ["rootUri"] = rootUri,
            ["rootPath"] = workspaceRoot,
            ["workspaceFolders"] = new JsonArray(new JsonObject { ["uri"] = rootUri, ["name"] = Path.GetFileName(workspaceRoot) }),
            ["capabilities"] = ClientCapabilities(),
        }, cancellationToken);
        // The protocol has the client send initialized once the initialize reply has arrived, and
        // before any other request.
        _capabilities = result.TryGetProperty("capabilities", out var capabilities) ? capabilities : default;
        await NotifyAsync("initialized", new JsonObject(), cancellationToken);
        return true;
    }

    public Task OpenDocumentAsync(string filePath, string text, CancellationToken cancellationToken = default)
    {
        // Each open gets a fresh waiter, so GetCodeActionsAsync waits for the diagnostics of this
        // text rather than an earlier text.
        _publishes[filePath] = new(TaskCreationOptions.RunContinuationsAsynchronously);
        // Opening restarts the version at 1, even for a file that was opened before.
        _documents[filePath] = (text, 1);
        return NotifyAsync("textDocument/didOpen", new JsonObject
        {
            ["textDocument"] = new JsonObject
            {
                ["uri"] = ToUri(filePath), ["languageId"] = Definition.LanguageId, ["version"] = 1, ["text"] = text,
            },
        }, cancellationToken);
    }

    public Task ChangeDocumentAsync(string filePath, string text, CancellationToken cancellationToken = default)
    {
        // For a file never opened, open is the default tuple with a null Text, so any text differs
        // from it and is sent as version 1. A file held at version 3 that gets new text is sent as
        // version 4.
        var version = _documents.TryGetValue(filePath, out var open) ? open.Version + 1 : 1;
        // Text the server already holds is not sent again, so the diagnostics published for it still count.
        if (open.Text == text)
            return Task.CompletedTask;
        // The waiter is replaced before sending, so a publish tagged with the previous version
        // cannot complete it.
        _publishes[filePath] = new(TaskCreationOptions.RunContinuationsAsynchronously);
        _documents[filePath] = (text, version);
        // The whole text is sent as a single change with no range, which replaces the server's
        // copy.
        return NotifyAsync("textDocument/didChange", new JsonObject
        {
            ["textDocument"] = new JsonObject { ["uri"] = ToUri(filePath), ["version"] = version },
            ["contentChanges"] = new JsonArray(new JsonObject { ["text"] = text }),
        }, cancellationToken);
    }

    public Task CloseDocumentAsync(string filePath, CancellationToken cancellationToken = default)
    {
        // Only the text and version are forgotten; the file's diagnostics and publish waiter stay
        // in their maps.
        _documents.TryRemove(filePath, out _);
        return NotifyAsync("textDocument/didClose", new JsonObject { ["textDocument"] = Document(filePath) }, cancellationToken);
    }

    /// <summary>
    /// Answers from the last publishDiagnostics received for the path, without asking the server. A
    /// file with none yet gives an empty list.
    /// </summary>
    public Task<IReadOnlyList<LspDiagnostic>> GetDiagnosticsAsync(string filePath, CancellationToken cancellationToken = default)
        => Task.FromResult(_diagnostics.TryGetValue(filePath, out var list) ? list : (IReadOnlyList<LspDiagnostic>)[]);

    public async Task<IReadOnlyList<LspCompletionItem>> GetCompletionsAsync(string filePath, int line, int column, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("textDocument/completion", Position(filePath, line, column), cancellationToken);
        // The result may be a CompletionList holding an items array, or a bare array. Items reads
        // either one, and a null result gives no items.
        var items = result.ValueKind == JsonValueKind.Object && result.TryGetProperty("items", out var list) ? list : result;
        return Items(items).Select(item => new LspCompletionItem
        {
            Label = Str(item, "label"),
            Detail = Str(item, "detail"),
            Kind = Name(CompletionKinds, Int(item, "kind")),
            // A text edit's new text comes before the insert text.
            InsertText = item.TryGetProperty("textEdit", out var edit) ? Str(edit, "newText") : Str(item, "insertText"),
            FilterText = Str(item, "filterText"),
            Documentation = item.TryGetProperty("documentation", out var doc) ? Markup(doc) : string.Empty,
        }).ToList();
    }

    public async Task<LspLocation> GetDefinitionAsync(string filePath, int line, int column, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("textDocument/definition", Position(filePath, line, column), cancellationToken);
        // Only the first location is used; with no result an empty LspLocation is returned.
        return Locations(result).FirstOrDefault() ?? new LspLocation();
    }

    public async Task<IReadOnlyList<LspLocation>> GetReferencesAsync(string filePath, int line, int column, CancellationToken cancellationToken = default)
    {
        var parameters = Position(filePath, line, column);
        parameters["context"] = new JsonObject { ["includeDeclaration"] = true };
        return Locations(await RequestAsync("textDocument/references", parameters, cancellationToken)).ToList();
    }

    public async Task<LspHover> GetHoverAsync(string filePath, int line, int column, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("textDocument/hover", Position(filePath, line, column), cancellationToken);
        // A null hover, or one without contents, gives an empty hover.
        if (result.ValueKind != JsonValueKind.Object || !result.TryGetProperty("contents", out var contents))
            return new LspHover();
        // Only a MarkupContent of kind plaintext is shown as plain text. Bare strings, arrays and
        // MarkedString objects count as Markdown.
        return new LspHover
        {
            Content = Markup(contents),
            IsMarkdown = contents.ValueKind != JsonValueKind.Object || Str(contents, "kind") != "plaintext",
        };
    }

    public async Task<LspWorkspaceEdit> GetRenameAsync(string filePath, int line, int column, string newName, CancellationToken cancellationToken = default)
    {
        var parameters = Position(filePath, line, column);
        parameters["newName"] = newName;
        return WorkspaceEdit(await RequestAsync("textDocument/rename", parameters, cancellationToken));
    }

    public async Task<IReadOnlyList<LspCodeAction>> GetCodeActionsAsync(string filePath, int line, int column, CancellationToken cancellationToken = default)
    {
        // The diagnostics whose range holds the position go with it: a server offers their fixes. They
        // are the ones published for the text last sent, waited for a while.
        if (_publishes.TryGetValue(filePath, out var published))
            await Task.WhenAny(published.Task, Task.Delay(TimeSpan.FromSeconds(5), cancellationToken));
        // The stored JSON of the last publish is filtered by the position passed in, which Covers
        // compares as zero-based. Each match is parsed again into a JsonNode so the request holds
        // its own copy. If no publish arrives, the wait ends after five seconds and the list is
        // empty. Cancelling only ends the wait early, because WhenAny does not throw.
        var atPosition = Items(_publishedDiagnostics.GetValueOrDefault(filePath))
            .Where(d => Covers(d.GetProperty("range"), line, column))
            .Select(d => JsonNode.Parse(d.GetRawText()));
        // The range is empty, with start and end both at the caret.
        var result = await RequestAsync("textDocument/codeAction", new JsonObject
        {
            ["textDocument"] = Document(filePath),
            ["range"] = new JsonObject { ["start"] = Pos(line, column), ["end"] = Pos(line, column) },
            ["context"] = new JsonObject { ["diagnostics"] = new JsonArray(atPosition.ToArray()) },
        }, cancellationToken);
        return Items(result).Select(CodeAction).ToList();
    }

    /// <summary>
    /// An action that already has an edit, or that has no raw form, is returned unchanged.
    /// Otherwise the raw JSON that CodeAction saved is sent back whole.
    /// </summary>
    public async Task<LspCodeAction> ResolveCodeActionAsync(LspCodeAction action, CancellationToken cancellationToken = default)
    {
        // Without the server's own form there is nothing it could resolve.
        if (action.Data is null || action.Edit is not null)
            return action;
        var result = await RequestAsync("codeAction/resolve", JsonNode.Parse(action.Data), cancellationToken);
        // A reply that is not an object keeps the original action.
        return result.ValueKind == JsonValueKind.Object ? CodeAction(result) : action;
    }

    public async Task<LspSignatureHelp> GetSignatureHelpAsync(string filePath, int line, int column, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("textDocument/signatureHelp", Position(filePath, line, column), cancellationToken);
        var signatures = Items(Prop(result, "signatures")).ToList();
        if (signatures.Count == 0)
            return new LspSignatureHelp();

        // activeSignature is clamped into range: with 3 signatures and activeSignature 7 the index
        // is 2, and a missing value gives 0.
        var signature = signatures[Math.Clamp(Int(result, "activeSignature"), 0, signatures.Count - 1)];
        var label = Str(signature, "label");
        // A signature's own activeParameter takes precedence over the one on the whole result. For
        // offset labels, "void f(int x)" with [7, 12] gives "int x".
        return new LspSignatureHelp
        {
            Label = label,
            Documentation = signature.TryGetProperty("documentation", out var doc) ? Markup(doc) : string.Empty,
            ActiveParameter = signature.TryGetProperty("activeParameter", out var active) ? active.GetInt32() : Int(result, "activeParameter"),
            Parameters = Items(Prop(signature, "parameters")).Select(p => new LspParameterInfo
            {
                // A label may be given as [start, end] offsets into the signature label.
                Label = p.GetProperty("label") is { ValueKind: JsonValueKind.Array } span
                    ? label[span[0].GetInt32()..span[1].GetInt32()]
                    : Str(p, "label"),
                Documentation = p.TryGetProperty("documentation", out var pd) ? Markup(pd) : string.Empty,
            }).ToList(),
        };
    }

    public async Task<IReadOnlyList<LspTextEdit>> GetFormattingAsync(string filePath, CancellationToken cancellationToken = default)
    {
        // Formatting always asks for four spaces per indent level.
        var result = await RequestAsync("textDocument/formatting", new JsonObject
        {
            ["textDocument"] = Document(filePath),
            ["options"] = new JsonObject { ["tabSize"] = 4, ["insertSpaces"] = true },
        }, cancellationToken);
        // The edits come back converted to 1-based positions and are not applied here.
        return Items(result).Select(TextEdit).ToList();
    }

    public async Task<IReadOnlyList<LspDocumentSymbol>> GetDocumentSymbolsAsync(string filePath, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("textDocument/documentSymbol", new JsonObject { ["textDocument"] = Document(filePath) }, cancellationToken);
        // Nested DocumentSymbols keep their children; flat SymbolInformation entries become
        // symbols without children.
        return Items(result).Select(DocumentSymbol).ToList();
    }

    public async Task<IReadOnlyList<LspWorkspaceSymbol>> GetWorkspaceSymbolsAsync(string query, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("workspace/symbol", new JsonObject { ["query"] = query }, cancellationToken);
        return Items(result).Select(symbol =>
        {
            var location = symbol.GetProperty("location");
            var (line, column) = location.TryGetProperty("range", out var range) ? Start(range) : (1, 1);
            return new LspWorkspaceSymbol
            {
                Name = Str(symbol, "name"), Kind = Name(SymbolKinds, Int(symbol, "kind")),
                FilePath = ToPath(Str(location, "uri")), Line = line, Column = column, ContainerName = Str(symbol, "containerName"),
            };
        }).ToList();
    }

    public async Task<IReadOnlyList<LspFoldingRange>> GetFoldingRangesAsync(string filePath, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("textDocument/foldingRange", new JsonObject { ["textDocument"] = Document(filePath) }, cancellationToken);
        // Offsets are computed on the text last sent for the file, or on an empty text if the file
        // was never opened.
        var text = _documents.TryGetValue(filePath, out var open) ? open.Text : string.Empty;
        // Line numbers are shifted to 1-based, but ToOffset is given the zero-based values as the
        // server sent them.
        return Items(result).Select(range => new LspFoldingRange
        {
            StartLine = Int(range, "startLine") + 1,
            EndLine = Int(range, "endLine") + 1,
            StartOffset = _applier.ToOffset(text, Int(range, "startLine"), Int(range, "startCharacter")),
            KindText = Str(range, "kind"),
        }).ToList();
    }

    public async Task<IReadOnlyList<LspSelectionRange>> GetSelectionRangesAsync(string filePath, int line, int column, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("textDocument/selectionRange", new JsonObject
        {
            ["textDocument"] = Document(filePath),
            ["positions"] = new JsonArray(Pos(line, column)),
        }, cancellationToken);
        // One chain per position asked for; it is returned innermost first, each linked to the
        // range around it.
        var chain = new List<JsonElement>();
        // The walk starts at the first result and follows parent until the value is not an object;
        // a missing parent reads as Undefined. Word inside expression inside statement gives the
        // chain [word, expression, statement].
        for (var node = Items(result).FirstOrDefault(); node.ValueKind == JsonValueKind.Object; node = Prop(node, "parent"))
            chain.Add(node.GetProperty("range"));

        var ranges = new List<LspSelectionRange>();
        LspSelectionRange? parent = null;
        // The chain is built from the outermost range inward so each range can point at the one
        // around it, which already exists. For [word, expr, stmt]: stmt gets parent null, expr
        // gets parent stmt, word gets parent expr. Insert(0) keeps the returned list innermost
        // first.
        for (var i = chain.Count - 1; i >= 0; i--)
        {
            var (startLine, startColumn) = Start(chain[i]);
            var (endLine, endColumn) = End(chain[i]);
            parent = new LspSelectionRange(startLine, endLine, parent) { StartColumn = startColumn, EndColumn = endColumn };
            ranges.Insert(0, parent);
        }

        return ranges;
    }

    public async Task<IReadOnlyList<LspSemanticToken>> GetSemanticTokensAsync(string filePath, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("textDocument/semanticTokens/full", new JsonObject { ["textDocument"] = Document(filePath) }, cancellationToken);
        // Token type numbers index the legend the server declared in its capabilities. A number
        // beyond the legend gives an empty type.
        var legend = Items(Prop(Prop(Prop(_capabilities, "semanticTokensProvider"), "legend"), "tokenTypes"))
            .Select(t => t.GetString() ?? string.Empty).ToArray();
        var data = Items(Prop(result, "data")).Select(n => n.GetInt32()).ToArray();

        // Five numbers a token: line delta, start delta (relative on the same line), length, type, modifiers.
        var tokens = new List<LspSemanticToken>();
        int line = 0, start = 0;
        // Only complete groups of five are read; any extra numbers at the end are ignored.
        for (var i = 0; i + 4 < data.Length; i += 5)
        {
            start = data[i] == 0 ? start + data[i + 1] : data[i + 1];
            line += data[i];
            tokens.Add(new LspSemanticToken
            {
                Line = line + 1, Column = start + 1, EndColumn = start + 1 + data[i + 2],
                TokenType = data[i + 3] < legend.Length ? legend[data[i + 3]] : string.Empty,
            });
        }

        return tokens;
    }

    public async Task<IReadOnlyList<LspInlayHint>> GetInlayHintsAsync(string filePath, int startLine, int endLine, CancellationToken cancellationToken = default)
    {
        // The range runs to the start of the line after endLine, so the last line is covered
        // whole. Both lines are sent as given, that is, zero-based.
        var result = await RequestAsync("textDocument/inlayHint", new JsonObject
        {
            ["textDocument"] = Document(filePath),
            ["range"] = new JsonObject { ["start"] = Pos(startLine, 0), ["end"] = Pos(endLine + 1, 0) },
        }, cancellationToken);
        return Items(result).Select(hint =>
        {
            var label = hint.GetProperty("label");
            return new LspInlayHint
            {
                Line = Int(hint.GetProperty("position"), "line") + 1,
                Column = Int(hint.GetProperty("position"), "character") + 1,
                // A label may come in parts, each with its own value.
                Label = label.ValueKind == JsonValueKind.Array ? string.Concat(Items(label).Select(p => Str(p, "value"))) : label.GetString() ?? string.Empty,
                PaddingLeft = Bool(hint, "paddingLeft"),
                PaddingRight = Bool(hint, "paddingRight"),
            };
        }).ToList();
    }

    public async Task<IReadOnlyList<LspCallHierarchyItem>> PrepareCallHierarchyAsync(string filePath, int line, int column, CancellationToken cancellationToken = default)
    {
        var result = await RequestAsync("textDocument/prepareCallHierarchy", Position(filePath, line, column), cancellationToken);
        return Items(result).Select(item =>
        {
            var (itemLine, itemColumn) = Start(item.GetProperty("selectionRange"));
            // Data keeps the item's raw JSON so the incoming and outgoing call requests can send
            // it back to the server unchanged.
            return new LspCallHierarchyItem
            {
                Name = Str(item, "name"), FilePath = ToPath(Str(item, "uri")), Line = itemLine, Column = itemColumn,
                Detail = Str(item, "detail"), Data = item.GetRawText(),
            };
        }).ToList();
    }

    /// <summary>
    /// Incoming calls name their caller in "from", and outgoing calls name their callee in "to".
    /// </summary>
    public Task<IReadOnlyList<LspCallHierarchyEntry>> GetIncomingCallsAsync(LspCallHierarchyItem item, CancellationToken cancellationToken = default)
        => CallsAsync("incoming", "from", item, cancellationToken);

    public Task<IReadOnlyList<LspCallHierarchyEntry>> GetOutgoingCallsAsync(LspCallHierarchyItem item, CancellationToken cancellationToken = default)
        => CallsAsync("outgoing", "to", item, cancellationToken);

    /// <summary>
    /// The graceful path is a shutdown request, the exit notification and a wait for the process to
    /// end, all sharing one five-second budget. A timeout, a broken pipe or an invalid process
    /// state falls through to the kill.
    /// </summary>
    public async Task StopAsync()
    {
        if (_process is null)
            return;
        try
        {
            if (IsRunning)
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await RequestAsync("shutdown", null, timeout.Token);
                await NotifyAsync("exit", null, timeout.Token);
                await _process.WaitForExitAsync(timeout.Token);
            }
        }
        catch (Exception e) when (e is OperationCanceledException or IOException or InvalidOperationException)
        {
            // A server that will not shut down in time is killed below.
        }
        finally
        {
            // Anything still running is killed along with its child processes. The process is then
            // disposed and cleared, so a second StopAsync returns at once.
            if (IsRunning)
                _process.Kill(entireProcessTree: true);
            _process.Dispose();
            _process = null;
        }
    }

    public async ValueTask DisposeAsync() => await StopAsync();

    private async Task<IReadOnlyList<LspCallHierarchyEntry>> CallsAsync(string direction, string end, LspCallHierarchyItem item, CancellationToken cancellationToken)
    {
        // The item's saved raw JSON is sent back, or an empty object when it has none.
        var result = await RequestAsync($"callHierarchy/{direction}Calls", new JsonObject { ["item"] = JsonNode.Parse(item.Data ?? "{}") }, cancellationToken);
        return Items(result).Select(call =>
        {
            var other = call.GetProperty(end);
            var (line, column) = Start(other.GetProperty("selectionRange"));
            return new LspCallHierarchyEntry(Str(other, "name"), ToPath(Str(other, "uri")), line, column,
                direction, Name(SymbolKinds, Int(other, "kind")), Str(other, "detail")) { Data = other.GetRawText() };
        }).ToList();
    }

    private async Task<JsonElement> RequestAsync(string method, JsonNode? parameters, CancellationToken cancellationToken)
    {
        var id = Interlocked.Increment(ref _nextId);
        var reply = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        // The waiter is registered before writing, so even a very fast reply finds it in the map.
        _pending[id] = reply;
        try
        {
            await _channel!.WriteAsync(Message(method, parameters, id), cancellationToken);
            // Cancellation only cancels the wait. The registration is disposed once the reply
            // arrives or the wait ends.
            using (cancellationToken.Register(() => reply.TrySetCanceled(cancellationToken)))
            {
                // Without an error, the result is returned; a missing result gives default. A null
                // result gives a Null element, which Items treats as empty.
                var message = await reply.Task;
                if (!message.TryGetProperty("error", out var error))
                    return message.TryGetProperty("result", out var result) ? result : default;
                // A feature the server does not offer gives no results rather than an error.
                if (Int(error, "code") == MethodNotFound)
                    return default;
                // Any other error code throws, with the method name and the server's message.
                throw new InvalidOperationException($"{method}: {Str(error, "message")}");
            }
        }
        catch (OperationCanceledException) when (IsRunning)
        {
            // If the server is still running, it is told to cancel the request without waiting for
            // the write, and the cancellation is rethrown to the caller.
            _ = NotifyAsync("$/cancelRequest", new JsonObject { ["id"] = id }, CancellationToken.None);
            throw;
        }
        finally
        {
            // The pending entry is removed on every path, so a late reply finds no waiter and is
            // dropped.
            _pending.TryRemove(id, out _);
        }
    }

    private Task NotifyAsync(string method, JsonNode? parameters, CancellationToken cancellationToken)
        => _channel!.WriteAsync(Message(method, parameters, null), cancellationToken);

    /// <summary>A request (with an id) or notification; params are left out when there are none.</summary>
    private static JsonObject Message(string method, JsonNode? parameters, int? id)
    {
        var message = new JsonObject { ["jsonrpc"] = "2.0", ["method"] = method };
        if (id is not null)
            message["id"] = id;
        if (parameters is not null)
            message["params"] = parameters;
        return message;
    }

    /// <summary>
    /// Reads until ReadAsync returns null. A message without a method is a reply, matched by its
    /// numeric id. One with a method and an id is a server request that gets answered. Of the
    /// notifications, only publishDiagnostics is handled; the rest are dropped.
    /// </summary>
    private async Task ReadLoopAsync()
    {
        try
        {
            while (await _channel!.ReadAsync() is { } message)
            {
                var hasId = message.TryGetProperty("id", out var id);
                if (!message.TryGetProperty("method", out var method))
                {
                    // A reply whose id is not a number, or is no longer pending, is dropped.
                    if (hasId && id.ValueKind == JsonValueKind.Number && _pending.TryGetValue(id.GetInt32(), out var reply))
                        reply.TrySetResult(message);
                }
                else if (hasId)
                {
                    // The answer is awaited inside the loop, so reading pauses until it has been
                    // written.
                    await AnswerServerRequestAsync(id, method.GetString(), Prop(message, "params"));
                }
                else if (method.GetString() == "textDocument/publishDiagnostics")
                {
                    PublishDiagnostics(message.GetProperty("params"));
                }
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or JsonException or EndOfStreamException)
        {
            // The server went away; the pending requests fail below.
        }

        // When the stream ends or breaks, every request still waiting fails with an IOException
        // instead of hanging.
        foreach (var reply in _pending.Values)
            reply.TrySetException(new IOException($"{Definition.Name} closed its output."));
    }

    /// <summary>
    /// The server may ask for settings or to register capabilities; it gets one empty setting per
    /// item asked for, and null otherwise.
    /// </summary>
    private Task AnswerServerRequestAsync(JsonElement id, string? method, JsonElement parameters)
    {
        // A request for three settings gets [null, null, null]. Every other server request, such
        // as a capability registration, gets a null result.
        JsonNode? result = method == "workspace/configuration"
            ? new JsonArray(Items(Prop(parameters, "items")).Select(_ => (JsonNode?)null).ToArray())
            : null;
        // The id is copied as raw JSON, so a string id and a numeric id are both echoed back in
        // their own form.
        return _channel!.WriteAsync(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = JsonNode.Parse(id.GetRawText()), ["result"] = result });
    }

    private void PublishDiagnostics(JsonElement parameters)
    {
        var path = ToPath(Str(parameters, "uri"));
        // For a file that is not open, the text is empty and the tuple is default, so its version
        // is 0.
        var text = _documents.TryGetValue(path, out var open) ? open.Text : string.Empty;
        var list = Items(Prop(parameters, "diagnostics")).Select(d =>
        {
            var range = d.GetProperty("range");
            var (line, column) = Start(range);
            // For a range that runs onto later lines, the length is measured with ToOffset on the
            // sent text, from the start column to the end of the first line.
            var (endLine, endColumn) = End(range);
            // A range running onto later lines is underlined to the end of its first line.
            var length = endLine == line
                ? endColumn - column
                : _applier.ToOffset(text, line - 1, int.MaxValue) - _applier.ToOffset(text, line - 1, column - 1);
            // Length is at least 1, so an empty range still marks one character. Severity 2
            // (Warning) becomes 1, and values outside 1 to 4 are clamped into range.
            return new LspDiagnostic
            {
                FilePath = path, Line = line, Column = column, Length = Math.Max(1, length),
                Message = Str(d, "message"), Source = Str(d, "source"),
                Code = d.TryGetProperty("code", out var code) ? code.ToString() : string.Empty,
                // LSP counts severity from 1 (Error); a missing severity is taken as an error.
                Severity = (DiagnosticSeverity)Math.Clamp(Int(d, "severity", 1) - 1, 0, 3),
            };
        }).ToList();
        // Both caches are updated before the event is raised, so a handler that calls
        // GetDiagnosticsAsync sees the new list.
        _diagnostics[path] = list;
        _publishedDiagnostics[path] = Prop(parameters, "diagnostics");
        DiagnosticsPublished?.Invoke(path, list);
        // Only a publish for the version last sent completes the waiter: a publish for version 2
        // while 3 was sent leaves code actions waiting. A publish without a version counts as
        // current, because the fallback is the open version.
        if (Int(parameters, "version", open.Version) == open.Version)
            _publishes.GetValueOrDefault(path)?.TrySetResult();
    }

    /// <summary>
    /// Declares only the features this client reads back. Because configuration is declared,
    /// servers may send workspace/configuration, which AnswerServerRequestAsync answers. Semantic
    /// tokens are requested in full in the relative format, and code actions as literals whose edit
    /// can be resolved later.
    /// </summary>
    private static JsonObject ClientCapabilities() => new()
    {
        ["workspace"] = new JsonObject
        {
            ["configuration"] = true, ["workspaceFolders"] = true, ["symbol"] = new JsonObject(),
            ["workspaceEdit"] = new JsonObject { ["documentChanges"] = true },
        },
        ["textDocument"] = new JsonObject
        {
            ["synchronization"] = new JsonObject { ["didSave"] = false },
            ["completion"] = new JsonObject { ["completionItem"] = new JsonObject { ["documentationFormat"] = new JsonArray("markdown", "plaintext") } },
            ["hover"] = new JsonObject { ["contentFormat"] = new JsonArray("markdown", "plaintext") },
            ["definition"] = new JsonObject(), ["references"] = new JsonObject(), ["rename"] = new JsonObject(),
            ["codeAction"] = new JsonObject
            {
                ["codeActionLiteralSupport"] = new JsonObject { ["codeActionKind"] = new JsonObject { ["valueSet"] = new JsonArray("", "quickfix", "refactor", "source") } },
                ["resolveSupport"] = new JsonObject { ["properties"] = new JsonArray("edit") },
                ["isPreferredSupport"] = true,
            },
            ["signatureHelp"] = new JsonObject { ["signatureInformation"] = new JsonObject { ["parameterInformation"] = new JsonObject { ["labelOffsetSupport"] = true } } },
            ["formatting"] = new JsonObject(),
            ["documentSymbol"] = new JsonObject { ["hierarchicalDocumentSymbolSupport"] = true },
            ["foldingRange"] = new JsonObject(), ["selectionRange"] = new JsonObject(),
            ["semanticTokens"] = new JsonObject
            {
                ["requests"] = new JsonObject { ["full"] = true },
                ["tokenTypes"] = new JsonArray(TokenTypes.Select(t => (JsonNode?)t).ToArray()),
                ["tokenModifiers"] = new JsonArray(), ["formats"] = new JsonArray("relative"),
            },
            ["inlayHint"] = new JsonObject(), ["callHierarchy"] = new JsonObject(),
            ["publishDiagnostics"] = new JsonObject(),
        },
    };

    /// <summary>
    /// Data keeps the whole action as raw JSON so ResolveCodeActionAsync can send it back.
    /// </summary>
    private LspCodeAction CodeAction(JsonElement action)
    {
        // A bare Command has its command name as a string; a CodeAction nests its command.
        var command = Prop(action, "command");
        return new LspCodeAction
        {
            Title = Str(action, "title"),
            Kind = action.TryGetProperty("kind", out var kind) ? kind.GetString() : null,
            Edit = action.TryGetProperty("edit", out var edit) ? WorkspaceEdit(edit) : null,
            Command = command.ValueKind switch
            {
                JsonValueKind.String => command.GetString(),
                JsonValueKind.Object => Str(command, "command"),
                _ => null,
            },
            IsPreferred = Bool(action, "isPreferred"),
            Data = action.GetRawText(),
        };
    }

    /// <summary>
    /// Both edit forms are merged into one map keyed by local path. For a file named in both, the
    /// documentChanges edits are appended after its changes edits. An edit that is not an object
    /// gives an empty map.
    /// </summary>
    private LspWorkspaceEdit WorkspaceEdit(JsonElement edit)
    {
        var changes = new Dictionary<string, List<LspTextEdit>>();
        if (edit.ValueKind != JsonValueKind.Object)
            return new LspWorkspaceEdit { Changes = changes };

        if (edit.TryGetProperty("changes", out var byUri))
        {
            foreach (var file in byUri.EnumerateObject())
                changes[ToPath(file.Name)] = Items(file.Value).Select(TextEdit).ToList();
        }

        // documentChanges also holds file creates, renames and deletes; only text edits are kept.
        foreach (var change in Items(Prop(edit, "documentChanges")).Where(c => c.TryGetProperty("textDocument", out _)))
        {
            var path = ToPath(Str(change.GetProperty("textDocument"), "uri"));
            if (!changes.TryGetValue(path, out var edits))
                changes[path] = edits = [];
            edits.AddRange(Items(Prop(change, "edits")).Select(TextEdit));
        }

        return new LspWorkspaceEdit { Changes = changes };
    }

    private static LspTextEdit TextEdit(JsonElement edit)
    {
        var range = edit.GetProperty("range");
        var (startLine, startColumn) = Start(range);
        var (endLine, endColumn) = End(range);
        return new LspTextEdit
        {
            StartLine = startLine, StartColumn = startColumn, EndLine = endLine, EndColumn = endColumn,
            NewText = Str(edit, "newText"),
        };
    }

    private static LspDocumentSymbol DocumentSymbol(JsonElement symbol)
    {
        // A flat SymbolInformation carries a location; a DocumentSymbol its own ranges and children.
        var range = symbol.TryGetProperty("selectionRange", out var selection)
            ? selection
            : symbol.GetProperty("location").GetProperty("range");
        var (line, column) = Start(range);
        return new LspDocumentSymbol
        {
            Name = Str(symbol, "name"), Kind = Name(SymbolKinds, Int(symbol, "kind")), Line = line, Column = column,
            Children = Items(Prop(symbol, "children")).Select(DocumentSymbol).ToList(),
        };
    }

    private static IEnumerable<LspLocation> Locations(JsonElement result)
    {
        // A single Location object is wrapped in an array. Arrays are read as they are, and a null
        // result gives no locations.
        var items = result.ValueKind == JsonValueKind.Object ? new[] { result } : Items(result);
        foreach (var item in items)
        {
            // A LocationLink names its target; a Location its own uri and range.
            var isLink = item.TryGetProperty("targetUri", out var targetUri);
            // For a link, the position comes from the target's selection range rather than its
            // full range.
            var (line, column) = Start(item.GetProperty(isLink ? "targetSelectionRange" : "range"));
            yield return new LspLocation
            {
                FilePath = ToPath(isLink ? targetUri.GetString()! : Str(item, "uri")), Line = line, Column = column,
            };
        }
    }

    /// <summary>MarkupContent, a MarkedString, or a list of MarkedStrings, as one text.</summary>
    private static string Markup(JsonElement content) => content.ValueKind switch
    {
        JsonValueKind.String => content.GetString() ?? string.Empty,
        JsonValueKind.Object => Str(content, "value"),
        JsonValueKind.Array => string.Join("\n\n", Items(content).Select(Markup)),
        _ => string.Empty,
    };

    private JsonObject Document(string filePath) => new() { ["uri"] = ToUri(filePath) };

    private JsonObject Position(string filePath, int line, int column)
        => new() { ["textDocument"] = Document(filePath), ["position"] = Pos(line, column) };

    private static JsonObject Pos(int line, int column) => new() { ["line"] = line, ["character"] = column };

    /// <summary>Whether the range, zero-based as sent, holds the zero-based position.</summary>
    private static bool Covers(JsonElement range, int line, int column)
    {
        var (start, end) = (range.GetProperty("start"), range.GetProperty("end"));
        // Tuples compare line first and then column, and both ends are inclusive. For the range
        // (2,4)–(2,9), the position (2,9) is covered but (3,0) is not.
        return (Int(start, "line"), Int(start, "character")).CompareTo((line, column)) <= 0
            && (line, column).CompareTo((Int(end, "line"), Int(end, "character"))) <= 0;
    }

    private static (int Line, int Column) Start(JsonElement range) => OneBased(range.GetProperty("start"));
    private static (int Line, int Column) End(JsonElement range) => OneBased(range.GetProperty("end"));
    /// <summary>
    /// A missing line or character reads as 0, so that position becomes (1, 1).
    /// </summary>
    private static (int, int) OneBased(JsonElement position) => (Int(position, "line") + 1, Int(position, "character") + 1);

    /// <summary>
    /// Kind numbers outside 1 to Length−1, including 0 and negative values, give names[0].
    /// </summary>
    private static string Name(string[] names, int index) => index > 0 && index < names.Length ? names[index] : names[0];

    private static string ToUri(string path) => new Uri(Path.GetFullPath(path)).AbsoluteUri;

    /// <summary>
    /// A file URI gives its local path, which turns ToUri's result back into a path so maps keyed
    /// by path match. URIs that do not parse, or are not file URIs, come back unchanged.
    /// </summary>
    public static string ToPath(string uri) => Uri.TryCreate(uri, UriKind.Absolute, out var parsed) && parsed.IsFile ? parsed.LocalPath : uri;
}
