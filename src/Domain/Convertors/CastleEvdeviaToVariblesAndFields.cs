using PlcCommunicationLibrary.Domain.ServiceSymbols;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;
using PlcCommunicationLibrary.Public.ServiceSymbols;
using System.Text;

namespace PlcCommunicationLibrary.Domain.Convertors;

/// <summary>
/// Разбор двоичных ответов службы символов: списков переменных, их полей и прочитанных значений.
/// Numbers are read as BitConverter writes them, the same way BaseSymbolRoot packs its requests.
/// </summary>
internal static class CastleEvdeviaToVariblesAndFields
{
    /// <summary>
    /// Корневые переменные области areaId; each one is also added to allVars, in place of an
    /// earlier copy of the same root and its fields.
    /// </summary>
    public static IEnumerable<IVariable> BlobToVariables(ref List<SymbolVariable> allVars, byte areaId, IBaseSymbolsRoot remote,
                                                         byte[] blob, CancellationToken token)
        => BlobToSymbols(allVars, areaId, remote, null, blob, token);

    /// <summary>
    /// Поля переменной owner; each one is also added to allVars.
    /// </summary>
    public static IEnumerable<IVariable> BlobToSubFields(ref List<SymbolVariable> allVars, byte areaId, IBaseSymbolsRoot remote,
                                                         SymbolVariable owner, byte[] blob, CancellationToken token)
        => BlobToSymbols(allVars, areaId, remote, owner, blob, token);

    /// <summary>
    /// Значения из ответа чтения: a record's variable is the one in readList with its Id and
    /// Position, else the node under the root with that Id (from readList, then allVars).
    /// </summary>
    /// <exception cref="InvalidTranslationException"></exception>
    public static async Task<IEnumerable<VariableValue>> BlobToValues(List<SymbolVariable> allVars, IEnumerable<IVariable> readList,
                                                                      byte[] blob, CancellationToken token)
    {
        var asked = readList.OfType<SymbolVariable>().ToList();
        if (asked.Count == 0)
            throw new InvalidTranslationException(Strings.PlcCommCantReadAbsentForcedVariablesExceptionMessage);

        List<VariableValue> values = [];
        int offset = 0;
        while (offset < blob.Length)
        {
            token.ThrowIfCancellationRequested();
            ulong id = ReadUInt64(blob, ref offset);
            ulong position = ReadUInt64(blob, ref offset);
            uint length = BitConverter.ToUInt32(Take(blob, ref offset, sizeof(uint)));

            var variable = asked.FirstOrDefault(x => x.Id == id && x.Position == position);
            if (variable is null)
            {
                var root = asked.FirstOrDefault(x => x.Owner is null && x.Id == id)
                           ?? allVars.FirstOrDefault(x => x.Owner is null && x.Id == id)
                           ?? throw new InvalidTranslationException(Strings.PlcCommReadGotWrongIndexesExceptionMessage);
                variable = await root.GetChild(position, token) as SymbolVariable
                           ?? throw new InvalidTranslationException(Strings.PlcCommReadGotWrongIndexesExceptionMessage);
            }

            if (length != variable.TypeLength)
                throw new InvalidTranslationException(string.Format(Strings.PLCCommSymbolUnexpectedLen, length, variable.TypeLength));

            values.Add(new VariableValue { Variable = variable, Buffer = Take(blob, ref offset, (int)length) });
        }
        return values;
    }

    /// <summary>
    /// One record: u64 IdOrPosition, u64 IdOfType, u64 Size, u64 NFields, u8 Kind, u8 StrEncoding,
    /// u16 + UTF-8 name, u16 + UTF-8 type name.
    /// </summary>
    static List<IVariable> BlobToSymbols(List<SymbolVariable> allVars, byte areaId, IBaseSymbolsRoot remote,
                                         SymbolVariable? owner, byte[] blob, CancellationToken token)
    {
        List<IVariable> symbols = [];
        int offset = 0;
        while (offset < blob.Length)
        {
            token.ThrowIfCancellationRequested();
            ulong idOrPosition = ReadUInt64(blob, ref offset);
            ulong idOfType = ReadUInt64(blob, ref offset);
            ulong size = ReadUInt64(blob, ref offset);
            ulong nFields = ReadUInt64(blob, ref offset);
            byte kind = Take(blob, ref offset, 1)[0];
            byte strEncoding = Take(blob, ref offset, 1)[0];
            string name = ReadText(blob, ref offset);
            string typeName = ReadText(blob, ref offset);

            var symbol = new SymbolVariable(remote, owner!, areaId, idOrPosition, idOfType, size, nFields, kind, strEncoding, name, typeName);
            allVars.RemoveAll(x => x.Id == symbol.Id && (owner is null || x.Position == symbol.Position));
            allVars.Add(symbol);
            symbols.Add(symbol);
        }
        return symbols;
    }

    static ulong ReadUInt64(byte[] blob, ref int offset) => BitConverter.ToUInt64(Take(blob, ref offset, sizeof(ulong)));

    static string ReadText(byte[] blob, ref int offset)
    {
        int length = BitConverter.ToUInt16(Take(blob, ref offset, sizeof(ushort)));
        return Encoding.UTF8.GetString(Take(blob, ref offset, length));
    }

    /// <exception cref="InvalidTranslationException">the blob ends inside a record</exception>
    static byte[] Take(byte[] blob, ref int offset, int count)
    {
        if (count > blob.Length - offset)
            throw new InvalidTranslationException(Strings.PlcCommWrongSymbolsFormatExceptionMessage);
        var part = blob[offset..(offset + count)];
        offset += count;
        return part;
    }
}
