/*
 * Holds one stack frame: its id and, from the keys Source and Line, its file and an optional line
 * number.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceDebug;
public sealed class FrameInfo
{
    [JsonPropertyName("FrameID")]
    public required int FrameId { get; init; }
    [JsonPropertyName("Source")]
    public string SourceFileName { get; init; }
    [JsonPropertyName("Line")]
    public int? LineNumber { get; init; }
}
