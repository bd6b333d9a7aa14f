using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions;
/// <summary>
/// exception ошибки связи по причине истечения ожидания ответа в течении заданного срока 
/// </summary>
public sealed class CommunicationTimeoutException : CommunicationException
{
    /// <summary>
    /// exception ошибки связи по причине истечения ожидания ответа в течении заданного срока
    /// </summary>
    public CommunicationTimeoutException(string message) : base(message) { }
    /// <summary>
    /// exception ошибки связи по причине истечения ожидания ответа в течении заданного срока
    /// </summary>
    public CommunicationTimeoutException() : base(Strings.PlcCommTimeoutExceptionMessage) { }
}
