/*
 * Login reply envelope: result holds the login data, while error is nullable and stays null when
 * no error member is sent.
 */
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain
{
    internal sealed class InternalLoginResult
    {
        [JsonPropertyName("result")]
        public LoginResult result { get; set; } = null!;

        [JsonPropertyName("error")]
        public ErrorOfCall? Error { get; set; }
    }
}
