/*
 * Gives symbol access through the session's base connection: listing variables, reading and
 * writing values, and setting or reading the force list. Each method first resolves the base
 * session, throwing WrongSessionException if it or the session is null, then hands the call to its
 * symbol root.
 */
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Domain.ServiceSymbols;
using PlcCommunicationLibrary.Public.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Public.ServiceSymbols;
internal sealed class SymbolsService(PlcCommunicationSession _session) : ISymbolsRoot
{
    PlcCommunicationSession Session { get; init; } = _session;

    /// <summary>
    /// In the async methods a wrong session is reported through the returned task; in the non-async
    /// ones it is thrown straight at the call.
    /// </summary>
    public async Task<IEnumerable<IVariable>> GetVariables(CancellationToken token = default)
    {
        var baseSession = Session?.BasePLCCommunicationSession
            ?? throw new WrongSessionException();
        return await baseSession.BaseSymbolRoot.GetVariables(token);
    }

    /// <summary>
    /// The symbol root's task is returned as is, with no extra await.
    /// </summary>
    public Task<IEnumerable<VariableValue>> ReadValues(IEnumerable<IVariable> readList, CancellationToken token = default)
    {
        var baseSession = Session?.BasePLCCommunicationSession
            ?? throw new WrongSessionException();
        return baseSession.BaseSymbolRoot.ReadValues(readList, token);
    }

    public Task WriteValue(VariableValue newValue, CancellationToken token = default)
    {
        var baseSession = Session?.BasePLCCommunicationSession
            ?? throw new WrongSessionException();
        return baseSession.BaseSymbolRoot.WriteValue(newValue, token);
    }

    public async Task WriteValues(IEnumerable<VariableValue> newValues, CancellationToken token = default)
    {
        var baseSession = Session?.BasePLCCommunicationSession
            ?? throw new WrongSessionException();
        await baseSession.BaseSymbolRoot.WriteValues(newValues, token);
    }

    /// <summary>
    /// The forcing values go to the symbol root as given; their content is not checked here.
    /// </summary>
    public async Task SetForceList(IEnumerable<VariableValue> ForcingValues, CancellationToken token = default)
    {
        var baseSession = Session?.BasePLCCommunicationSession
            ?? throw new WrongSessionException();
        await baseSession.BaseSymbolRoot.SetForceList(ForcingValues, token);
    }

    public Task<IEnumerable<VariableValue>> GetForceList(IEnumerable<IVariable> allRootVars, CancellationToken token = default)
    {
        var baseSession = Session?.BasePLCCommunicationSession
            ?? throw new WrongSessionException();
        return baseSession.BaseSymbolRoot.GetForceList(allRootVars, token);
    }
}
