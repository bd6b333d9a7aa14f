/*
 * Validation exception; the parameterless form leaves the message to Exception's default.
 */
namespace PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions
{
    public class ValidationException : Exception
    {
        public ValidationException() : base()
        {

        }

        public ValidationException(string message) : base(message)
        {
        }
    }
}
