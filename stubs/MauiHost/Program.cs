// Stand-in for the Windows platform: `dotnet run --project stubs/MauiHost [FILE]` starts DraveTra
// headlessly and reads commands (see Host.Commands) from FILE or the terminal.
using System.Collections.Concurrent;

var host = new MauiHost.Host();
host.Start();
Console.Write(host.Run("show"));
var lines = new BlockingCollection<string>();
var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
new Thread(() => { for (string l; (l = input.ReadLine()) != null;) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
while (!host.Quitting && !lines.IsCompleted)
    if (lines.TryTake(out var line, 250)) { if (args.Length > 0) Console.WriteLine("> " + line); Console.Write(host.Run(line)); }
    else Console.Write(host.Run(""));                 // between commands the UI queue keeps running
