/*
 * Exception carrying only a caller-supplied message, passed unchanged to Exception.
 */
namespace PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions
{
    public class InvalidTranslationException : Exception
    {
        public InvalidTranslationException(string message) : base(message)
        {

        }
    }
}
