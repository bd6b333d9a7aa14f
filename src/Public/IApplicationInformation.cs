using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public
{
    /// <summary>
    /// Информация об пользовательском проекте
    /// </summary>
    public interface IApplicationInformation
    {
        /// <summary>
        /// Название целевого устройства
        /// </summary>
        string TargetName { get; init; }

        /// <summary>
        /// Версия целевого устройства
        /// </summary>
        string TargetVersion { get; init; }

        /// <summary>
        /// Отпечаток устройства
        /// </summary>
        string DeviceID { get; init; }

        /// <summary>
        /// Серийный номер устройства
        /// </summary>
        string SerialNumer { get; init; }

        /// <summary>
        /// Имя проекта
        /// </summary>
        string ProjectName { get; init; }

        /// <summary>
        /// Идентификатор проекта из проекта
        /// </summary>
        string ProjectID { get; init; }

        /// <summary>
        /// Верси загруженного проекта пользователя
        /// </summary>
        string ProjectRevision { get; init; }

        /// <summary>
        /// Дополнительная информация проекта
        /// </summary>
        string ProjectExtraInformation { get; init; }

        /// <summary>
        /// Идентификатор цели
        /// </summary>
        string TargetID { get; init; }
    }
}
