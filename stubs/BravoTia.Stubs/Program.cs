// Stand-in program for the outside services BravoTia calls (see StubServer.cs). Listens on 127.0.0.1 only.
// Usage: dotnet run --project stubs/BravoTia.Stubs -- [port]   (default port 5080)
using BravoTia.Stubs;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
using var server = new StubServer(port);
Console.WriteLine($"IndexNow stand-in:       {server.BaseUrl}indexnow");
Console.WriteLine($"Licence server stand-in: {server.BaseUrl}api/license/validate");
Console.WriteLine("Press Ctrl+C to stop.");
await Task.Delay(Timeout.Infinite);
