// The library's example: finds the controller stand-in, logs in and uses a session.
// Usage: dotnet run --project example -- [port of the stand-in, 8383 by default]
using System.Net;
using System.Text;
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.ServiceSymbols;

// The port comes from the first command-line argument, or 8383 when none is given; a non-numeric
// argument makes int.Parse throw before anything is sent.
int port = args.Length > 0 ? int.Parse(args[0]) : 8383;
var timeout = TimeSpan.FromSeconds(5);
var library = new PLCCommunicationLibrary { ScanAddress = "127.255.255.255" };

// The scan waits one second for replies. If none arrive, the loop below prints nothing and only
// the result line shows.
var scan = await library.ScanPLCs(TimeSpan.FromSeconds(1));
Console.WriteLine($"Scan: {scan.ScanPLCResult}");
foreach (var plc in scan.PLCs)
    Console.WriteLine($"  found {plc.Hostname} ({plc.Model} {plc.FirmwareVersion}) at {plc.Address}:{plc.Port}");

// The controller is addressed directly on loopback at the given port, so the addresses found by
// the scan are only printed.
var info = await library.IsConnected(IPAddress.Loopback, port, timeout, default);
Console.WriteLine($"IsConnected: {info.Hostname}, {info.Model}, firmware {info.FirmwareVersion}, running: {info.IsRunning}");

// Modification is copied from the IsConnected reply, while TargetID and TargetVersion are fixed,
// so the device description follows whatever the controller reported.
var device = new DeviceInfo { TargetID = "PLC-STUB", TargetVersion = "1.0", Modification = info.Modification };
var session = await library.Login("admin", "admin", IPAddress.Loopback, port, device, timeout, default);
Console.WriteLine("Login: done");

var application = await library.AskApplicationInformation(session, timeout, default);
Console.WriteLine($"Application: {application.ProjectName} rev. {application.ProjectRevision} on {application.TargetName}");

await library.SetApplicationOption(session, "cycletime", "20", default);
Console.WriteLine($"Option cycletime: {await library.GetApplicationOption(session, "cycletime", default)}");

// The file is uploaded and then downloaded under the same name, so the printed text shows the
// round trip. The Progress objects have no handler, so their reports are dropped.
await session.PLCfiles.UploadFromData([new UploadData { Filename = "example.txt", Data = Encoding.UTF8.GetBytes("Hello, PLC") }], new Progress<int>(), default);
var file = await session.PLCfiles.DownloadFile("example.txt", new Progress<int>(), default);
Console.WriteLine($"File example.txt: {Encoding.UTF8.GetString(file)}");

// First throws InvalidOperationException when the user area holds no variable without fields.
var variable = (await session.SymbolsIO.GetVariables()).First(x => x.Area == AreaKind.UserArea && !x.HasFields);
// Single throws unless the read returns exactly one value.
var read = (await session.SymbolsIO.ReadValues([variable])).Single();
Console.WriteLine($"Variable {variable.Name} ({variable.TypeName}): {read}");

await library.Logout(session, default);
Console.WriteLine("Logout: done");
