/*
 * Sends the controller's debugger commands as JSON-RPC posts over the logged-in session's
 * HttpClient. Each public method builds a JsonObject of named arguments. Most pass it through
 * CallDebugger, which throws WrongSessionException unless the reply's result is "Success".
 * ResetBreakPoint calls PostDebugger directly and reports a non-success reply as false instead of
 * throwing. PostDebugger checks the session, adds its sessionID to the arguments, nests them under
 * "args", and turns cancellation into CommunicationTimeoutException. The session, with its id,
 * client and connection point, is the only state shared by the calls.
 */
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.ServiceDebug;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace PlcCommunicationLibrary.Domain.DebugSvc;

internal sealed class BaseDebugService(IBasePLCCommunicationSession _session) : IBaseDebugService
{
    /// <summary>
    /// Сессия, задавшая команду
    /// </summary>
    private IBasePLCCommunicationSession Session { get; init; } = _session;

    public async Task StartDebug(CancellationToken cancellationToken = default)
        => await CallDebugger("startdebug", [], cancellationToken);

    public async Task StopDebug(CancellationToken cancellationToken = default)
        => await CallDebugger("stopdebug", [], cancellationToken);

    /// <summary>
    /// A "Success" reply that carries no ProcessInformation is also reported as
    /// WrongSessionException.
    /// </summary>
    public async Task<ProcessInfo> GetDebugProcessInfo(int FrameMaxCount, CancellationToken cancellationToken = default)
        => (await CallDebugger("getprocessinfo", new() { ["FrameMaxCount"] = FrameMaxCount }, cancellationToken)).ProcessInformation
           ?? throw new WrongSessionException();

    /// <returns>номер установленной точки останова или (-1) - ошибка</returns>
    public async Task<int> SetBreakPointByName(string EntryName, CancellationToken cancellationToken = default)
        => (await CallDebugger("setbreakpoint", new() { ["EntryName"] = EntryName }, cancellationToken)).BreakPointID ?? -1;

    /// <returns>номер установленной точки останова или (-1) - ошибка</returns>
    public async Task<int> SetBreakPointByPos(int LineNumber, string fullFileName, CancellationToken cancellationToken = default)
        => (await CallDebugger("setbreakpoint", new() { ["LineNumber"] = LineNumber, ["FileName"] = fullFileName }, cancellationToken)).BreakPointID ?? -1;

    /// <returns> true – успех, false - ошибка</returns>
    public async Task<bool> ResetBreakPoint(int id, CancellationToken cancellationToken = default)
        => (await PostDebugger("resetbreakpoint", new() { ["BreakPointID"] = id }, cancellationToken))?.result == "Success";

    /// <summary>
    /// The step is sent as its enum number; for example, dbg_StepOver sends "Step":2.
    /// </summary>
    public async Task DebugStep(DebugStep step, int ThreadNum, CancellationToken cancellationToken = default)
        => await CallDebugger("debugstep", new() { ["Step"] = (int)step, ["ThreadNum"] = ThreadNum }, cancellationToken);

    /// <summary>
    /// A successful reply without PossibleBPplaces gives an empty collection rather than null.
    /// </summary>
    public async Task<IReadOnlyCollection<BreakPointLocation>> GetValidBreakPoints(string fullFileName, CancellationToken cancellationToken = default)
        => (await CallDebugger("getvalidbreakpoints", new() { ["FileName"] = fullFileName }, cancellationToken)).PossibleBPplaces ?? [];

    /// <summary>
    /// The names go as a JSON array of strings. The default FrameID of -1 is sent as it is, leaving
    /// its meaning to the debugger.
    /// </summary>
    public async Task<IReadOnlyCollection<DebugVariable>> GetVariables(int StructuresDeepMax, IReadOnlyCollection<string> AskingVariablesList, int FrameID = -1, CancellationToken cancellationToken = default)
        => (await CallDebugger("getdebugvariables",
                               new()
                               {
                                   ["StructuresDeepMax"] = StructuresDeepMax,
                                   ["Variables"] = new JsonArray(AskingVariablesList.Select(name => (JsonNode?)name).ToArray()),
                                   ["FrameID"] = FrameID
                               }, cancellationToken)).Variables ?? [];

    /// <summary>
    /// Posts the method and accepts only a "Success" reply; any other reply means a bad session.
    /// </summary>
    async Task<MethodCallStatus> CallDebugger(string method, JsonObject args, CancellationToken cancellation)
    {
        // A null status, from an empty body or a reply without result, fails the comparison below
        // and so also throws.
        var status = await PostDebugger(method, args, cancellation);
        return status?.result == "Success" ? status : throw new WrongSessionException();
    }

    /// <summary>
    /// Request body shape is {"args":{"sessionID", ...args}}, as for executecommand.
    /// </summary>
    async Task<MethodCallStatus?> PostDebugger(string method, JsonObject args, CancellationToken cancellation)
    {
        // A missing connection point, no HttpClient, or a SessionId of 0 all count as no session,
        // and nothing is sent.
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || (Session?.TheHttpClient is null) || (Session?.SessionId == 0))
        {
            throw new WrongSessionException();
        }

        try
        {
            // The id is written into the caller's argument object, so it travels next to the
            // method's own arguments. For example, StopDebug sends {"args":{"sessionID":N}}.
            args["sessionID"] = Session.SessionId;
            var message = new JsonObject { ["args"] = args };
            // The method name and the wrapped arguments become the request body through the
            // session's content builder, posted to the session's connection point.
            var asyncCommandData = Session.TheHttpClient.PostAsync(Session.ServerConnectionPoint,
                                                                   (Session as BasePLCCommunicationSession)?.MakeContentWithValue(method, message),
                                                                   cancellation) ?? throw new WrongSessionException();
            using var response = await asyncCommandData;
            // The reply is read as a CallResult whose result member holds the status; a missing
            // body or result gives null.
            return (await response.Content.ReadFromJsonAsync<CallResult?>(cancellation))?.result;
        }
        catch (OperationCanceledException)
        {
            // This covers the caller's token as well as HttpClient's own timeout, since
            // TaskCanceledException derives from OperationCanceledException. Other failures, such
            // as HTTP or JSON errors, pass through unchanged.
            throw new CommunicationTimeoutException();
        }
    }
}
