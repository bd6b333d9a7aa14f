/*
 * Reply wrapper whose result member carries the PLC status fields.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain
{
    internal sealed class CallGetInfo
    {
        public GetInfoStatus result { get; set; } = null!;
    }
}
