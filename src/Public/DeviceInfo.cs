using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public;
/// <summary>
/// информация о типе устройства
/// </summary>
public class DeviceInfo
{
    /// <summary>
    /// название модели
    /// </summary>
    public required string TargetID { get; init; }
    /// <summary>
    /// версия прошивки
    /// </summary>
    public required string TargetVersion { get; init; }
    /// <summary>
    ///  модель процессора
    /// </summary>
    public required string Modification { get; init; }
}
