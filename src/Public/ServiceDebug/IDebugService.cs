using PlcCommunicationLibrary.Public;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Public.ServiceDebug
{
    /// <summary>
    /// Debug process states reported in ProcessInfo; Invalid is the zero value and so also the
    /// default.
    /// </summary>
    public enum ProcessStatus
    {
        Invalid,
        Unloaded,
        Connected,
        Attaching,
        Launching,
        Stopped,
        Running,
        Stepping,
        Crashed,
        Detached,
        Exited,
        Suspended
    };

    /// <summary>
    /// Why the debugged process stopped; Invalid is the zero value, and None is a separate member.
    /// </summary>
    public enum StopReason
    {
        Invalid,
        None,
        Trace,
        Breakpoint,
        Watchpoint,
        Signal,
        Exception,
        Exec,
        PlanComplete,
        ThreadExiting,
        Instrumentation,
        ProcessorTrace,
        Fork,
        VFork,
        VForkDone
    }

    /// <summary>
    /// Public debugger API. StepInto, StepOut, StepOver and Resume take the thread number from the
    /// process info; breakpoint ids from the SetBreakPoint methods are the ids ResetBreakPoint
    /// takes.
    /// </summary>
    public interface IDebugService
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
        /// Не работает по какой-то причине на последних прошивках
        /// </summary>
        Task<ProcessInfo> GetDebugProcessInfo(int FramesDeepMax, CancellationToken cancellationToken = default);


        /// <summary>
        /// Получить список переменных для данного стека 
        /// </summary>
        /// <param name="StructuresDeepMax">максимальная глубина входа в структуры</param>
        /// <param name="AskingVariablesList">список запрашиваемых переменных, если список будет пустой - список переменных будет приходить со всего стека</param>
        /// <param name="FrameID">если -1 - список запрашивается со всего стека, если указантолько с указанного фрейма</param>
        Task<IReadOnlyCollection<DebugVariable>> GetVariables(int StructuresDeepMax, IReadOnlyCollection<string> AskingVariablesList, int FrameID = -1, CancellationToken cancellationToken = default);

        
        /// <summary>
        /// установить брейкпоинт по позиции в коде
        /// </summary>
        /// <param name="LineNumber"> номер строки </param>
        /// <param name="FileName"> имя файла </param>
        Task<int> SetBreakPointByPosition(int LineNumber, string FileName, CancellationToken cancellationToken = default);


        /// <summary>
        /// установить брейкпоинт по имени
        /// </summary>
        Task<int> SetBreakPointByName(string EntryName, CancellationToken cancellationToken = default);

        /// <summary>
        /// сбросить брейкпоинт по индексу
        /// </summary>
        Task<bool> ResetBreakPoint(int BreakPointID, CancellationToken cancellationToken = default);


        /// <summary>
        /// прыгнуть 
        /// </summary>
        /// <param name="TaskID"> id потока по reader->GetInfo().ThreadNumber</param>
        Task StepInto(int TaskID, CancellationToken cancellationToken = default);


        /// <summary>
        /// выйти из фрейма
        /// </summary>
        /// <param name="TaskID"> id потока по reader->GetInfo().ThreadNumber</param>
        Task StepOut(int TaskID, CancellationToken cancellationToken = default);


        /// <summary>
        /// обойти
        /// </summary>
        /// <param name="TaskID"> id потока по reader->GetInfo().ThreadNumber</param>
        Task StepOver(int TaskID, CancellationToken cancellationToken = default);


        /// <summary>
        /// продолжить из-под брейкпоинта
        /// </summary>
        /// <param name="TaskID"> id потока по reader->GetInfo().ThreadNumber</param>
        Task Resume(int TaskID, CancellationToken cancellationToken = default);


        /// <summary>
        /// неизвестно
        /// !!!не работает на последней прошивке
        /// </summary>
        Task Continue(CancellationToken cancellationToken = default);


        /// <summary>
        /// получить возможные брейкпоинты, допустимые в данном файле
        /// </summary>
        Task<IReadOnlyCollection<BreakPointLocation>> GetValidBreakPoints(string FileName, CancellationToken cancellationToken = default);
    }
}
