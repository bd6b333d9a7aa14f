/*
 * A source position for a breakpoint, read from the JSON keys LineNumber and ColumnNumber.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceDebug;

public class BreakPointLocation
{
    [JsonPropertyName("LineNumber")]
    public int LineNumber { get; init; }

    [JsonPropertyName("ColumnNumber")]
    public int ColumnNumber { get; init; }
}
