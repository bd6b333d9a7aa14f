using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions
{
    /// <summary>
    /// Исключение работы сервиса связи с контроллером
    /// </summary>
    public sealed class ServiceCreateException : Exception
    {
        /// <summary>
        /// Создает экземпляр исключения работы сервиса.
        /// </summary>
        /// <param name="message"> Детальное описание исключения.</param>
        public ServiceCreateException(string message) : base(string.Format(Strings.PlcCommServiceCreateExceptionMessage, message))
        {
        }

        /// <summary>
        /// Without a code the text is the resource template itself, with its placeholder left
        /// unfilled.
        /// </summary>
        public ServiceCreateException() : base(Strings.PlcCommServiceCreateExceptionMessage)
        {
        }
    }
}
