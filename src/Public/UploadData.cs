/*
 * Holds one file to upload: its required name and its content bytes.
 */
using System;

namespace PlcCommunicationLibrary.Public;
public class UploadData
{
    public required string Filename { get; init; }
    public ReadOnlyMemory<byte> Data { get; init; }
}
