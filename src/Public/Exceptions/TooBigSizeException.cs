/*
 * Size-limit exception: callers may pass their own message, otherwise the parameterless
 * constructor uses the PlcCommTooBigSizeExceptionMessage resource.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions
{
    public sealed class TooBigSizeException : Exception
    {
        public TooBigSizeException(string message) : base(message)
        {
        }

        public TooBigSizeException() : base(Strings.PlcCommTooBigSizeExceptionMessage)
        {

        }
    }
}
