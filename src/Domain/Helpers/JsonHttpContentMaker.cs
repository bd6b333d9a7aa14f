namespace PlcCommunicationLibrary.Domain.Helpers;

/// <summary>
/// Имена, из которых собирается JSON-RPC запрос: ключ аргументов и методы службы символов.
/// </summary>
internal static class JsonHttpContentMaker
{
    /// <summary>
    /// The member names are sent as they are written (ToString or nameof), so they must not change.
    /// </summary>
    internal enum RootName
    {
        args,
        getvariables,
        extractsubfields,
        readvalues,
        writevalues
    }
}
