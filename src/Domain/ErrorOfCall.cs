/*
 * Error object from a call reply; its code stays null when absent.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain
{
    internal sealed class ErrorOfCall
    {
        [JsonPropertyName("code")]
        public int? Code { get; set; }
    }
}
