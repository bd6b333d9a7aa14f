/*
 * Subclass of WrongSessionException whose constructors both pass the
 * PlcCommWrongTargetVersionExceptionMessage resource to the base, so handlers for
 * WrongSessionException or CommunicationException catch it.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions
{
    /// <summary>
    /// Неправильная версия контроллера
    /// </summary>
    public class WrongTargetVersionException : WrongSessionException
    {
        public WrongTargetVersionException(string message) : base(Strings.PlcCommWrongTargetVersionExceptionMessage)
        {

        }

        public WrongTargetVersionException() : base(Strings.PlcCommWrongTargetVersionExceptionMessage)
        {

        }
    }
}
