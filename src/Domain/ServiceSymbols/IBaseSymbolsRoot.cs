using PlcCommunicationLibrary.Public.ServiceSymbols;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Domain.ServiceSymbols
{
    /// <summary>
    /// Internal symbol contract. GetForceList needs the full list of root variables because the
    /// force list reply carries no types, so each entry is typed by matching it against that list.
    /// </summary>
    interface IBaseSymbolsRoot
    {
        /// <summary>
        /// Запросить список корневых переменных 
        /// </summary>
        Task<IEnumerable<IVariable>> GetVariables(CancellationToken token = default);

        /// <summary>
        /// Провести чтение значений исходя из запрошенных структур
        /// </summary>
        Task<IEnumerable<VariableValue>> ReadValues(IEnumerable<IVariable> readList, CancellationToken token = default);

        /// <summary>
        /// Записать значения
        /// </summary>
        Task WriteValues(IEnumerable<VariableValue> newValues, CancellationToken token = default);

        /// <summary>
        /// Single value form of WriteValues.
        /// </summary>
        Task WriteValue(VariableValue newValue, CancellationToken token = default);

        /// <summary>
        /// Установить переменные в принудительные состояния
        /// </summary>
        Task SetForceList(IEnumerable<VariableValue> ForcingValues, CancellationToken token = default);

        /// <summary>
        /// Получить список принудительно установленных переменных
        /// </summary>
        /// <param name="AllRootVars">Список всех доступных переменных, необходимо из-за отсутствия типа у ответа</param>
        Task<IEnumerable<VariableValue>> GetForceList(IEnumerable<IVariable> AllRootVars, CancellationToken token = default);

        /// <summary>
        /// Получить список полей и их индексов для объекта,для ArrayValue и т.д. получим массивы элементов 
        /// </summary>
        Task<IEnumerable<IVariable>> ExtractFieldsInformation(SymbolVariable TheVariable, CancellationToken token = default);
    }
}
