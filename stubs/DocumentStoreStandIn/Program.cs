// Stand-in for a CouchDB or Elasticsearch server: runs DocumentStoreServer on loopback until stopped.
// Usage: DocumentStoreStandIn --flavour couchdb|elasticsearch --folder <dir of <collection>/<id>.json> [--port N]
using DocumentStoreStandIn;

var flavour = Enum.Parse<DocumentStoreFlavour>(Arg("--flavour") ?? "CouchDb", ignoreCase: true);
var folder = Arg("--folder") ?? Directory.GetCurrentDirectory();
using var server = new DocumentStoreServer(folder, flavour, int.Parse(Arg("--port") ?? "0"));
Console.WriteLine($"{flavour} stand-in serving {folder} at {server.BaseUrl}");
var stop = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
await stop.Task;

string? Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
