using System;
using System.Threading;
using Galdelin.Valroren.Pro.Host;

// The head: starts the servers stand-in and the app, and runs until Ctrl+C.
var url = await Head.StartServers(args.Length > 0 ? args[0] : null);
Console.WriteLine($"[head] servers stand-in at {url}");
Head.StartApp();

var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
await Head.Servers.StopAsync();
