using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Public.ServiceHotReload
{
    /// <summary>
    /// Values are the command codes sent to the runtime, so the numbers must not change.
    /// </summary>
    public enum HotReloadCommand
    {
        /// <summary>
        /// каждый раз при запуске программы осуществляется полный рестарт (сброс всех выходов, инициализация всех переменных) в состояние до запуска пользовательской программы.
        /// </summary>
        ColdStart = 1,


        /// <summary>
        /// остановка текущей пользовательской программы, PLC Runtime остается запущенной и готовой для новой загрузки пользовательской программы

        /// </summary>
        ColdStop = 2,
        
        /// <summary>
        /// остановка вызовов задач пользовательской программы.
        /// </summary>
        HotPause = 3,

        /// <summary>
        /// продолжение вызовов задач пользовательской программы, остановленной с помощью HOTPAUSE
        /// </summary>
        HotResume = 4,

        /// <summary>
        /// удаление инициализированных ранее выборок и переменных в случае если skip = 0 или повторная инициализация выборок и переменных в случае, когда skip = 1 
        ///  таймер перезапускается, когда skip = 1
        /// </summary>
        UnLoadUserProgramm = 5
    }

    /// <summary>
    /// Result codes; 0 is success and the numbers are kept explicit so they match returned codes.
    /// </summary>
    public enum HotReloadResult
    {
        Success = 0,
        TooBigData = 1,
        WriteError = 2,
        WaitError = 3,
        ReadError = 4,
        NotSupported = 5,
        BadData = 6,
        WrongState = 7,
        BadResult
        = 8,
        WrongBroker = 9,
    }

    /// <summary>
    /// RunInProgress and Run take the implicit values 2 and 3, and Stopping jumps to 10; the
    /// numbers must match the state the runtime reports.
    /// </summary>
    public enum ApplicationState
    {
        Fail = 0,       
        NotRunned = 1,
        RunInProgress,
        Run,
        TemporaryStopped = 4,
        SafeMode = 5, 
        Stopping = 10
    }


    /// <summary>
    /// Members are explicit numbers for the reason codes the runtime reports. The commands use 10,
    /// 11 and 12 where the comments list 6 and 7, so the explicit values decide how codes map.
    /// </summary>
    public enum RestartReason
    {                  
        /*  POWER_UP = 0  -> GlobalError
         *  HOT_RESET =	1 -> Power
         *  ERROR =	2   -> Button
         *  EXTERN =	3
         *  WATCHDOG =	4
         *  EXCEPTION =	5
         *  COMMAND =	6 -> RuntimeCommand
         */


        GlobalError = 0, //  RESET_POWER              0 Power-up               
        Power = 1,  //  RESET_HOT                1 Hot Reset              
        Button = 2,  //  RESET_ERROR              2 Error
        External = 3,  //  RESET_EXTERN             3 Extern reset
        WatchDog = 4, // RESET_WATCHDOG           4 Watch Dog reset                    
        Exception = 5,  //  RESET_EXCEPTION          5 Exception reset                    
        RuntimeCommand = 10,  //  RESET_COMMAND            6 Command reset                      
        IDECommand = 11,  //  RESET_PLC                7 IDE reset                          
        InternalCommand = 12
    }

    /// <summary>
    /// Snapshot of application state and of the last restart, returned by
    /// AskApplicationAndRuntimeState.
    /// </summary>
    public interface IApplicationAndRuntimeState
    {

        ApplicationState State { get; init; }           // Состояние
        bool isForcedToRun { get; init; }               // Принудительный запуск рантайма
        uint LastDebugState { get; init; }         // Последнее  состояние отладчика -> upload.dbg.savedState 
        RestartReason ReasonOfRestart { get; init; }    // Причина последнего рестарта контроллера -> upload.dbg.oldReason
        ushort LastError { get; init; }          // Последняя ошибка -> upload.dbg.errorNumber
        IEnumerable<string> Events { get; init; }   // События рестарта
    }



    /// <summary>
    /// Public run control API; each command waits for the runtime reply up to sessionTimeout.
    /// </summary>
    public interface IHotReloadService
    {
        Task<HotReloadResult> ColdStart(TimeSpan sessionTimeout, CancellationToken cancel);
        Task<HotReloadResult> ColdStop(TimeSpan sessionTimeout, CancellationToken cancel);
        Task<HotReloadResult> HotPause(TimeSpan sessionTimeout, CancellationToken cancel);
        Task<HotReloadResult> HotResume(TimeSpan sessionTimeout, CancellationToken cancel);
        Task<HotReloadResult> UnloadUserProgramm(TimeSpan sessionTimeout, CancellationToken cancel);

        Task<IApplicationAndRuntimeState> AskApplicationAndRuntimeState(TimeSpan sessionTimeout, CancellationToken cancelation);
    }
}
