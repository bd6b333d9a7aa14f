using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions
{
    /// <summary>
    /// Базовый класс для всех исключений нарушения правил существования сессии
    /// </summary>
    public class WrongSessionException : CommunicationException
    {
        /// <summary>
        /// Base for all session-rule errors; catching it also covers the target, version and
        /// modification errors.
        /// </summary>
        public WrongSessionException(string message) : base(message)
        {

        }

        /// <summary>
        /// Uses the generic session-violation text.
        /// </summary>
        public WrongSessionException() : base(Strings.PlcCommWrongSessionExceptionMessage)
        {
        }
    }
}
