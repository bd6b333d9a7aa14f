using System;
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;
/// <summary>
/// exception для попытки повторного запуска приложения
/// </summary>
public sealed class AlreadyRunnedException : Exception
{
    /// <summary>
    /// Exception для попытки повторного запуска приложения
    /// </summary>
    public AlreadyRunnedException(string message) : base(message)
    {
    }
    /// <summary>
    /// Exception для попытки повторного запуска приложения
    /// </summary>
    public AlreadyRunnedException() : base(Strings.PlcCommAlreadyRunnedExceptionMessage)
    {
    }
}
