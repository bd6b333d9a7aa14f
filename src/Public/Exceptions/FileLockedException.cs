using PlcCommunicationLibrary.Properties;
using System;

namespace PlcCommunicationLibrary.Public.Exceptions;
/// <summary>
/// Исключение, файл на контроллере находится в монопольном ипользовании.
/// (открыт могут как для чтения так и для записи)
/// </summary>
public sealed class FileLockedException : Exception
{
    /// <summary>
    /// Исключение, файл на контроллере находится в монопольном ипользовании.
    /// (открыт могут как для чтения так и для записи)
    /// </summary>
    public FileLockedException(string message) : base(string.Format(Strings.PlcCommFileLockedExceptionMessage, message))
    {
    }
    /// <summary>
    /// Исключение, файл на контроллере находится в монопольном ипользовании.
    /// (открыт могут как для чтения так и для записи)
    /// </summary>
    public FileLockedException() : base(Strings.PlcCommFileLockedExceptionMessage)
    {
    }
}
