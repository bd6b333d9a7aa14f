/*
 * Holds one named field with its type id, length, offset and nested fields, so fields form a tree;
 * values are settable only at initialization.
 */
using System.Collections.Generic;
using System.Linq;

namespace PlcCommunicationLibrary.Domain.ServiceSymbols;

internal class StructOrFBTypeField
{
    public string Name { get; init; } = string.Empty;
    public ulong IdOfType { get; init; }
    public ulong Length { get; init; }
    public ulong Offset { get; init; }
    /// <summary>
    /// Defaults to an empty sequence, so a field with no nested fields need not set it.
    /// </summary>
    public IEnumerable<StructOrFBTypeField> SubFields { get; init; } = Enumerable.Empty<StructOrFBTypeField>();
}
