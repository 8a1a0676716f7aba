// Stand-in for the Open VSX registry: runs OpenVsxServer on loopback until stopped.
// Usage: OpenVsxStandIn --folder <dir with .vsix files> [--port 3800]
using OpenVsxStandIn;

var folder = Arg("--folder") ?? Directory.GetCurrentDirectory();
var port = int.Parse(Arg("--port") ?? "3800");
using var server = new OpenVsxServer(folder, port);
server.Start();
Console.WriteLine($"Open VSX stand-in serving {folder} at {server.ApiBaseUrl}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;

string? Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
