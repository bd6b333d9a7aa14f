using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public
{
    /// <summary>
    /// Информация об ПЛК
    /// </summary>
    public interface IPlcInfo
    {
        /// <summary>
        /// Текущее состояние: Stopped или Running
        /// </summary>
        string ApplicationStatus { get; init; }

        /// <summary>
        /// Текущее состояние: true - выполняется или false - остановлен
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Модель ПЛК
        /// </summary>
        string Model { get; init; }

        /// <summary>
        /// Версия программного обеспечения ПЛК
        /// </summary>
        string FirmwareVersion { get; init; }

        /// <summary>
        /// Модификация (x86 или arm)
        /// </summary>
        string Modification { get; init; }

        /// <summary>
        /// Имя хоста ПЛК
        /// </summary>
        string Hostname { get; init; }
    }
}
