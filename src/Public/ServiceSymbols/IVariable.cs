using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Public.ServiceSymbols
{

    /// <summary>
    /// Перечень возможных типов 
    /// </summary>
    public enum TypeKind
    {
        /// <summary>
        /// Base kinds of a variable; OPAQUE is 0 and also the default, and TYPE_ERROR is 0xFF,
        /// apart from the numbered kinds.
        /// </summary>
        OPAQUE = 0,
        BOOL,
        UINTEGER,
        SINTEGER,
        FLOAT,
        STRING,
        TYPE_ERROR = 0xFF
    };

    /// <summary>
    /// Перечень возможных читаемых областей памяти
    /// </summary>
    public enum AreaKind {
        /// <summary>
        /// Системная область для разработки, элементы должны начинатся на PLC~, в них есть реально используемя переменные
        /// </summary>
        SystemArea,

        /// <summary>
        /// Пользовательская область, переменные из .prj файлов, то что задается в GLOBAL_VAR
        /// </summary>
        UserArea
    }


    /// <summary>
    /// Узел структуры переменных ПЛК
    /// </summary>
    public interface ISymbolsRoot
    {
        /// <summary>
        /// Root variables of both the system and the user area.
        /// </summary>
        Task<IEnumerable<IVariable>> GetVariables(CancellationToken token = default);

        Task<IEnumerable<VariableValue>> ReadValues(IEnumerable<IVariable> readList, CancellationToken token = default);

        Task WriteValues(IEnumerable<VariableValue> newValues, CancellationToken token = default);

        Task WriteValue(VariableValue newValue, CancellationToken token = default);

        Task SetForceList(IEnumerable<VariableValue> ForcingValues, CancellationToken token = default);

        /// <summary>
        /// allRootVars supplies the types the force list reply lacks.
        /// </summary>
        Task<IEnumerable<VariableValue>> GetForceList(IEnumerable<IVariable> allRootVars, CancellationToken token = default);
    }

    /// <summary>
    /// Служба запроса переменных, прочитанных в ПЛК (читает структуры загруженные пользователем)
    /// </summary>
    public interface IVariable
    {
         


        /// <summary>
        /// Объектное имя переменной
        /// </summary>
        string Name { get; init; }

        /// <summary>
        /// Имя типа переменной
        /// int,bool,string,etc
        /// </summary>
        string TypeName { get; init; }

        /// <summary>
        // Длина данного типа переменной
        /// </summary>
        ulong TypeLength { get; init; }

        /// <summary>
        /// Area is read only; it tells system area variables (names starting with PLC~) from user
        /// GLOBAL_VAR ones.
        /// </summary>
        AreaKind Area { get;}
        /// <summary>
        /// Тип переменной 
        /// int,bool,string,etc
        /// </summary>
        TypeKind Kind { get; init; }

        /// <summary>
        /// Имеет ли переменная вложенные структуры структуры т.е. можно конвертировать все уровни вложений параметром true вызова CreateView
        /// </summary>
        bool  HasFields { get; }

        /// <summary>
        /// Возможно ли чтение значения переменной в данном узле - пока не работает в текущем протоколе чтения
        /// </summary>
        bool IsValueVisible { get; }

        /// <summary>
        /// Получение поисковой структуры до заданного уровня глубины
        /// </summary>
        Task<System.Collections.ObjectModel.ReadOnlyCollection<IVariable>> GetChildren(CancellationToken token = default);

        /// <summary>
        /// Старый метод парсинга значения переменной
        /// </summary>
        /// <param name="Value"> Значение для парсинга </param>
        /// <param name="variableValue"> Выходное значение переменной </param>
        [Obsolete("Should be use Parse - take a Parse Exception (see below)")]
        bool TryParse(string Value, out VariableValue? variableValue);

        /// <summary>
        /// Распарсить значение переменной локально - для отправки запроса на установку этого значения 
        /// </summary>
        /// <param name="Value"> Значение для парсинга, строка "123.3" или " ' asdas' " или end </param>
        /// <exception cref="ArgumentException"> Не коррректное значение строки для парсинга или не верный формат значения</exception>
        VariableValue Parse(string Value);
    }
}
