using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.ServiceDebug;
using Xunit;

namespace PlcCommunicationLibrary.Tests;

/// <summary>The debug session, breakpoints, stepping and debug variables.</summary>
public class DebugTests
{
    readonly PLCCommunicationLibrary library = new();

    /// <summary>Status, the task's stop reason and its frames' lines, innermost first.</summary>
    static async Task<(ProcessStatus, StopReason?, string)> Where(IDebugService debug, int frames = 10)
    {
        // SingleOrDefault requires at most one task. With no task, as after StopDebug, it yields a
        // null stop reason and an empty frame string.
        var info = await debug.GetDebugProcessInfo(frames);
        var task = info.Tasks.SingleOrDefault();
        return (info.Status, task?.ReasonOfStop, string.Join(",", task?.Frames.Select(x => x.LineNumber) ?? []));
    }

    [Fact]
    public async Task DebugSessionReportsStatusAndTheTasksFrames()
    {
        await using var stub = await Controller.Start();
        var debug = (await library.Login(stub)).Debug;

        await debug.StartDebug();
        Assert.Equal((ProcessStatus.Running, StopReason.None, ""), await Where(debug));
        await debug.SetBreakPointByName("Scale");
        Assert.Equal((ProcessStatus.Stopped, StopReason.Breakpoint, "10,4"), await Where(debug));
        Assert.Equal((ProcessStatus.Stopped, StopReason.Breakpoint, "10"), await Where(debug, frames: 1));
        Assert.Equal("main.st", (await debug.GetDebugProcessInfo(1)).Tasks.Single().Frames.Single().SourceFileName);
        await debug.StopDebug();
        // After StopDebug the process is Detached and has no task left.
        Assert.Equal((ProcessStatus.Detached, null, ""), await Where(debug));
    }

    [Fact]
    public async Task BreakpointsOnlyAtValidPlacesAndResetOnce()
    {
        await using var stub = await Controller.Start();
        var debug = (await library.Login(stub)).Debug;

        var places = await debug.GetValidBreakPoints("main.st");
        int byPosition = await debug.SetBreakPointByPosition(4, "main.st");
        int byName = await debug.SetBreakPointByName("PLC_PRG");

        // The places come back in the stub's order, not sorted by line, so (5, 5) is last. A file
        // with no places gives an empty list.
        Assert.Equal([(3, 5), (4, 5), (10, 9), (11, 9), (5, 5)], places.Select(x => (x.LineNumber, x.ColumnNumber)));
        Assert.Empty(await debug.GetValidBreakPoints("other.st"));
        Assert.True(byPosition > 0 && byName > 0 && byName != byPosition);
        Assert.Equal(-1, await debug.SetBreakPointByPosition(7, "main.st"));
        Assert.Equal(-1, await debug.SetBreakPointByPosition(4, "other.st"));
        Assert.Equal(-1, await debug.SetBreakPointByName("NoSuchEntry"));
        Assert.True(await debug.ResetBreakPoint(byPosition));
        Assert.False(await debug.ResetBreakPoint(byPosition));
    }

    [Fact]
    public async Task StepsMoveTheFrameAsTheProgramRuns()
    {
        await using var stub = await Controller.Start();
        var debug = (await library.Login(stub)).Debug;
        await debug.StartDebug();
        int breakpoint = await debug.SetBreakPointByPosition(4, "main.st");

        await debug.StepInto(1);
        Assert.Equal((ProcessStatus.Stopped, StopReason.Trace, "10,4"), await Where(debug));
        await debug.StepOver(1);
        Assert.Equal("11,4", (await Where(debug)).Item3);
        await debug.StepOut(1);
        Assert.Equal("5", (await Where(debug)).Item3);
        await debug.StepOver(1);
        Assert.Equal("3", (await Where(debug)).Item3);
        await debug.StepOver(1);
        await debug.StepOver(1);
        Assert.Equal("5", (await Where(debug)).Item3);
        await debug.Resume(1);
        Assert.Equal((ProcessStatus.Stopped, StopReason.Breakpoint, "4"), await Where(debug));
        await debug.Continue();
        Assert.Equal("4", (await Where(debug)).Item3);
        await debug.ResetBreakPoint(breakpoint);
        await debug.Continue();
        Assert.Equal((ProcessStatus.Running, StopReason.None, ""), await Where(debug));
    }

    [Fact]
    public async Task DebugVariablesOfTheFrameDownToTheAskedDepth()
    {
        await using var stub = await Controller.Start();
        var session = await library.Login(stub);
        var counter = (await session.SymbolsIO.GetVariables()).Single(x => x.Name == "Counter");
        // Counter is written through SymbolsIO before debugging starts, so the debug view below
        // must show -7 rather than the stub's initial value.
        await session.SymbolsIO.WriteValue(counter.Parse("-7"));
        await session.Debug.StartDebug();
        await session.Debug.SetBreakPointByName("Scale");

        // With depth 0, Motor's SubValues stay null. With depth -1 they are filled one level down,
        // and its fields have no SubValues of their own. Naming "Counter" returns only that
        // variable.
        var top = await session.Debug.GetVariables(0, [], 0);
        var all = await session.Debug.GetVariables(1, [], -1);
        var asked = await session.Debug.GetVariables(1, ["Counter"], 1);

        Assert.Equal([("Speed", "REAL", "1.5", false), ("Motor", "MOTOR_T", "", true)], top.Select(x => (x.Name, x.Type, x.Value, x.HasFields)));
        Assert.Null(top.Last().SubValues);
        Assert.Equal(["Speed", "Motor", "Counter", "Flag", "Text"], all.Select(x => x.Name));
        var motor = all.Single(x => x.Name == "Motor");
        Assert.Equal([("Rpm", "1500"), ("Mode", "3")], motor.SubValues.Select(x => (x.Name, x.Value)));
        Assert.All(motor.SubValues, x => Assert.Null(x.SubValues));
        Assert.Equal([("Counter", "INT", "-7")], asked.Select(x => (x.Name, x.Type, x.Value)));
    }
}
