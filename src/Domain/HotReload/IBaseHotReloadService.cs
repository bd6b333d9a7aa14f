using PlcCommunicationLibrary.Public.ServiceHotReload;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;

namespace PlcCommunicationLibrary.Domain.HotReload
{
    /// <summary>
    /// Internal hot reload contract; the command is passed as a raw int and the returned code is an
    /// int, not a typed enum.
    /// </summary>
    interface IBaseHotReloadService
    {
        /// <summary>
        /// Выполнить команду согласно пункту 6.2 протокола
        /// </summary>
        /// 
        /// <param name="command">Код команды</param>
        /// 
        /// <param name="timeout">тайм-аут ожидания ответа от сервиса</param>
        /// 
        /// <param name="cancel">для отмены ожидания ответа</param>
        /// 
        /// <returns> код возврата согласно таблице 7 документа</returns>
        Task<int> DoExecuteCommand(int command, TimeSpan timeout, CancellationToken cancel);


        /// <summary>
        /// Запросить состояние службы и время последнего перезапуска контроллера
        /// </summary>
        Task<IApplicationAndRuntimeState> AskApplicationAndRuntimeState(TimeSpan sessionTimeout, CancellationToken cancel);
    }
}
