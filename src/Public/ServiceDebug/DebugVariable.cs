/*
 * Holds one variable's name, type and value as text, with SubValues nesting further variables into
 * a tree for structured values.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceDebug;
public class DebugVariable
{
    [JsonPropertyName("Name")]
    public required string Name { get; init; }
    [JsonPropertyName("Type")]
    public string Type { get; init; }
    [JsonPropertyName("Value")]
    public string Value { get; init; }
    [JsonPropertyName("SubValues")]
    public IReadOnlyCollection<DebugVariable> SubValues { get; init; }
    /// <summary>
    /// HasFields has no JSON name attribute, so it maps under its own property name.
    /// </summary>
    public bool HasFields { get; init; }
}
