using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public
{
    /// <summary>
    /// Информация об найденном контроллере
    /// </summary>
    public interface IScanInfo
    {
        /// <summary>
        /// Имя хоста ПЛК
        /// </summary>
        string Hostname { get; init; }

        /// <summary>
        /// Модель контроллера
        /// </summary>
        string Model { get; init; }

        /// <summary>
        /// Модификация (x86 или arm)
        /// </summary>
        string Modification { get; init; }

        /// <summary>
        /// Версия программного обеспечения контроллера
        /// </summary>
        string FirmwareVersion { get; init; }

        /// <summary>
        /// IP адрес контроллера
        /// </summary>
        string Address { get; init; }

        /// <summary>
        /// Порт подключения к контроллеру (6653)
        /// </summary>
        int Port { get; init; }

        /// <summary>
        /// Статус: Stopped/Running
        /// </summary>
        string ApplicationStatus { get; init; }

        /// <summary>
        /// Выбранное устройства по IP адресу из окна диалога (для удобства работы)
        /// </summary>
        bool IsLikeSelected { get; set; }
    }
}
