namespace PlcCommunicationLibrary.Public.Exceptions
{
    /// <summary>
    /// Сигалит о том, что при входе в команду были переданы неверные данные
    /// </summary>
    public sealed class WrongInputDataException : Exception
    {
        /// <summary>
        /// The only constructor, so every throw must give a reason.
        /// </summary>
        public WrongInputDataException(string message) : base(message) { }
    }
}
