/*
 * Runs DebugManager against real debug adapters: debugpy for a Python script, and lldb-dap for a C
 * program compiled with gcc. Both tests call StartAsync with breakpoints and then
 * WaitForPauseOrEndAsync after each start or resume. At each pause they read the top stack frame
 * and then either its scopes and variables or its registers and disassembly. A third test checks
 * that a .cs file fails to start and reports netcoredbg as not installed.
 */
using System.Collections.Concurrent;
using Lorlato.Core.Models;
using Lorlato.Infrastructure.Debugging;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Debugging;

/// <summary>Debugs a Python script through the real debugpy adapter (Debian's python3-debugpy).</summary>
public class DebugManagerTests
{
    [Fact]
    public async Task A_breakpoint_is_hit_a_variable_read_a_step_taken_and_the_script_runs_to_its_end()
    {
        // Every call gets this token, so a hung adapter fails the test after one minute instead of
        // blocking it.
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        var ct = timeout.Token;
        var folder = Directory.CreateTempSubdirectory("lorlato-dap").FullName;
        // Under pyenv this folder uses the system Python, the one Debian's debugpy is installed for.
        File.WriteAllText(Path.Combine(folder, ".python-version"), "system\n");
        var script = Path.Combine(folder, "calc.py");
        File.WriteAllText(script, "def add(a, b):\n    total = a + b\n    return total\n\nx = add(2, 3)\nprint('result', x)\n");

        await using var debugger = new DebugManager(new DebugAdapterRegistry());
        // A concurrent queue, as output events can arrive while the test is awaiting other calls.
        var output = new ConcurrentQueue<string>();
        debugger.OutputReceived += output.Enqueue;
        var breakpoint = new DebugBreakpoint { FilePath = script, Line = 2 };

        Assert.True(await debugger.StartAsync(script, [breakpoint], cancellationToken: ct), debugger.StatusText);
        Assert.Equal(DebugSessionState.Paused, await debugger.WaitForPauseOrEndAsync(ct));
        // Verification comes back from the adapter and is written onto this same breakpoint
        // object.
        Assert.True(breakpoint.IsVerified);
        var frame = (await debugger.GetStackTraceAsync(ct))[0];
        Assert.Equal(("add", 2), (frame.Name, frame.Line));
        // The first scope is taken as the locals, where a holds "2".
        var locals = (await debugger.GetScopesAsync(frame.Id, ct))[0];
        Assert.Contains(await debugger.GetVariablesAsync(locals.VariablesReference, ct), v => v.Name == "a" && v.Value == "2");

        await debugger.StepOverAsync(ct);
        Assert.Equal(DebugSessionState.Paused, await debugger.WaitForPauseOrEndAsync(ct));
        frame = (await debugger.GetStackTraceAsync(ct))[0];
        Assert.Equal(3, frame.Line);
        locals = (await debugger.GetScopesAsync(frame.Id, ct))[0];
        Assert.Contains(await debugger.GetVariablesAsync(locals.VariablesReference, ct), v => v.Name == "total" && v.Value == "5");

        await debugger.ContinueAsync(ct);
        Assert.Equal(DebugSessionState.Stopped, await debugger.WaitForPauseOrEndAsync(ct));
        // The program's printed output and nothing else is expected.
        Assert.Equal("result 5\n", string.Concat(output));
    }

    [Fact]
    public async Task A_native_program_under_lldb_dap_shows_registers_and_disassembly_at_a_breakpoint()
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(1));
        var ct = timeout.Token;
        var folder = Directory.CreateTempSubdirectory("lorlato-lldb").FullName;
        var source = Path.Combine(folder, "calc.c");
        File.WriteAllText(source, "int add(int a, int b)\n{\n    int total = a + b;\n    return total;\n}\n\nint main(void)\n{\n    return add(2, 3) - 5;\n}\n");
        var program = Path.Combine(folder, "calc");
        using (var gcc = System.Diagnostics.Process.Start("gcc", ["-g", "-O0", "-o", program, source]))
            await gcc.WaitForExitAsync(ct);
        var registry = new DebugAdapterRegistry();

        await using var debugger = new DebugManager(registry);
        // The adapter is chosen from the source file's extension, while the program started is the
        // compiled binary.
        Assert.True(await debugger.StartAsync(program, [new DebugBreakpoint { FilePath = source, Line = 3 }], adapter: registry.FindForFile(source), cancellationToken: ct), debugger.StatusText);
        Assert.Equal(DebugSessionState.Paused, await debugger.WaitForPauseOrEndAsync(ct));
        var frame = (await debugger.GetStackTraceAsync(ct))[0];
        Assert.Equal(3, frame.Line);
        // The instruction pointer is named rip on x86-64 and pc on other architectures.
        Assert.Contains(await debugger.GetRegistersAsync(frame.Id, ct), r => r.Name is "rip" or "pc");
        Assert.True(DisassemblyParser.CurrentIndex(await debugger.GetDisassemblyAsync(frame.Id, ct)) >= 0);

        // Back in main the pointer sits just after the call: the listing still decodes from it.
        await debugger.StepOutAsync(ct);
        Assert.Equal(DebugSessionState.Paused, await debugger.WaitForPauseOrEndAsync(ct));
        var caller = (await debugger.GetStackTraceAsync(ct))[0];
        // After the step out, index 0 means the listing starts at the current instruction.
        Assert.Equal(0, DisassemblyParser.CurrentIndex(await debugger.GetDisassemblyAsync(caller.Id, ct)));

        await debugger.ContinueAsync(ct);
        Assert.Equal(DebugSessionState.Stopped, await debugger.WaitForPauseOrEndAsync(ct));
        Assert.Equal(0, debugger.ExitCode);
    }

    [Fact]
    public async Task A_dotnet_program_reports_its_adapter_as_not_installed()
    {
        var debugger = new DebugManager(new DebugAdapterRegistry());

        // The adapter is chosen from the .cs extension, and start fails before the file is needed.
        Assert.False(await debugger.StartAsync("/tmp/Program.cs", []));
        Assert.Equal(DebugSessionState.Failed, debugger.State);
        Assert.StartsWith("adapter not installed: netcoredbg", debugger.StatusText);
    }
}
