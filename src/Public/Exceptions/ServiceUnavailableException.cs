/*
 * Signals that the controller communication service is unavailable; the parameterless form takes
 * its message from the Strings resources.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions
{
    public sealed class ServiceUnavailableException : Exception
    {
        public ServiceUnavailableException() : base(Strings.PlcComServiceUnavailableExceptionMessage)
        {

        }

        public ServiceUnavailableException(string exception) : base(exception)
        {

        }
    }
}
