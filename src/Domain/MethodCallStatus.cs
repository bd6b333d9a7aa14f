/*
 * Catch-all payload of a method call reply: one flat type whose members are all optional, so each
 * reply fills only the members it contains and the rest stay null. Members range from raw string
 * results, binary and error pairs and debug state such as variables and breakpoints to reboot,
 * autorun and error codes, events, and target and project identity.
 */
using PlcCommunicationLibrary.Public.ServiceDebug;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain
{
    internal sealed class MethodCallStatus 
    {
        /// <summary>
        /// All members use init, so the payload cannot change once it is deserialized.
        /// </summary>
        public string? result { get; init; } = null;
        public string? value { get; init; } = null;
        public string? binary { get; init; } = null;
        public string? binary_0 { get; init; } = null;
        public string? binary_1 { get; init; } = null;
        public string? error_0 { get; init; } = null;
        public string? error_1 { get; init; } = null;
        public int? State { get; init; }
        public ProcessInfo? ProcessInformation { get; init; }
        public IReadOnlyCollection<DebugVariable>? Variables { get; init; }
        public int? BreakPointID { get; init; }
        public IReadOnlyCollection<BreakPointLocation>? PossibleBPplaces { get; init; }
        public long? LastRebootStatus { get; init; }
        public int? AutorunStatus { get; init; }
        public int? LastError { get; init; }
        public int? LastDebugStatus { get; init; }
        /// <summary>
        /// The JSON member is named event, a C# keyword, so this attribute maps it to Events.
        /// </summary>
        [JsonPropertyName("event")]
        public IEnumerable<string>? Events { get; init; }
        public string? TargetName { get; init; }
        public string? TargetVersion { get; init; }
        public string? DeviceID { get; init; }
        public string? SerialNumber { get; init; }
        public string? ProjectName { get; init; }
        public string? ProjectID { get; init; }
        public string? ProjectRevision { get; init; }
        public string? ProjectExtraInformation { get; init; }
        public string? TargetID { get; init; }
    }
}
