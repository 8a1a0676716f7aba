/*
 * Starts a real shell session in a temporary folder, sends one command and then an exit, and
 * checks the output and the exit code that the session reports.
 */
using System.Text;
using Lorlato.Infrastructure.Terminal;
using Xunit;

namespace Lorlato.Tests.Infrastructure.Terminal;

public class ConPtyTerminalServiceTests
{
    [Fact]
    public async Task A_shell_runs_input_in_its_folder_and_exits_with_its_code()
    {
        var folder = Directory.CreateTempSubdirectory("pty").FullName;
        var output = new StringBuilder();
        await using var session = (ConPtyTerminalSession)await new ConPtyTerminalService().CreateSessionAsync(folder);
        // Output may arrive on another thread, so appends take a lock on the builder.
        session.OutputReceived += text => { lock (output) output.Append(text); };

        await session.ResizeAsync(100, 40);
        // The command prints the working folder and 6*7, so the output "<folder> 42" shows the
        // shell started in the folder.
        await session.WriteInputAsync("echo \"$(pwd)\" $((6*7))\n");
        // Polls up to 100 times at 50 ms, about 5 seconds, before asserting.
        for (var i = 0; i < 100 && !output.ToString().Contains($"{folder} 42"); i++) await Task.Delay(50);
        Assert.Contains($"{folder} 42", output.ToString());

        await session.WriteInputAsync("exit 3\n");
        // Exited yields the shell's exit code, and WaitAsync caps the wait at 10 seconds.
        Assert.Equal(3, await session.Exited.WaitAsync(TimeSpan.FromSeconds(10)));
        Directory.Delete(folder);
    }
}
