/*
 * Reply envelope pairing a method call's result payload with its error object.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain
{
    internal sealed class CallResult
    {
        public MethodCallStatus result { get; set; } = null!;
        public ErrorOfCall error { get; set; } = null!;
    }
}
