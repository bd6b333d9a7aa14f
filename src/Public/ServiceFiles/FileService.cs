/*
 * Forwards file uploads and downloads to the file part of the session's base connection. If the
 * session, that connection or its file part is null, WrongSessionException is thrown at the call.
 */
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Public.Exceptions;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Public.ServiceFiles;

internal sealed class FileService(PlcCommunicationSession _session) : IFilesService
{
    PlcCommunicationSession Session { get; init; } = _session;

    public Task UploadFromFile(string filename, IProgress<int> progress, CancellationToken cancel)
        => Session?.BasePLCCommunicationSession?.BaseFileService?.UploadFromFile(filename, progress, cancel)
            ?? throw new WrongSessionException();

    public Task UploadFromData(IReadOnlyCollection<UploadData> uploadContent, IProgress<int> progress, CancellationToken cancellation)
    {
        // Both arguments are checked before the session is, so a null list or progress fails with
        // ArgumentNullException even when the session is wrong.
        ArgumentNullException.ThrowIfNull(uploadContent);
        ArgumentNullException.ThrowIfNull(progress);
        return Session?.BasePLCCommunicationSession?.BaseFileService?.UploadFromData(uploadContent, progress, cancellation)
             ?? throw new WrongSessionException();
    }

    /// <summary>
    /// The whole file comes back as a single byte array.
    /// </summary>
    public Task<byte[]> DownloadFile(string filename, IProgress<int> progress, CancellationToken cancel)
        => Session?.BasePLCCommunicationSession?.BaseFileService?.DownloadFile(filename, progress, cancel)
            ?? throw new WrongSessionException();
}
