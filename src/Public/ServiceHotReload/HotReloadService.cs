/*
 * Sends hot-reload commands through the hot-reload part of the session's base connection. Each
 * command method passes its HotReloadCommand value as an int to DoExecuteCommand and casts the
 * awaited result to HotReloadResult. If the session, its base connection or its hot-reload part is
 * null, WrongSessionException is used instead of a command. Every method takes its own response
 * timeout rather than one stored with the service.
 */
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Public.Exceptions;
using System;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Public.ServiceHotReload;

internal sealed class HotReloadService(PlcCommunicationSession _session) : IHotReloadService
{
    PlcCommunicationSession Session { get; init; } = _session;

    /// <summary>
    /// These methods are async, so a WrongSessionException is not thrown at the call but is carried
    /// by the returned task and raised when it is awaited.
    /// </summary>
    public async Task<IApplicationAndRuntimeState> AskApplicationAndRuntimeState(TimeSpan sessionTimeout, CancellationToken cancel) 
        => await (Session?.BasePLCCommunicationSession?.BaseHotReload?.AskApplicationAndRuntimeState(sessionTimeout, cancel)
            ?? throw new WrongSessionException());

    /// <summary>
    /// ColdStart and the four methods below differ only in the HotReloadCommand value they send.
    /// </summary>
    public async Task<HotReloadResult> ColdStart(TimeSpan sessionTimeout, CancellationToken cancel) => (HotReloadResult)await (Session?.BasePLCCommunicationSession?.BaseHotReload?.DoExecuteCommand((int)HotReloadCommand.ColdStart, sessionTimeout, cancel)
            ?? throw new WrongSessionException());

    public async Task<HotReloadResult> ColdStop(TimeSpan sessionTimeout, CancellationToken cancel) => (HotReloadResult)await (Session?.BasePLCCommunicationSession?.BaseHotReload?.DoExecuteCommand((int)HotReloadCommand.ColdStop, sessionTimeout, cancel)
            ?? throw new WrongSessionException());

    public async Task<HotReloadResult> HotPause(TimeSpan sessionTimeout, CancellationToken cancel) => (HotReloadResult)await (Session?.BasePLCCommunicationSession?.BaseHotReload?.DoExecuteCommand((int)HotReloadCommand.HotPause, sessionTimeout, cancel)
            ?? throw new WrongSessionException());

    public async Task<HotReloadResult> HotResume(TimeSpan sessionTimeout, CancellationToken cancel) => (HotReloadResult)await (Session?.BasePLCCommunicationSession?.BaseHotReload?.DoExecuteCommand((int)HotReloadCommand.HotResume, sessionTimeout, cancel)
            ?? throw new WrongSessionException());

    public async Task<HotReloadResult> UnloadUserProgramm(TimeSpan sessionTimeout, CancellationToken cancel) => (HotReloadResult)await(Session?.BasePLCCommunicationSession?.BaseHotReload?.DoExecuteCommand((int)HotReloadCommand.UnLoadUserProgramm, sessionTimeout, cancel)
            ?? throw new WrongSessionException());
}
