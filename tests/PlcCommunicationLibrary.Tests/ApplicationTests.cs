using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.ServiceHotReload;
using PlcStub;
using Xunit;

namespace PlcCommunicationLibrary.Tests;

/// <summary>Run and stop, autorun, options, application information, hot reload and state.</summary>
public class ApplicationTests
{
    /// <summary>
    /// xUnit builds a new instance of the test class for every test, so each test gets its own
    /// library object and shares nothing with the others.
    /// </summary>
    readonly PLCCommunicationLibrary library = new();

    [Fact]
    public async Task RunAndStopChangeTheRunningState()
    {
        await using var stub = await Controller.Start();
        var session = await library.Login(stub);

        // A freshly started stub has no running application. A second RunWithoutDebug while
        // running is refused with AlreadyRunnedException rather than ignored, so callers must
        // check HasRunnedApplication first if they may call it twice.
        Assert.False(await library.HasRunnedApplication(session, default));
        await library.RunWithoutDebug(session, default);
        Assert.True(await library.HasRunnedApplication(session, default));
        await Assert.ThrowsAsync<AlreadyRunnedException>(() => library.RunWithoutDebug(session, default));
        await library.StopWithoutDebug(session, default);
        Assert.False(await library.HasRunnedApplication(session, default));
    }

    [Fact]
    public async Task AutorunModeReadsBackWhatWasSet()
    {
        await using var stub = await Controller.Start();
        var session = await library.Login(stub);

        await library.SetAutorunMode(session, true, default);
        Assert.True(await library.IsAutorunMode(session, default));
        await library.SetAutorunMode(session, false, default);
        Assert.False(await library.IsAutorunMode(session, default));
    }

    [Fact]
    public async Task ApplicationOptionsReadBackWhatWasSet()
    {
        await using var stub = await Controller.Start();
        var session = await library.Login(stub);

        // Options are stored and read back as strings. An option name the controller does not know
        // makes both the getter and the setter fail with CommunicationException.
        await library.SetApplicationOption(session, "cycletime", "20", default);
        await library.SetApplicationOption(session, "watchdog", "250", default);

        Assert.Equal("20", await library.GetApplicationOption(session, "cycletime", default));
        Assert.Equal("250", await library.GetApplicationOption(session, "watchdog", default));
        await Assert.ThrowsAsync<CommunicationException>(() => library.GetApplicationOption(session, "nosuchoption", default));
        await Assert.ThrowsAsync<CommunicationException>(() => library.SetApplicationOption(session, "nosuchoption", "1", default));
    }

    [Fact]
    public async Task ApplicationInformationComesFromTheController()
    {
        // These settings replace the default ones, so ScanPort = 0 is repeated here. ProjectName
        // and ProjectRevision come from these settings. TargetID and TargetVersion match
        // Controller.Device, the values used to log in.
        await using var stub = await Controller.Start(new PlcStubSettings { ScanPort = 0, ProjectName = "Pump", ProjectRevision = "7" });
        var session = await library.Login(stub);

        var info = await library.AskApplicationInformation(session, Controller.Timeout, default);

        // The property is named SerialNumer in the library's info type, and the test uses that
        // name as it stands.
        Assert.Equal(("Pump", "7", "PLC-STUB", "1.0", "StubPLC", "SN0001"),
                     (info.ProjectName, info.ProjectRevision, info.TargetID, info.TargetVersion, info.TargetName, info.SerialNumer));
    }

    [Fact]
    public async Task HotReloadCommandsFollowTheApplicationState()
    {
        await using var stub = await Controller.Start();
        var hotReload = (await library.Login(stub)).HotReload;
        var t = Controller.Timeout;

        // Each step depends on the state left by the one before. Before ColdStart, HotResume and
        // ColdStop are refused. After a HotPause a second HotPause is refused. UnloadUserProgramm
        // succeeds once after ColdStop and is refused the second time.
        Assert.Equal(HotReloadResult.WrongState, await hotReload.HotResume(t, default));
        Assert.Equal(HotReloadResult.WrongState, await hotReload.ColdStop(t, default));
        Assert.Equal(HotReloadResult.Success, await hotReload.ColdStart(t, default));
        Assert.Equal(HotReloadResult.Success, await hotReload.HotPause(t, default));
        Assert.Equal(HotReloadResult.WrongState, await hotReload.HotPause(t, default));
        Assert.Equal(HotReloadResult.Success, await hotReload.HotResume(t, default));
        Assert.Equal(HotReloadResult.Success, await hotReload.ColdStop(t, default));
        Assert.Equal(HotReloadResult.Success, await hotReload.UnloadUserProgramm(t, default));
        Assert.Equal(HotReloadResult.WrongState, await hotReload.UnloadUserProgramm(t, default));
    }

    [Fact]
    public async Task RuntimeStateFollowsRunHotReloadAndAutorun()
    {
        await using var stub = await Controller.Start();
        var session = await library.Login(stub);
        var t = Controller.Timeout;

        // The tuple pairs the application state with isForcedToRun, which follows the autorun
        // mode. After StopWithoutDebug the application is NotRunned, but the flag stays true
        // because autorun was never switched off.
        Assert.Equal((ApplicationState.NotRunned, false), await State());
        await library.RunWithoutDebug(session, default);
        await library.SetAutorunMode(session, true, default);
        Assert.Equal((ApplicationState.Run, true), await State());
        await session.HotReload.HotPause(t, default);
        Assert.Equal((ApplicationState.TemporaryStopped, true), await State());
        await library.StopWithoutDebug(session, default);
        Assert.Equal((ApplicationState.NotRunned, true), await State());

        // This local function captures session and t, so every check in this test asks the same
        // session with the same timeout.
        async Task<(ApplicationState, bool)> State()
        {
            var state = await session.HotReload.AskApplicationAndRuntimeState(t, default);
            return (state.State, state.isForcedToRun);
        }
    }
}
