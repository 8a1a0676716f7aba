using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Iciclecreek.Terminal;

namespace Lorlato.App.Services
{
    /// <summary>
    /// Single shared bridge that couples the Terminal panel's
    /// <see cref="TerminalControl"/> to the MCP command queue.
    ///
    /// The bridge holds a reference to the panel's terminal so:
    ///
    ///   1. Background MCP code can inject keystrokes into the live shell
    ///      process via <c>TerminalControl.SendInputAsync</c>.
    ///   2. The history panel and runtime have ONE place to fire commands.
    /// </summary>
    public class TerminalBridge
    {
        private TerminalControl? _terminal;
        private readonly object _gate = new();
        private readonly Queue<string> _pending = new();
        private bool _ready;

        /// <summary>True iff the bridge has a live (and ready) terminal to send to.</summary>
        public bool IsAttached
        {
            get { lock (_gate) return _terminal is not null && _ready; }
        }

        /// <summary>
        /// True iff the bridge has a terminal that is BOTH ready AND reports
        /// itself as live.
        /// </summary>
        public bool IsLive
        {
            get
            {
                lock (_gate)
                {
                    // The terminal's own IsLive is read inside a try, so a torn-down control
                    // reports false instead of throwing.
                    try { return _ready && _terminal?.IsLive == true; }
                    catch { return false; }
                }
            }
        }

        /// <summary>
        /// Fires after a command is successfully delivered to the terminal.
        /// </summary>
        public event Action<string>? CommandIssued;

        /// <summary>Wire up the terminal.</summary>
        public void Attach(TerminalControl terminal)
        {
            lock (_gate)
            {
                _terminal = terminal;
            }
        }

        /// <summary>Mark the bridge ready and drain any queued commands.</summary>
        public void MarkReady()
        {
            List<string> drained;
            lock (_gate)
            {
                // With no terminal attached, readiness is not recorded and the queue is kept, so
                // MarkReady has no effect before Attach.
                if (_terminal is null) return;
                _ready = true;
                // Snapshot the queue and clear it under the lock, then send outside it; SendAsync
                // takes the same lock, so sending while holding it would be re-entrant and mix
                // draining with new enqueues.
                drained = _pending.ToList();
                _pending.Clear();
            }

            // Each send is started in order, but none is awaited, so a slow send does not hold up
            // the rest and its failures are not observed here.
            foreach (var cmd in drained)
                _ = SendAsync(cmd);          // fire-and-forget
        }

        /// <summary>
        /// Detach the terminal. Subsequent commands queue until Attach() and
        /// MarkReady() are called again.
        /// </summary>
        public void Detach()
        {
            lock (_gate)
            {
                // Clearing readiness together with the terminal makes later sends queue until both
                // Attach and MarkReady run again.
                _terminal = null;
                _ready = false;
            }
        }

        /// <summary>
        /// Send a command (or any keypress stream) to the shell process.
        /// Appends CR so the command actually executes. Queues if the terminal
        /// isn't attached and ready yet.
        /// </summary>
        public async Task SendAsync(string command)
        {
            // Null, empty and whitespace-only commands are dropped before queuing, so they never
            // reach the shell or CommandIssued.
            if (string.IsNullOrWhiteSpace(command)) return;

            TerminalControl? t;
            lock (_gate)
            {
                // An attached terminal that is not yet ready still queues, so commands sent
                // between Attach and MarkReady are held rather than lost.
                if (_terminal is null || !_ready)
                {
                    _pending.Enqueue(command);
                    return;
                }
                t = _terminal;
            }

            try
            {
                // CR acts as the "submit" key.
                await t.SendInputAsync(command + "\r");
                // Raised only after the input call completes; a failed send raises nothing and the
                // command is not requeued.
                CommandIssued?.Invoke(command);
            }
            catch
            {
                // If the pipe is dead (terminal torn down), drop silently.
            }
        }

        /// <summary>
        /// Tell the terminal to launch a shell process in the given cwd,
        /// falling back to the current directory when none is given. Without a named
        /// shell it is PowerShell on Windows and the terminal's own process (bash) elsewhere.
        /// </summary>
        public void LaunchIn(string workingDirectory, string? shell = null)
        {
            TerminalControl? t;
            lock (_gate)
            {
                if (_terminal is null || !_ready) return;
                t = _terminal;
            }
            try
            {
                shell ??= OperatingSystem.IsWindows() ? "powershell.exe" : t.Process;
                _ = t.LaunchProcess(startingDirectory: string.IsNullOrWhiteSpace(workingDirectory)
                                                    ? Environment.CurrentDirectory
                                                    : workingDirectory,
                                process: shell,
                                args: shell.EndsWith("powershell.exe", StringComparison.OrdinalIgnoreCase) ? new[] { "-NoLogo" } : []);
            }
            catch
            {
                // Launch failed; drop silently.
            }
        }

        public void Kill()
        {
            TerminalControl? t;
            // Kill does not check readiness, so it works on an attached terminal that has not been
            // marked ready.
            lock (_gate) t = _terminal;
            try { t?.Kill(); }
            catch { /* ignore */ }
        }
    }
}
