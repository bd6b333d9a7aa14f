/*
 * Session-rule exception under WrongSessionException; each constructor sets its message from the
 * PlcCommWrongTargetIDExceptionMessage resource, so catching WrongSessionException or
 * CommunicationException also covers it.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions
{
    /// <summary>
    /// Неправильный идентификатор контроллера
    /// </summary>
    public class WrongTargetIDException : WrongSessionException
    {
        public WrongTargetIDException(string message) : base(Strings.PlcCommWrongTargetIDExceptionMessage)
        {

        }
        public WrongTargetIDException() : base(Strings.PlcCommWrongTargetIDExceptionMessage)
        {

        }
    }
}
