using System.Collections.Concurrent;
using System.Net;
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Public;
using PlcStub;

namespace PlcCommunicationLibrary.Tests;

/// <summary>
/// Starts the controller stand-in in-process on a free loopback port, and logs in to it as the
/// library's callers do.
/// </summary>
static class Controller
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
    public static DeviceInfo Device => new() { TargetID = "PLC-STUB", TargetVersion = "1.0", Modification = "x86" };

    public static async Task<PlcStubServer> Start(PlcStubSettings? settings = null)
    {
        var stub = new PlcStubServer(settings ?? new PlcStubSettings { ScanPort = 0 });
        await stub.StartAsync();
        return stub;
    }

    public static Task<PlcCommunicationSession> Login(this PLCCommunicationLibrary library, PlcStubServer stub, string password = "admin", DeviceInfo? device = null)
        => library.Login("admin", password, IPAddress.Loopback, stub.Port, device ?? Device, Timeout, default);
}

/// <summary>Keeps every reported progress value, in order, as it is reported.</summary>
sealed class ProgressRecorder : IProgress<int>
{
    public ConcurrentQueue<int> Values { get; } = new();
    public void Report(int value) => Values.Enqueue(value);
}
