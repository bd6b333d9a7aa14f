/*
 * Base for described symbols: a required name and Guid, and an optional description.
 */
using System;
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public.ServiceHotReload;
public abstract class BaseSymbolsDescription
{
    public required string Name { get; init; }
    public string Description { get; init; }
    public required Guid Guid { get; init; }
}
