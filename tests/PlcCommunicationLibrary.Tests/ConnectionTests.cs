/*
 * Tests of finding a controller by broadcast scan, probing it with IsConnected, making it wink,
 * and the rules of login and logout. Every test starts its own stub. Only ScanFindsBothControllers
 * starts stubs without ScanPort = 0, so only its two stubs keep the settings' default scan port.
 * The last test shows that an idle session with a short timeout still answers after a wait longer
 * than that timeout.
 */
using System.Net;
using System.Net.Sockets;
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;
using PlcStub;
using Xunit;

namespace PlcCommunicationLibrary.Tests;

/// <summary>Find, check, blink a controller, open and close a session.</summary>
public class ConnectionTests
{
    readonly PLCCommunicationLibrary library = new();

    [Fact]
    public async Task ScanFindsBothControllers()
    {
        await using var first = await Controller.Start(new PlcStubSettings { Hostname = "plc-one", Model = "M1" });
        await using var second = await Controller.Start(new PlcStubSettings { Hostname = "plc-two", Model = "M2" });

        // The scan broadcasts on the loopback broadcast address and waits one second. Its second
        // argument is passed as given.
        var found = await new PLCCommunicationLibrary { ScanAddress = "127.255.255.255" }.ScanPLCs(TimeSpan.FromSeconds(1), 10102);

        Assert.Equal(ScanPLCResult.Success, found.ScanPLCResult);
        // Order() sorts the found tuples, so the check does not depend on the order in which the
        // answers arrived; "plc-one" sorts before "plc-two".
        Assert.Equal([("plc-one", "M1", "127.0.0.1", first.Port), ("plc-two", "M2", "127.0.0.1", second.Port)],
                     found.PLCs.Select(x => (x.Hostname, x.Model, x.Address, x.Port)).Order());
    }

    [Fact]
    public async Task IsConnectedReportsTheControllerOrATimeout()
    {
        await using var stub = await Controller.Start(new PlcStubSettings { ScanPort = 0, Hostname = "plc-a", FirmwareVersion = "2.1" });

        var info = await library.IsConnected(IPAddress.Loopback, stub.Port, Controller.Timeout, default);

        // These values come from a stub that is not running anything yet: its status is "stop" and
        // IsRunning is false. Model and Modification come from the stub's defaults.
        Assert.Equal(("plc-a", "StubPLC", "2.1", "stop", false, "x86"), (info.Hostname, info.Model, info.FirmwareVersion, info.ApplicationStatus, info.IsRunning, info.Modification));

        var session = await library.Login(stub);
        await library.RunWithoutDebug(session, default);
        Assert.True((await library.IsConnected(IPAddress.Loopback, stub.Port, Controller.Timeout, default)).IsRunning);

        // Binding to port 0 makes the system pick a free port. Stopping the listener releases it,
        // so IsConnected on that port gets no answer and ends in CommunicationTimeoutException.
        var unused = new TcpListener(IPAddress.Loopback, 0);
        unused.Start();
        int freePort = ((IPEndPoint)unused.LocalEndpoint).Port;
        unused.Stop();
        await Assert.ThrowsAsync<CommunicationTimeoutException>(() => library.IsConnected(IPAddress.Loopback, freePort, Controller.Timeout, default));
        // Port 70000 is above 65535. Assert.Throws (not ThrowsAsync) requires IsConnected to throw
        // while it is called, before it returns a task; the discard only takes the unused result.
        Assert.Throws<WrongInputDataException>(() => { _ = library.IsConnected(IPAddress.Loopback, 70000, Controller.Timeout, default); });
    }

    [Fact]
    public async Task WinkIsRecorded()
    {
        await using var stub = await Controller.Start();

        await library.Wink(IPAddress.Loopback, stub.Port, Controller.Timeout);

        Assert.Equal(1, stub.Winks);
    }

    [Fact]
    public async Task LoginLogoutAndTheirRefusals()
    {
        await using var stub = await Controller.Start();

        // An empty user name and a wrong password both give WrongInputDataException. A device
        // whose TargetID differs from the stub's gives WrongTargetIDException.
        await Assert.ThrowsAsync<WrongInputDataException>(() => library.Login("", "admin", IPAddress.Loopback, stub.Port, Controller.Device, Controller.Timeout, default));
        await Assert.ThrowsAsync<WrongInputDataException>(() => library.Login(stub, password: "wrong"));
        await Assert.ThrowsAsync<WrongTargetIDException>(() => library.Login(stub, device: new DeviceInfo { TargetID = "OTHER", TargetVersion = "1.0", Modification = "x86" }));

        var session = await library.Login(stub);
        // Only one session may be open: a second login is refused while the first is open. After
        // Logout, the old session object raises WrongSessionException, and a new login succeeds.
        await Assert.ThrowsAsync<SingleSessionViolationException>(() => library.Login(stub));
        await library.Logout(session, default);

        await Assert.ThrowsAsync<WrongSessionException>(() => library.HasRunnedApplication(session, default));
        await library.Logout(await library.Login(stub), default);
    }

    [Fact]
    public async Task PingKeepsAnIdleSessionOpen()
    {
        await using var stub = await Controller.Start(new PlcStubSettings { ScanPort = 0, SessionTimeout = 1 });
        var session = await library.Login(stub);
        // The same inner session logged in again after a logout keeps its pinger too.
        await library.Logout(session, default);
        session = await ((BasePLCCommunicationSession)session.BasePLCCommunicationSession).Login("admin", "admin", Controller.Device, default);

        // The 2.5 s idle wait is longer than the SessionTimeout of 1 set above. The call below
        // succeeds only if the session was kept alive in the meantime.
        await Task.Delay(2500);

        Assert.False(await library.HasRunnedApplication(session, default));
    }
}
