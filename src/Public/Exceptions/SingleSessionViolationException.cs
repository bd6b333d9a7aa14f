/*
 * Derives from WrongSessionException, so catch blocks for that base or for CommunicationException
 * also catch this exception.
 */
namespace PlcCommunicationLibrary.Public.Exceptions
{
    /// <summary>
    /// Нарушение правила единственной сессии
    /// </summary>
    public class SingleSessionViolationException : WrongSessionException
    {
        public SingleSessionViolationException() : base() { }

        public SingleSessionViolationException(string message) : base(message) { }
    }
}
