// A plain stand-in for the PLC controller, not a controller: it answers the library's JSON-RPC
// calls and scan probe from its own state in memory, so the library and its example can run here.
// Start: dotnet run --project stubs/PlcStub -- --port 8383 [--user admin --password admin ...]
using PlcStub;

var settings = PlcStubSettings.FromArgs(args);
await using var stub = new PlcStubServer(settings);
await stub.StartAsync();
Console.WriteLine($"PLC stand-in '{settings.Hostname}' listening on http://127.0.0.1:{stub.Port}, scan {settings.ScanAddress}:{settings.ScanPort}");
await stub.WaitForShutdownAsync();
