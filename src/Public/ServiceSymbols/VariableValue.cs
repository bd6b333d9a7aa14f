/*
 * Pairs a variable with its raw bytes; ToString decodes them from offset zero for a SymbolVariable
 * and shows "?" otherwise.
 */
using System;

namespace PlcCommunicationLibrary.Public.ServiceSymbols;

public readonly struct VariableValue
{
    internal byte[] Buffer { get; init; }
    public IVariable Variable { get; init; }

    public override string ToString()
    {
        int pos = 0;
        return(Variable as Domain.ServiceSymbols.SymbolVariable)?.BlobToString(Buffer, ref pos) ?? "?";
    }
}
