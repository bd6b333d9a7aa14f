using PlcCommunicationLibrary.Properties;
using System;

namespace PlcCommunicationLibrary.Public.Exceptions;
/// <summary>
/// Исключение ошибки выполнения pvar-функции на целевом устройстве
/// </summary>
public sealed class ExecuteCommandException : Exception
{
    /// <summary>
    /// Исключение ошибки выполнения pvar-функции на целевом устройстве
    /// </summary>
    public ExecuteCommandException() : base(Strings.PlcCommExecuteCommandExceptionMessage)
    {
    }
    /// <summary>
    /// Исключение ошибки выполнения pvar-функции на целевом устройстве
    /// </summary>
    public ExecuteCommandException(string message) : base(message)
    {
    }
    /// <summary>
    /// Исключение ошибки выполнения pvar-функции на целевом устройстве
    /// </summary>
    public ExecuteCommandException(int ServiceError) : base(ErrorNumToString(ServiceError))
    {
    }
    /// <summary>
    /// Service error codes 1–9 map to fixed messages. Any other value, including 0 and negatives,
    /// goes into the "unknown result" message with the number inserted, e.g. 12 gives that text
    /// with 12 in place of {0}.
    /// </summary>
    static string ErrorNumToString(int ErrorNum)
        => ErrorNum switch
        {
            1 => Strings.PlcCommExecuteCommandExceptionMessageTooBigData,
            2 => Strings.PlcCommExecuteCommandExceptionMessageWriteError,
            3 => Strings.PlcCommExecuteCommandExceptionMessageWaitError,
            4 => Strings.PlcCommExecuteCommandExceptionMessageReadError,
            5 => Strings.PlcCommExecuteCommandExceptionMessageNotSupported,
            6 => Strings.PlcCommExecuteCommandExceptionMessageBadData,
            7 => Strings.PlcCommExecuteCommandExceptionMessageWrongState,
            8 => Strings.PlcCommExecuteCommandExceptionMessageBadResult,
            9 => Strings.PlcCommExecuteCommandExceptionMessageWrongBroker,
            _ => string.Format(Strings.PlcCommExecuteCommandMessageUnknownResultOfException, ErrorNum)
        };
}
