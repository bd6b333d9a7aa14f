/*
 * Describes a program under debugging: its status and its user tasks, each with an id, a name, a
 * reason of stop and its stack frames.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceDebug;

public class ProcessInfo
{
    /// <summary>
    /// Status and reason of stop are read from JSON as numbers, not as names.
    /// </summary>
    [JsonConverter(typeof(JsonNumberEnumConverter<ProcessStatus>))]
    public ProcessStatus Status { get; init; }
    public IReadOnlyCollection<UserTaskInfo> Tasks { get; init; }
}
public class UserTaskInfo
{
    public required int Id { get; init; }
    public required string TaskName { get; init; }
    [JsonConverter(typeof(JsonNumberEnumConverter<StopReason>))]
    public required StopReason ReasonOfStop { get; init; }
    public IReadOnlyCollection<FrameInfo> Frames { get; init; }
}
