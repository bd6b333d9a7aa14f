/*
 * Debug step kinds, sent to the debugger as their integer values 0 to 4.
 */
using System.Net.Http;
using System.Threading;
using PlcCommunicationLibrary.Domain.ServiceSymbols;
using PlcCommunicationLibrary.Public;

namespace PlcCommunicationLibrary.Domain.DebugSvc
{
    internal enum DebugStep: int
    {
        dbg_StepInto = 0,
        dbg_StepOut = 1,
        dbg_StepOver = 2,
        dbg_Resume = 3,
        dbg_Continue = 4
    }
}
