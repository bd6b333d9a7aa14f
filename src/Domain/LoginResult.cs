/*
 * Session id and logout timeout from a login reply; both are required, so deserialization fails
 * when either member is missing.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain
{
    public sealed class LoginResult
    {
        [JsonPropertyName("id")]
        public required int Id { get; init; }

        [JsonPropertyName("timeout")]
        public required int LogoutTimeout { get; init; }
    }
}
