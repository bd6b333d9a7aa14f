/*
 * Runs server-defined commands on the PLC through the session's HTTP client and reads the state of
 * the runtime and its application. Both service methods post an "executecommand" call whose args
 * hold the session id, a command number and a timeout in milliseconds. They then map the reply's
 * status text: a parameter error becomes WrongInputDataException, a command error return carries
 * an integer code, "Success" gives the result, and anything else gives WrongSessionException. The
 * state query sends command 10 and packs the numeric reply fields into an
 * ApplicationAndRuntimeState, and cancellation in either method surfaces as
 * CommunicationTimeoutException.
 */
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.ServiceHotReload;
using System.Text.Json.Nodes;

namespace PlcCommunicationLibrary.Domain.HotReload;

using System.Net.Http.Json;

/// <summary>
/// Read-only snapshot filled only through initializers by AskApplicationAndRuntimeState; numeric
/// fields missing from the reply end up as zero and Events as null.
/// </summary>
internal sealed class ApplicationAndRuntimeState : IApplicationAndRuntimeState
{
    public ApplicationState State { get; init; }
    public bool isForcedToRun { get; init; } = false;
    public uint LastDebugState { get; init; } = 0;
    public RestartReason ReasonOfRestart { get; init; }
    public ushort LastError { get; init; } = 0;
    public IEnumerable<string>? Events { get; init; } = null;
}

internal sealed class ApplicationInformation : IApplicationInformation
{
    public string TargetName { get; init; }
    public string TargetVersion { get; init; }
    public string DeviceID { get; init; }
    public string SerialNumer { get; init; }
    public string ProjectName { get; init; }
    public string ProjectID { get; init; }
    public string ProjectRevision { get; init; }
    public string ProjectExtraInformation { get; init; }
    public string TargetID { get; init; }
}

/// <summary>
/// Like the files service, this class keeps only the session and checks it at the start of every
/// call.
/// </summary>
internal sealed class BaseHotReloadService(IBasePLCCommunicationSession _session) : IBaseHotReloadService
{
    /// <summary>
    /// Сессия, задавшая команду
    /// </summary>
    private IBasePLCCommunicationSession Session { get; init; } = _session;

    /// <summary>
    /// Выполняет предопределенные сервером команды и возвращает код завершения (0 - OK)
    /// </summary>
    /// <param name="command">Команда</param>
    /// <param name="timeout">Таймаут сессии</param>
    /// <param name="cancellation">Флаг отмены работы</param>
    /// <returns>Код выполнения</returns>
    public async Task<int> DoExecuteCommand(int               command,
                                            TimeSpan          timeout,
                                            CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || (Session?.TheHttpClient is null) || (Session?.SessionId == 0))
        {
            throw new WrongSessionException();
        }

        try
        {
            // The timeout is truncated to whole milliseconds, so 1.5 seconds is sent as 1500, and
            // anything under one millisecond is sent as 0.
            var message = new JsonObject
                          {
                              ["args"] = new JsonObject
                                         {
                                             ["sessionID"] = Session.SessionId,
                                             ["command"] = command,
                                             ["timeout"] = (int) timeout.TotalMilliseconds
                                         }
                          };
            var asyncCommandData = Session.TheHttpClient.PostAsync(Session.ServerConnectionPoint,
                                                                   (Session as BasePLCCommunicationSession)?.MakeContentWithValue("executecommand", message),
                                                                   cancellation) ?? throw new WrongSessionException();
            using (var response = await asyncCommandData)
            {
                var callResult = await response.Content.ReadFromJsonAsync<CallResult?>(cancellation);
                // The parameter-error prefix is 27 characters long and the slice starts at index
                // 28, so the message passed on skips the prefix and the one character after it.
                if (callResult?.result?.result?.StartsWith("Unknown or wrong parameter:") ?? false)
                {
                    throw new WrongInputDataException((callResult?.result?.result?[28..]) ?? "");
                }

                // The 30-character prefix includes its trailing space, so "Execute command error
                // return: 5" returns 5; in this method a command failure is a return value, not an
                // exception.
                if (callResult?.result?.result?.StartsWith("Execute command error return: ") ?? false)
                {
                    return Convert.ToInt32((callResult?.result?.result?[30..]));
                }

                // A plain "Success" maps to 0; a missing reply or any other text is treated as a
                // bad session.
                if ((callResult?.result?.result ?? "nothing") == "Success")
                {
                    return 0;
                }

                throw new WrongSessionException();
            }
        }
        catch (OperationCanceledException)
        {
            throw new CommunicationTimeoutException();
        }
    }


    /// <summary>
    /// Метод запрашивает состояние рантайма и приложения в нем
    /// </summary>
    public async Task<IApplicationAndRuntimeState> AskApplicationAndRuntimeState(TimeSpan          sessionTimeout,
                                                                                 CancellationToken cancelation)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || (Session?.TheHttpClient is null) || (Session?.SessionId == 0))
        {
            throw new WrongSessionException();
        }

        try
        {
            // Builds the same request as DoExecuteCommand, with the command number fixed to 10.
            var message = new JsonObject
                          {
                              ["args"] = new JsonObject
                                         {
                                             ["sessionID"] = Session.SessionId,
                                             ["command"] = 10,
                                             ["timeout"] = (int) sessionTimeout.TotalMilliseconds
                                         }
                          };
            var asyncCommandData = Session.TheHttpClient.PostAsync(Session.ServerConnectionPoint,
                                                                   (Session as BasePLCCommunicationSession)?.MakeContentWithValue("executecommand", message),
                                                                   cancelation) ?? throw new WrongSessionException();
            using (var response = await asyncCommandData)
            {
                var callResult = await response.Content.ReadFromJsonAsync<CallResult?>(cancelation);
                if (callResult?.result?.result?.StartsWith("Unknown or wrong parameter:") ?? false)
                {
                    throw new WrongInputDataException((callResult?.result?.result?[28..]) ?? "");
                }

                if (callResult?.result?.result?.StartsWith("Execute command error return: ") ?? false)
                {
                    // The error code is thrown inside ExecuteCommandException here, because this
                    // method returns a state object rather than a code.
                    throw new ExecuteCommandException(Convert.ToInt32((callResult?.result?.result?[30..])));
                }

                if ((callResult?.result?.result ?? "nothing") == "Success")
                {
                    // Numeric reply fields are cast directly to the enum and integer types, and
                    // missing ones default to 0; AutorunStatus counts as forced only when it
                    // equals 1, so a value of 2 yields false.
                    return new ApplicationAndRuntimeState
                           {
                               State = (ApplicationState) (callResult?.result?.State ?? 0),
                               ReasonOfRestart = (RestartReason) (callResult?.result?.LastRebootStatus ?? 0),
                               isForcedToRun = (callResult?.result?.AutorunStatus ?? 0) == 1,
                               LastDebugState = (uint) (callResult?.result?.LastDebugStatus ?? 0),
                               LastError = (ushort) (callResult?.result?.LastError ?? 0),
                               Events = callResult?.result?.Events
                           };
                }

                throw new WrongSessionException();
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation while the request is posted or the reply is read is reported as a
            // timeout.
            throw new CommunicationTimeoutException();
        }
    }
}
