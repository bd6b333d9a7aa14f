using PlcCommunicationLibrary.Properties;
using System;

namespace PlcCommunicationLibrary.Public.Exceptions;
/// <summary>
/// Исключение, файл отсутствует на контроллере
/// </summary>
public sealed class FileNotExistsException : Exception
{
    /// <summary>
    /// Исключение, файл отсутствует на контроллере
    /// </summary>
    /// <param name="message"></param>
    public FileNotExistsException(string message) : base(message)
    {
    }
    /// <summary>
    /// Исключение, файл отсутствует на контроллере
    /// </summary>
    public FileNotExistsException() : base(Strings.PlcCommFileNotExistsExceptionMessage)
    {
    }
}
