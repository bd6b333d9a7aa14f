// The debugger of the PLC stand-in (a plain stand-in, not a controller): a small model of the
// loaded program, one source file whose one task runs a main body that calls one function.
using System.Text.Json.Nodes;

namespace PlcStub;

public sealed class StubDebugger
{
    public const string SourceFile = "main.st";
    const int TaskId = 1;
    // ProcessStatus and StopReason numbers as the library reads them.
    const int Connected = 2, Stopped = 5, Running = 6, Detached = 9;
    const int NoReason = 1, Trace = 2, Breakpoint = 3;

    /// <summary>The valid places in the order one cycle runs them; depth 1 is inside Scale, called from line 4.</summary>
    static readonly (int Line, int Column, int Depth)[] Program = [(3, 5, 0), (4, 5, 0), (10, 9, 1), (11, 9, 1), (5, 5, 0)];
    static readonly Dictionary<string, int> Entries = new() { ["PLC_PRG"] = 3, ["Scale"] = 10 };
    /// <summary>Variables each function sees, by depth.</summary>
    static readonly string[][] FrameVariables = [["Counter", "Speed", "Flag", "Text", "Motor"], ["Speed", "Motor"]];

    readonly SortedDictionary<int, int> breakpoints = [];
    int lastBreakpointId;
    bool debugging;
    bool detached;
    int? stoppedAt;
    int reasonOfStop = NoReason;

    public int Status => !debugging ? (detached ? Detached : Connected) : stoppedAt is null ? Running : Stopped;

    public JsonObject Answer(string method, JsonObject args, StubSymbols symbols)
    {
        switch (method)
        {
            case "startdebug":
                debugging = true;
                StopAtFirstBreakpoint();
                return PlcStubServer.Status("Success");
            case "stopdebug":
                debugging = false;
                detached = true;
                stoppedAt = null;
                return PlcStubServer.Status("Success");
            case "getprocessinfo":
                var frames = Frames().Take((int?)args["FrameMaxCount"] ?? 0)
                    .Select((line, id) => (JsonNode)new JsonObject { ["FrameID"] = id, ["Source"] = SourceFile, ["Line"] = line });
                var task = new JsonObject
                {
                    ["Id"] = TaskId,
                    ["TaskName"] = "MainTask",
                    ["ReasonOfStop"] = stoppedAt is null ? NoReason : reasonOfStop,
                    ["Frames"] = new JsonArray([.. frames])
                };
                return PlcStubServer.Status("Success", new JsonObject
                {
                    ["ProcessInformation"] = new JsonObject { ["Status"] = Status, ["Tasks"] = debugging ? new JsonArray(task) : new JsonArray() }
                });
            case "setbreakpoint":
                return PlcStubServer.Status("Success", new JsonObject { ["BreakPointID"] = SetBreakpoint(args) });
            case "resetbreakpoint":
                return PlcStubServer.Status(breakpoints.Remove((int?)args["BreakPointID"] ?? 0) ? "Success" : "Unknown breakpoint");
            case "debugstep":
                return Step((int?)args["Step"] ?? -1, (int?)args["ThreadNum"] ?? 0);
            case "getvalidbreakpoints":
                var places = IsSource(args) ? Program.Select(x => (JsonNode)new JsonObject { ["LineNumber"] = x.Line, ["ColumnNumber"] = x.Column }) : [];
                return PlcStubServer.Status("Success", new JsonObject { ["PossibleBPplaces"] = new JsonArray([.. places]) });
            case "getdebugvariables":
                return Variables(args, symbols);
            default:
                return PlcStubServer.Status($"Unknown method {method}");
        }
    }

    static bool IsSource(JsonObject args) => Path.GetFileName((string?)args["FileName"]) == SourceFile;

    int SetBreakpoint(JsonObject args)
    {
        int? line = args["EntryName"] is { } entry ? Entries.GetValueOrDefault((string?)entry ?? "", -1)
                  : IsSource(args) ? (int?)args["LineNumber"] : null;
        if (!Program.Any(x => x.Line == line))
            return -1;
        breakpoints[++lastBreakpointId] = line!.Value;
        StopAtFirstBreakpoint();
        return lastBreakpointId;
    }

    /// <summary>While debugging, a running task stops at the first breakpoint set.</summary>
    void StopAtFirstBreakpoint()
    {
        if (!debugging || stoppedAt is not null || breakpoints.Count == 0)
            return;
        stoppedAt = Array.FindIndex(Program, x => x.Line == breakpoints.First().Value);
        reasonOfStop = Breakpoint;
    }

    /// <summary>The first place after the current one, in the order the program runs, that matches.</summary>
    static int? Next(int from, Func<(int Line, int Column, int Depth), bool> matches)
        => Enumerable.Range(1, Program.Length).Select(k => (from + k) % Program.Length).Cast<int?>().FirstOrDefault(i => matches(Program[i!.Value]));

    JsonObject Step(int step, int threadNum)
    {
        if (stoppedAt is not { } at)
            return PlcStubServer.Status("Task is not stopped");
        if (threadNum != TaskId && threadNum != -1)
            return PlcStubServer.Status("Unknown task");
        int depth = Program[at].Depth;
        reasonOfStop = Trace;
        switch (step)
        {
            case 0:
                stoppedAt = (at + 1) % Program.Length;
                break;
            case 1:
                stoppedAt = Next(at, x => x.Depth < depth) ?? 0;
                break;
            case 2:
                stoppedAt = Next(at, x => x.Depth <= depth);
                break;
            case 3 or 4:
                stoppedAt = Next(at, x => breakpoints.ContainsValue(x.Line));
                reasonOfStop = Breakpoint;
                break;
            default:
                return PlcStubServer.Status("Unknown or wrong parameter: Step");
        }
        return PlcStubServer.Status("Success");
    }

    /// <summary>Lines of the stopped task's frames, the innermost first.</summary>
    IEnumerable<int> Frames()
    {
        if (stoppedAt is not { } at)
            yield break;
        int depth = Program[at].Depth;
        yield return Program[at].Line;
        for (int i = at - 1; i >= 0 && depth > 0; i--)
            if (Program[i].Depth < depth)
            {
                depth = Program[i].Depth;
                yield return Program[i].Line;
            }
    }

    JsonObject Variables(JsonObject args, StubSymbols symbols)
    {
        int frameId = (int?)args["FrameID"] ?? -1;
        int deepMax = (int?)args["StructuresDeepMax"] ?? 0;
        var asked = (args["Variables"] as JsonArray)?.Select(x => (string?)x).ToList() ?? [];
        var depths = Frames().Select((_, index) => stoppedAt is { } at ? Program[at].Depth - index : 0).ToList();
        if (depths.Count == 0 || frameId >= depths.Count)
            return PlcStubServer.Status("No frame");

        var names = (frameId < 0 ? depths : [depths[frameId]]).SelectMany(depth => FrameVariables[depth]).Distinct()
            .Where(name => asked.Count == 0 || asked.Contains(name));
        var variables = names.Select(name => symbols.Root(name)).OfType<StubSymbols.Symbol>().Select(x => Describe(x, deepMax));
        return PlcStubServer.Status("Success", new JsonObject { ["Variables"] = new JsonArray([.. variables]) });
    }

    static JsonNode Describe(StubSymbols.Symbol symbol, int deepMax)
    {
        var variable = new JsonObject
        {
            ["Name"] = symbol.Name,
            ["Type"] = symbol.TypeName,
            ["Value"] = symbol.Format(),
            ["HasFields"] = symbol.Fields.Count > 0
        };
        if (symbol.Fields.Count > 0 && deepMax > 0)
            variable["SubValues"] = new JsonArray([.. symbol.Fields.Select(x => Describe(x, deepMax - 1))]);
        return variable;
    }
}
