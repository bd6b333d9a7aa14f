/*
 * Credential exception taking either a caller message or, with no arguments, the
 * PlcCommWrongCredentialExceptionMessage resource; it cannot be subclassed.
 */
using PlcCommunicationLibrary.Properties;

namespace PlcCommunicationLibrary.Public.Exceptions
{
    public sealed class WrongCredtionalException : Exception
    {
        public WrongCredtionalException(string message) : base(message)
        {

        }
        public WrongCredtionalException() : base(Strings.PlcCommWrongCredentialExceptionMessage)
        {
        }
    }
}
