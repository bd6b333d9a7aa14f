using System;

namespace PlcCommunicationLibrary.Public.Exceptions;
/// <summary>
/// exception помечающий проблему с связью
/// </summary>
public class CommunicationException : Exception
{
    /// <summary>
    /// exception помечающий проблему с связью
    /// </summary>
    /// <param name="message"></param>
    public CommunicationException(string message) : base(message) { }
}
