/*
 * Drives a single Debug Adapter Protocol session with an adapter process over its stdin and
 * stdout. StartAsync launches the process and starts a background read loop, then performs the
 * handshake (initialize, launch, breakpoints, configurationDone). Every later call goes through
 * RequestAsync, which tags each request with a sequence number and waits for the read loop to
 * match the response by request_seq. Adapter events arrive on the read loop and move State through
 * SetState, which wakes WaitForPauseOrEndAsync and raises StateChanged. StartAsync must succeed
 * before any other request, and GetStackTraceAsync must run for a frame before GetDisassemblyAsync
 * can list it.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Lorlato.Core.Interfaces;
using Lorlato.Core.Models;
using static Lorlato.Infrastructure.Lsp.JsonRead;
using Lorlato.Infrastructure.Lsp;

namespace Lorlato.Infrastructure.Debugging;

/// <summary>
/// Runs one debug session over the Debug Adapter Protocol: launches the program under the adapter
/// that handles its file type, keeps breakpoints, steps, and reads the stack, scopes, variables,
/// registers and disassembly while it is paused. Lines and columns are 1-based.
/// </summary>
public class DebugManager(IDebugAdapterRegistry registry) : IAsyncDisposable
{
    /// <summary>
    /// Maps each outstanding request's sequence number to the task its caller awaits. Entries are
    /// removed when the request finishes, and all remaining ones are faulted if the adapter's
    /// output ends.
    /// </summary>
    private readonly ConcurrentDictionary<int, TaskCompletionSource<JsonElement>> _pending = new();
    /// <summary>
    /// Maps frame id to the adapter's instruction pointer reference. GetStackTraceAsync fills it
    /// and GetDisassemblyAsync reads it, so a frame never seen in a stack trace has no disassembly.
    /// </summary>
    private readonly ConcurrentDictionary<int, string> _instructionPointers = new();
    /// <summary>
    /// Adapter stderr is collected from the process's event thread under a lock. It is included in
    /// the error given to pending requests when the adapter exits.
    /// </summary>
    private readonly StringBuilder _adapterErrors = new();
    /// <summary>
    /// Completed and replaced on every state change. Asynchronous continuations keep waiters from
    /// running inline on the thread calling SetState, often the read loop.
    /// </summary>
    private TaskCompletionSource _stateChanged = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Completed by the adapter's initialized event; StartAsync replaces it for each session.
    /// </summary>
    private TaskCompletionSource _initialized = new();
    private Process? _process;
    private MessageChannel? _channel;
    /// <summary>
    /// The initialize response body; capability flags such as supportsDisassembleRequest are read
    /// from it.
    /// </summary>
    private JsonElement _capabilities;
    /// <summary>
    /// Shared by outgoing requests and replies to reverse requests; incremented atomically, so the
    /// first sequence number is 1 and none repeat.
    /// </summary>
    private int _nextSeq;

    public DebugSessionState State { get; private set; } = DebugSessionState.NotStarted;

    /// <summary>Why the last start or request failed, or what the session last reported.</summary>
    public string StatusText { get; private set; } = string.Empty;

    /// <summary>The thread the adapter last stopped, used by the step and stack calls.</summary>
    public int? StoppedThreadId { get; private set; }

    /// <summary>
    /// Set by the exited event and cleared when a session starts; the terminated event turns it
    /// into StatusText.
    /// </summary>
    public int? ExitCode { get; private set; }

    /// <summary>
    /// Raised synchronously from SetState, so handlers may run on the read-loop thread.
    /// </summary>
    public event Action<DebugSessionState>? StateChanged;

    /// <summary>Program and adapter output, as the adapter forwards it.</summary>
    public event Action<string>? OutputReceived;

    /// <summary>
    /// Launches <paramref name="program"/> under <paramref name="adapter"/> (by default the one its
    /// file type names) with the given breakpoints set before it runs; false (with
    /// <see cref="StatusText"/> saying why) when no adapter can.
    /// </summary>
    public async Task<bool> StartAsync(string program, IEnumerable<DebugBreakpoint> breakpoints, string? workingDirectory = null, DebugAdapterDefinition? adapter = null, CancellationToken cancellationToken = default)
    {
        // When the caller names no adapter, the program's file extension chooses one.
        adapter ??= registry.FindForFile(program);
        if (adapter is null)
            return Fail($"no debug adapter handles {Path.GetExtension(program)} files");
        // The path found here is what gets launched; the registry check must also pass.
        var executable = ExecutableLocator.Find(adapter.Command);
        if (executable is null || !await registry.IsInstalledAsync(adapter, cancellationToken))
            return Fail($"adapter not installed: {adapter.Name}. {adapter.InstallHint}");

        SetState(DebugSessionState.Starting);
        // A fresh source per session, so an initialized event from an earlier session cannot
        // satisfy this session's wait.
        _initialized = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        ExitCode = null;
        // Defaults to the program's own folder, e.g. "src/app.py" runs in the absolute path of
        // "src".
        var cwd = workingDirectory ?? Path.GetDirectoryName(Path.GetFullPath(program))!;
        var start = new ProcessStartInfo(executable)
        {
            WorkingDirectory = cwd,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        // Arguments are added one by one, so ["-m", "debugpy.adapter"] reach the adapter as two
        // arguments with no quoting.
        adapter.Arguments.ForEach(start.ArgumentList.Add);
        _process = Process.Start(start)!;
        _process.ErrorDataReceived += (_, e) => { lock (_adapterErrors) _adapterErrors.AppendLine(e.Data); };
        _process.BeginErrorReadLine();
        // The adapter's stdout is read and its stdin written, so the channel is the whole protocol
        // link.
        _channel = new MessageChannel(_process.StandardOutput.BaseStream, _process.StandardInput.BaseStream);
        // The read loop must start before the first request, or no response would ever complete
        // it.
        _ = Task.Run(ReadLoopAsync);

        try
        {
            // Lines and columns are declared 1-based here, which is why every line and column this
            // class hands out is 1-based.
            _capabilities = await RequestAsync("initialize", new JsonObject
            {
                ["clientID"] = "lorlato", ["adapterID"] = adapter.Language, ["pathFormat"] = "path",
                ["linesStartAt1"] = true, ["columnsStartAt1"] = true, ["supportsVariableType"] = true,
            }, cancellationToken);

            // Adapters answer launch only after configurationDone, and ask for breakpoints (the
            // initialized event) in between.
            var launch = RequestAsync("launch", new JsonObject
            {
                ["name"] = Path.GetFileName(program), ["type"] = adapter.Language, ["request"] = "launch",
                ["program"] = Path.GetFullPath(program), ["cwd"] = cwd, ["args"] = new JsonArray(),
                ["stopOnEntry"] = false, ["console"] = "internalConsole",
            }, cancellationToken);
            // Continues as soon as the adapter asks for configuration or the launch request
            // finishes, whichever comes first. If launch already failed, awaiting it rethrows, and
            // the catch below reports the failure.
            await Task.WhenAny(_initialized.Task, launch).WaitAsync(cancellationToken);
            if (launch.IsFaulted)
                await launch;

            // Only enabled breakpoints are sent, one setBreakpoints request per file, because that
            // request replaces the file's whole set.
            foreach (var file in breakpoints.Where(b => b.IsEnabled).GroupBy(b => b.FilePath))
                await SetBreakpointsAsync(file.Key, file, cancellationToken);
            // configurationDone is sent only when the initialize body advertises support for it.
            if (Bool(_capabilities, "supportsConfigurationDoneRequest"))
                await RequestAsync("configurationDone", null, cancellationToken);
            // Launch's own response is awaited last; a failed launch throws
            // InvalidOperationException from RequestAsync.
            await launch;
        }
        catch (Exception e) when (e is InvalidOperationException or IOException)
        {
            // StopAsync leaves the state Stopped, and Fail then overrides it with Failed and the
            // error message.
            await StopAsync();
            return Fail(e.Message);
        }

        // A breakpoint may already have stopped the program while launch was answered.
        if (State == DebugSessionState.Starting)
            SetState(DebugSessionState.Running);
        return true;
    }

    /// <summary>Replaces the file's breakpoints in the adapter and marks those it bound as verified.</summary>
    public async Task SetBreakpointsAsync(string filePath, IEnumerable<DebugBreakpoint> breakpoints, CancellationToken cancellationToken = default)
    {
        // The order of this list is the order sent, which is how the adapter's answers are matched
        // back by index.
        var list = breakpoints.Where(b => b.IsEnabled).ToList();
        // An empty list clears every breakpoint the adapter holds for the file.
        var body = await RequestAsync("setBreakpoints", new JsonObject
        {
            ["source"] = new JsonObject { ["path"] = filePath, ["name"] = Path.GetFileName(filePath) },
            ["breakpoints"] = new JsonArray(list.Select(b => (JsonNode?)(string.IsNullOrWhiteSpace(b.Condition)
                ? new JsonObject { ["line"] = b.Line }
                : new JsonObject { ["line"] = b.Line, ["condition"] = b.Condition })).ToArray()),
        }, cancellationToken);
        // Answers are matched by position and the loop stops at the shorter list, so breakpoints
        // without an answer keep their previous IsVerified.
        var answers = Items(Prop(body, "breakpoints")).ToList();
        for (var i = 0; i < list.Count && i < answers.Count; i++)
            list[i].IsVerified = Bool(answers[i], "verified");
    }

    public Task ContinueAsync(CancellationToken cancellationToken = default) => ResumeAsync("continue", cancellationToken);
    public Task StepOverAsync(CancellationToken cancellationToken = default) => ResumeAsync("next", cancellationToken);
    public Task StepIntoAsync(CancellationToken cancellationToken = default) => ResumeAsync("stepIn", cancellationToken);
    public Task StepOutAsync(CancellationToken cancellationToken = default) => ResumeAsync("stepOut", cancellationToken);

    /// <summary>
    /// Falls back to thread 1 when the adapter has not yet reported a stopped thread.
    /// </summary>
    public Task PauseAsync(CancellationToken cancellationToken = default)
        => RequestAsync("pause", new JsonObject { ["threadId"] = StoppedThreadId ?? 1 }, cancellationToken);

    /// <summary>Waits until the program stops at a breakpoint or step, or the session ends; returns the state then.</summary>
    public async Task<DebugSessionState> WaitForPauseOrEndAsync(CancellationToken cancellationToken = default)
    {
        while (true)
        {
            // The task is captured before State is checked. A change between the check and the
            // wait has then already completed that task, so the wake-up cannot be missed.
            var changed = _stateChanged.Task;
            if (State is DebugSessionState.Paused or DebugSessionState.Stopped or DebugSessionState.Failed)
                return State;
            // Cancellation surfaces as OperationCanceledException; otherwise the loop re-checks
            // State after each change.
            await changed.WaitAsync(cancellationToken);
        }
    }

    public async Task<IReadOnlyList<DebugThread>> GetThreadsAsync(CancellationToken cancellationToken = default)
    {
        var body = await RequestAsync("threads", null, cancellationToken);
        return Items(Prop(body, "threads")).Select(t => new DebugThread { Id = Int(t, "id"), Name = Str(t, "name") }).ToList();
    }

    /// <summary>The stopped thread's frames, innermost first.</summary>
    public async Task<IReadOnlyList<DebugStackFrame>> GetStackTraceAsync(CancellationToken cancellationToken = default)
    {
        // Uses the thread from the last stopped event, or thread 1 if none was reported.
        var body = await RequestAsync("stackTrace", new JsonObject { ["threadId"] = StoppedThreadId ?? 1 }, cancellationToken);
        return Items(Prop(body, "stackFrames")).Select(f =>
        {
            // Only frames whose instruction pointer is a string are recorded; other frames cannot
            // be disassembled.
            if (Prop(f, "instructionPointerReference") is { ValueKind: JsonValueKind.String } ip)
                _instructionPointers[Int(f, "id")] = ip.GetString()!;
            return new DebugStackFrame
            {
                Id = Int(f, "id"), Name = Str(f, "name"), FilePath = Str(Prop(f, "source"), "path"),
                Line = Int(f, "line"), Column = Int(f, "column"),
            };
        }).ToList();
    }

    public async Task<IReadOnlyList<DebugScope>> GetScopesAsync(int frameId, CancellationToken cancellationToken = default)
    {
        var body = await RequestAsync("scopes", new JsonObject { ["frameId"] = frameId }, cancellationToken);
        // Each scope's VariablesReference is what GetVariablesAsync takes to list that scope's
        // contents.
        return Items(Prop(body, "scopes")).Select(s => new DebugScope
        {
            Name = Str(s, "name"), VariablesReference = Int(s, "variablesReference"), IsExpensive = Bool(s, "expensive"),
        }).ToList();
    }

    public async Task<IReadOnlyList<DebugVariable>> GetVariablesAsync(int variablesReference, CancellationToken cancellationToken = default)
    {
        var body = await RequestAsync("variables", new JsonObject { ["variablesReference"] = variablesReference }, cancellationToken);
        return Items(Prop(body, "variables")).Select(v => new DebugVariable
        {
            Name = Str(v, "name"), Value = Str(v, "value"), Type = Str(v, "type"), VariablesReference = Int(v, "variablesReference"),
        }).ToList();
    }

    /// <summary>
    /// The frame's registers, from the adapter's "Registers" scope (its groups flattened), read
    /// through <see cref="RegisterParser"/>; empty for adapters without one, such as debugpy.
    /// </summary>
    public async Task<IReadOnlyList<RegisterParser.Register>> GetRegistersAsync(int frameId, CancellationToken cancellationToken = default)
    {
        // The first scope whose name contains "Register", ignoring case, is taken as the register
        // set.
        var scope = (await GetScopesAsync(frameId, cancellationToken))
            .FirstOrDefault(s => s.Name.Contains("Register", StringComparison.OrdinalIgnoreCase));
        if (scope is null)
            return [];

        var text = new StringBuilder();
        foreach (var variable in await GetVariablesAsync(scope.VariablesReference, cancellationToken))
        {
            // Expandable entries are register groups and are opened one level; other entries count
            // as registers themselves.
            var registers = variable.CanExpand ? await GetVariablesAsync(variable.VariablesReference, cancellationToken) : [variable];
            foreach (var register in registers)
                text.Append(register.Name).Append(' ').AppendLine(register.Value);
        }

        // Each register is written as one line of name, a space, then its value, for example "rax
        // 0x10", before parsing.
        return RegisterParser.Parse(text.ToString());
    }

    /// <summary>
    /// Instructions from the frame's instruction pointer on, the current one marked, read through
    /// <see cref="DisassemblyParser"/>; empty when the adapter cannot disassemble. The listing starts at the
    /// pointer because lldb-dap counts a negative instruction offset in bytes, which lands inside an instruction.
    /// </summary>
    public async Task<IReadOnlyList<DisassemblyParser.Instruction>> GetDisassemblyAsync(int frameId, CancellationToken cancellationToken = default)
    {
        // Returns empty without the capability or without a pointer recorded by an earlier stack
        // trace for this frame.
        if (!Bool(_capabilities, "supportsDisassembleRequest") || !_instructionPointers.TryGetValue(frameId, out var pointer))
            return [];

        var body = await RequestAsync("disassemble", new JsonObject
        {
            ["memoryReference"] = pointer, ["instructionOffset"] = 0, ["instructionCount"] = 24, ["resolveSymbols"] = true,
        }, cancellationToken);
        var listing = new StringBuilder();
        foreach (var i in Items(Prop(body, "instructions")))
        {
            var address = Str(i, "address");
            // Addresses are compared as hex numbers rather than strings, so "0x00401000" and
            // "0x401000" both mark the current instruction.
            var marker = Convert.ToUInt64(address, 16) == Convert.ToUInt64(pointer, 16) ? "=> " : "   ";
            var symbol = Str(i, "symbol");
            // Lines come out as "=> 0x401000 <main>:" or "   0x401004:", then a tab and the
            // instruction text.
            listing.Append(marker).Append(address).Append(symbol.Length > 0 ? $" <{symbol}>:" : ":")
                .Append('\t').AppendLine(Str(i, "instruction"));
        }

        return DisassemblyParser.Parse(listing.ToString());
    }

    /// <summary>Ends the session, the debuggee with it, and the adapter process.</summary>
    public async Task StopAsync()
    {
        // Nothing to do when no adapter process is running.
        if (_process is null)
            return;
        try
        {
            if (!_process.HasExited)
            {
                // One five-second budget covers both the disconnect request and the wait for the
                // process to exit.
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                await RequestAsync("disconnect", new JsonObject { ["terminateDebuggee"] = true }, timeout.Token);
                await _process.WaitForExitAsync(timeout.Token);
            }
        }
        catch (Exception e) when (e is OperationCanceledException or IOException or InvalidOperationException)
        {
            // An adapter that will not leave in time is killed below.
        }
        finally
        {
            // A process still running after the attempt is killed along with its children.
            if (!_process.HasExited)
                _process.Kill(entireProcessTree: true);
            _process.Dispose();
            _process = null;
            // A Failed state is kept, so the failure stays visible instead of being overwritten by
            // Stopped.
            if (State is not DebugSessionState.Failed)
                SetState(DebugSessionState.Stopped);
        }
    }

    public async ValueTask DisposeAsync() => await StopAsync();

    private async Task ResumeAsync(string command, CancellationToken cancellationToken)
    {
        // Running is set before the request so a stop that follows at once is not lost.
        SetState(DebugSessionState.Running);
        await RequestAsync(command, new JsonObject { ["threadId"] = StoppedThreadId ?? 1 }, cancellationToken);
    }

    private async Task<JsonElement> RequestAsync(string command, JsonNode? arguments, CancellationToken cancellationToken)
    {
        if (_channel is null)
            throw new InvalidOperationException("No debug session is running.");
        // Interlocked keeps sequence numbers unique even when requests come from different
        // threads.
        var seq = Interlocked.Increment(ref _nextSeq);
        var reply = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before the write, so a response arriving immediately still finds its waiter.
        _pending[seq] = reply;
        try
        {
            await _channel.WriteAsync(new JsonObject { ["seq"] = seq, ["type"] = "request", ["command"] = command, ["arguments"] = arguments }, cancellationToken);
            // If the caller cancels, the finally block drops the entry, and a late response then
            // matches nothing and is ignored.
            var response = await reply.Task.WaitAsync(cancellationToken);
            // The error joins the response message with the body's error format, e.g. "launch: "
            // followed by the adapter's reason, trimmed.
            if (!Bool(response, "success"))
                throw new InvalidOperationException($"{command}: {Str(response, "message")} {Str(Prop(Prop(response, "body"), "error"), "format")}".Trim());
            return Prop(response, "body");
        }
        finally
        {
            _pending.TryRemove(seq, out _);
        }
    }

    private async Task ReadLoopAsync()
    {
        try
        {
            // Reads messages until the channel returns null.
            while (await _channel!.ReadAsync() is { } message)
            {
                switch (Str(message, "type"))
                {
                    // Responses with no pending request, such as ones that arrive after
                    // cancellation, fall through and are dropped.
                    case "response" when _pending.TryGetValue(Int(message, "request_seq"), out var reply):
                        reply.TrySetResult(message);
                        break;
                    case "event":
                        OnEvent(Str(message, "event"), Prop(message, "body"));
                        break;
                    case "request":
                        // Reverse requests (runInTerminal, startDebugging) are declined; output
                        // goes through the internal console instead.
                        await _channel.WriteAsync(new JsonObject
                        {
                            ["seq"] = Interlocked.Increment(ref _nextSeq), ["type"] = "response", ["request_seq"] = Int(message, "seq"),
                            ["command"] = Str(message, "command"), ["success"] = false, ["message"] = "not supported",
                        });
                        break;
                }
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or JsonException or EndOfStreamException)
        {
            // The adapter went away; the pending requests fail below.
        }

        // The lock guards against stderr lines still being appended from the process event thread.
        string errors;
        lock (_adapterErrors) errors = _adapterErrors.ToString().Trim();
        // Any request still waiting fails with an IOException carrying the adapter's stderr,
        // instead of hanging.
        foreach (var reply in _pending.Values)
            reply.TrySetException(new IOException($"The debug adapter exited. {errors}".Trim()));
        // Only a live session becomes Stopped; NotStarted and Failed are left as they are.
        if (State is DebugSessionState.Starting or DebugSessionState.Running or DebugSessionState.Paused)
            SetState(DebugSessionState.Stopped);
    }

    private void OnEvent(string name, JsonElement body)
    {
        switch (name)
        {
            case "initialized":
                _initialized.TrySetResult();
                break;
            case "stopped":
                // A stopped event without a numeric threadId keeps the previously known thread.
                StoppedThreadId = Prop(body, "threadId") is { ValueKind: JsonValueKind.Number } thread ? thread.GetInt32() : StoppedThreadId;
                StatusText = $"Paused ({Str(body, "reason")})";
                SetState(DebugSessionState.Paused);
                break;
            case "continued":
                SetState(DebugSessionState.Running);
                break;
            case "exited":
                // Only the code is recorded here; the terminated event reports it.
                ExitCode = Int(body, "exitCode");
                break;
            case "terminated":
                // An exit code of 0 reads "Exited with code 0"; with no exited event first it
                // reads "Terminated".
                StatusText = ExitCode is { } code ? $"Exited with code {code}" : "Terminated";
                SetState(DebugSessionState.Stopped);
                break;
            // Telemetry output is dropped; every other category is passed to OutputReceived.
            case "output" when Str(body, "category") != "telemetry":
                OutputReceived?.Invoke(Str(body, "output"));
                break;
        }
    }

    /// <summary>
    /// Returns false so that StartAsync can return its result directly.
    /// </summary>
    private bool Fail(string reason)
    {
        StatusText = reason;
        SetState(DebugSessionState.Failed);
        return false;
    }

    private void SetState(DebugSessionState state)
    {
        State = state;
        // The old source is swapped out first, then completed. Waiters on it wake, and anyone
        // checking later gets the new, uncompleted one.
        Interlocked.Exchange(ref _stateChanged, new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously)).TrySetResult();
        StateChanged?.Invoke(state);
    }
}
