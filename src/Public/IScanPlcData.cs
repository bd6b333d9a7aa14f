using PlcCommunicationLibrary.Domain;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public
{
    /// <summary>
    /// Данные сканирования сети на присутствие контроллеров
    /// </summary>
    public interface IScanPlcData
    {
        /// <summary>
        /// Список найденных контроллеров
        /// </summary>
        IEnumerable<IScanInfo> PLCs { get; init; }

        /// <summary>
        /// Статус сканирования
        /// </summary>
        ScanPLCResult ScanPLCResult { get; init; }
    }
}
