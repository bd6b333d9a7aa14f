namespace PlcCommunicationLibrary.Domain.ServiceSymbols;

/// <summary>
/// Области памяти контроллера; значение совпадает с номером blob-а в ответе (binary_0, binary_1)
/// и с AreaKind.
/// </summary>
internal enum SymbolArea : byte
{
    /// <summary>
    /// Системная область (binary_0)
    /// </summary>
    AreaInput = 0,

    /// <summary>
    /// Пользовательская область (binary_1)
    /// </summary>
    AreaOutput = 1
}
