using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Domain.DebugSvc;
using PlcCommunicationLibrary.Public.Exceptions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Public.ServiceDebug;
/// <summary>
/// A missing session or debug service throws WrongSessionException synchronously.
/// </summary>
internal sealed class DebugService(PlcCommunicationSession _session) : IDebugService
{
    PlcCommunicationSession Session { get; init; } = _session;

    public Task StartDebug(CancellationToken cancel)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.StartDebug(cancel)
            ?? throw new WrongSessionException();

    /// <summary>
    /// FramesDeepMax is passed through without a range check.
    /// </summary>
    public Task<ProcessInfo> GetDebugProcessInfo(int FramesDeepMax, CancellationToken cancellationToken = default)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.GetDebugProcessInfo(FramesDeepMax, cancellationToken)
            ?? throw new WrongSessionException();

    /// <summary>
    /// Прекращение отладки программы
    /// В любом случае прекращение работы
    /// </summary>
    /// <returns></returns>
    public Task StopDebug(CancellationToken token)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.StopDebug(token)
            ?? throw new WrongSessionException();

    /// <summary>
    /// Установка точки останова по номеру строки исходного текста
    /// </summary>
    /// <param name="LineNumber">номер строки в файле для установки точки останова</param>
    /// <returns>номер установленной точки останова или (-1) - ошибка</returns>
    public Task<int> SetBreakPointByPosition(int LineNumber,string fullFileName, CancellationToken cancellationToken = default)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.SetBreakPointByPos(LineNumber, fullFileName, cancellationToken)
            ?? throw new WrongSessionException();

    /// <summary>
    /// Установка точки останова по метке исходного текста
    /// </summary>
    /// <param name="NameOfEntry">имя метки, словообраз, которая указывает на место в тексте программы</param>
    /// <returns>номер установленной точки останова или (-1) - ошибка</returns>
    public Task<int> SetBreakPointByName(string NameOfEntry, CancellationToken cancellationToken = default)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.SetBreakPointByName(NameOfEntry, cancellationToken)
            ?? throw new WrongSessionException();

    /// <summary>
    /// Сброс установленной точки останова по её номеру
    /// </summary>
    /// <param name="id">номер сброшенной точки останова</param>
    /// <returns> true – успех, false - ошибка</returns>
    public Task<bool> ResetBreakPoint(int id, CancellationToken cancellationToken = default)
       => Session?.BasePLCCommunicationSession?.BaseDebug?.ResetBreakPoint(id, cancellationToken)
            ?? throw new WrongSessionException();

    //Пошаговое выполнение "Зайти внутрь"
    public Task StepInto(int TaskID, CancellationToken cancellationToken = default) 
        => Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep( Domain.DebugSvc.DebugStep.dbg_StepInto, TaskID, cancellationToken)
            ?? throw new WrongSessionException();

    //Пошаговое выполнение "Выйти из функции"
    public Task StepOut(int TaskID, CancellationToken cancellationToken = default)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep(Domain.DebugSvc.DebugStep.dbg_StepOut, TaskID, cancellationToken)
            ?? throw new WrongSessionException();

    /// <summary>
    /// обычное скоковое выполнение
    /// </summary>
    public Task StepOver(int TaskID, CancellationToken cancellationToken = default)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep(Domain.DebugSvc.DebugStep.dbg_StepOver, TaskID, cancellationToken)
            ?? throw new WrongSessionException();


    /// <summary>
    /// продолжить выполнение задачи TaskID с останова
    /// </summary>
    public Task Resume(int TaskID, CancellationToken cancellationToken = default)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep(Domain.DebugSvc.DebugStep.dbg_Resume, TaskID, cancellationToken)
            ?? throw new WrongSessionException();

    /// <summary>
    /// продолжить выполнение всех задач с останова
    /// </summary>
    public Task Continue(CancellationToken cancellationToken = default)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.DebugStep(Domain.DebugSvc.DebugStep.dbg_Continue, -1, cancellationToken)
            ?? throw new WrongSessionException();

    /// <summary>
    /// Получение координат строк по имени файла в исходном тексте
    /// </summary>
    /// <param name="fileName">FileName - передаётся только имя файла без пути и расширения. 
    /// Имя файла требуется sx (ST) или x (FBD/LD/IL).   SR/DLL имя файла pvar (pcode) 
    /// Имя проекта ИС «Соль» в виде *.project или *.solar.project</param>
    public Task<IReadOnlyCollection<BreakPointLocation>> GetValidBreakPoints(string fileName, CancellationToken cancellationToken = default)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.GetValidBreakPoints(fileName, cancellationToken)
            ?? throw new WrongSessionException();

    /// <summary>
    /// Получение значений переменных определённого фрейма (StackFrame)  начиная с активного
    /// </summary>
    /// <param name="FrameID">номер фрейма или 0, если нужно получить переменные только текущего фрейма (StackFrame), начиная с последней доступной позиции окончания выполнения задачи</param>
    /// <param name="StructuresDeepMax">глубина разбора покрытий</param>
    /// <param name="AskingVariablesList">список искомых переменных, если передан - из него будут выбраны только имеющиеся переменные, если нет - то будут все которые есть в DEBUG info</param>
    /// <returns></returns>
    public Task<IReadOnlyCollection<DebugVariable>> GetVariables(int StructuresDeepMax, IReadOnlyCollection<string> AskingVariablesList, int FrameID = -1, CancellationToken cancellationToken = default)
        => Session?.BasePLCCommunicationSession?.BaseDebug?.GetVariables(StructuresDeepMax, AskingVariablesList, FrameID, cancellationToken)
            ?? throw new WrongSessionException();
}
