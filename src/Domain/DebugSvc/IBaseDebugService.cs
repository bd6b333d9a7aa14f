using PlcCommunicationLibrary.Public.ServiceDebug;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;


namespace PlcCommunicationLibrary.Domain.DebugSvc
{
    /// <summary>
    /// Internal debugger contract; stepping goes through one DebugStep method with a step kind
    /// rather than separate step methods. FrameID -1 means all frames, and an empty
    /// AskingVariablesList means every variable of the chosen frames.
    /// </summary>
    interface IBaseDebugService
    {
        /// <summary>
        /// запустить отладчик
        /// </summary>
        Task StartDebug(CancellationToken cancellationToken = default);

        /// <summary>
        /// остановить отладчик
        /// </summary>
        Task StopDebug(CancellationToken cancellationToken = default);

        
        /// <summary>
        /// получить информацию о запущенном процессе
        /// </summary>
        Task<PlcCommunicationLibrary.Public.ServiceDebug.ProcessInfo> GetDebugProcessInfo(int FrameMaxCount, CancellationToken cancellationToken = default);
        

        /// <summary>
        /// установить брейкпоинт по имени
        /// </summary>
        Task<int> SetBreakPointByName(string EntryName, CancellationToken cancellationToken = default);

        /// <summary>
        /// установить брейкпоинт по номеру строки и имени файла
        /// </summary>
        Task<int> SetBreakPointByPos(int LineNumber, string fullFileName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Сбросить брейкпоинт по порядковому номеру
        /// </summary>
        Task<bool> ResetBreakPoint(int id, CancellationToken cancellationToken = default);

        /// <summary>
        /// Шаг 
        /// </summary>
        /// <param name="ThreadNum"> id потока по reader->GetInfo().ThreadNumber</param>
        Task DebugStep(DebugStep step, int ThreadNum, CancellationToken cancellationToken = default);
        
        /// <summary>
        /// Returns the positions in the given file where a breakpoint can be set, so a line can be
        /// checked before SetBreakPointByPos.
        /// </summary>
        Task<IReadOnlyCollection<BreakPointLocation>> GetValidBreakPoints(string fullFileName, CancellationToken cancellationToken = default);

        /// <summary>
        /// Получить все переменные,запрошенные ил же запрашиваемые рекурсивно в структурах
        /// </summary>
        /// <param name="StructuresDeepMax">Максимальная глубина попадания в структуры</param>
        /// <param name="AskingVariablesList">Список запрашиваемых переменных, если список пустой, то запрашиваются переменные из всех Frame </param>
        /// <param name="FrameID">Если указан FrameID, то переменные запрашиваются из конкретного Frame; при  -1 из всех Frame</param>
        Task<IReadOnlyCollection<DebugVariable>> GetVariables(int StructuresDeepMax, IReadOnlyCollection<string> AskingVariablesList, int FrameID = -1, CancellationToken cancellationToken = default);
    }
}
