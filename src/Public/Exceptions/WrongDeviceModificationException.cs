/*
 * Derives from WrongSessionException and through it from CommunicationException, so a handler for
 * either base catches it; the base receives the PlcCommWrongModificatonExceptionMessage resource.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions
{
    /// <summary>
    /// Включен контроллер с другой прошивкой, связь невозможна
    /// </summary>
    public class WrongDeviceModificationException : WrongSessionException
    {
        public WrongDeviceModificationException(string message) : base(Strings.PlcCommWrongModificatonExceptionMessage)
        {

        }
        public WrongDeviceModificationException() : base(Strings.PlcCommWrongModificatonExceptionMessage)
        {

        }
    }
}
