/*
 * Raw status text from a PLC info reply, matched to JSON members by property name, since no
 * attribute renames these lowercase properties.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain
{
    internal sealed class GetInfoStatus
    {
        public string model { get; set; } = null!;
        public string version { get; set; } = null!;
        public string hostname { get; set; } = null!;
        public string application_status { get; set; } = null!;
        public string modification { get; set; } = null!;
    }
}
