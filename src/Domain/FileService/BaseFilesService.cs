/*
 * Moves files between the local machine and the PLC through the session's HTTP client. Each method
 * checks the session, posts a call named "upload" or "download" to the session's connection point,
 * reads a CallResult reply and turns its status text into a return value or a library exception.
 * File contents travel as Base64 text: before upload they are encoded in place in an oversized
 * byte buffer, and after download they are decoded from the reply string. All three methods share
 * the session, which must already hold a connection point, an HTTP client and a non-zero session
 * id.
 */
using System.Buffers.Text;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;

namespace PlcCommunicationLibrary.Domain.FileService;

using System.Net.Http.Json;
using System.Text;

/// <summary>
/// Keeps no state besides the session, so the methods can be called in any order, and
/// UploadFromData can run several requests on the same session at once.
/// </summary>
internal class BaseFilesService(IBasePLCCommunicationSession _session) : IBaseFilesService
{
    /// <summary>
    /// Сессия, задавшая команду
    /// </summary>
    private IBasePLCCommunicationSession Session { get; init; } = _session;

    /// <summary>
    /// Выгружает произвольный файл в PLC
    /// </summary>
    /// <param name="filename">Путь до файла</param>
    /// <param name="progress">Индикатор хода выполнения операции</param>
    /// <param name="cancellation">Возможность прерывания операции</param>
    public async Task UploadFromFile(string            filename,
                                     IProgress<int>    progress,
                                     CancellationToken cancellation)
    {
        // A null session fails this check through the null-conditional chain, as does a session
        // whose id is still zero, so nothing is read or sent for an unopened session.
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || (Session?.TheHttpClient is null) || (Session?.SessionId == 0))
        {
            throw new WrongSessionException();
        }

        if (string.IsNullOrEmpty(filename))
        {
            throw new WrongInputDataException(Strings.PlcCommNullOrEmptyFilenameExceptionMessage);
        }

        if (!File.Exists(filename))
        {
            throw new FileNotExistsException(filename);
        }


        try
        {
            // The stream is opened for asynchronous reads and lets other readers share the file;
            // the using declaration keeps it open until the end of the try block, after the upload
            // reply has been handled.
            using var fstream = new FileStream(filename,
                                         FileMode.Open,
                                         FileAccess.Read,
                                         FileShare.Read,
                                         bufferSize: 4096,
                                         useAsync: true);
            var FileSize = fstream.Length;
            // The buffer is eight times the file size so that the Base64 text, which needs four
            // bytes for every three, fits in the same array; for a 10-byte file the buffer has 80
            // bytes and the encoded text takes 16 of them.
            var fileLoadBuffer = new byte[fstream.Length * 8];

            // One read call is started for the whole file, and the progress task below runs beside
            // it until both are awaited together.
            var filereadTask = fstream.ReadAsync(fileLoadBuffer, 0, (int) FileSize, cancellation);
            // The reading phase covers the lower half of the progress scale: the task polls the
            // stream position and reports 50 times the fraction read, so 2048 of 4096 bytes gives
            // 25; an empty file skips the loop, which also avoids a division by zero, and the
            // phase always ends by reporting 49.
            var progressTask = Task.Run(() =>
                                        {
                                            while (fstream.Position < fstream.Length)
                                            {
                                                cancellation.ThrowIfCancellationRequested();

                                                progress.Report(Convert.ToInt32(50 * fstream.Position / fstream.Length));
                                            }

                                            progress.Report(49);
                                        }, cancellation);

            await Task.WhenAll(filereadTask, progressTask);

            // Encodes the first FileSize bytes in place, overwriting the raw data from the start
            // of the buffer; EncodedLength counts the Base64 bytes, and only those bytes are
            // turned into the string sent below.
            Base64.EncodeToUtf8InPlace(fileLoadBuffer.AsSpan(), (Int32) FileSize, out var EncodedLength);

            // The argument array is the session id, the Base64 content and then the bare file
            // name, because Path.GetFileName strips any directories from the local path.
            var asyncFileUploadedData = Session.TheHttpClient.PostAsync(Session.ServerConnectionPoint,
                                                                        (Session as BasePLCCommunicationSession)?.MakeContentWithArray("upload",
                                                                                                                                       [
                                                                                                                                           Session.SessionId,
                                                                                                                                           Encoding.UTF8.GetString(fileLoadBuffer, 0, EncodedLength),
                                                                                                                                           Path.GetFileName(filename)
                                                                                                                                       ]),
                                                                        cancellation) ?? throw new WrongSessionException();
            using (var response = await asyncFileUploadedData)
            {
                var callResult = await response.Content.ReadFromJsonAsync<CallResult?>(cancellation);
                // A missing reply, result or status collapses to "nothing", which matches none of
                // the known texts and ends in WrongSessionException, as does any other status
                // text.
                var upload_status = callResult?.result?.result ?? "nothing";
                if (upload_status == "Too big file size")
                {
                    throw new TooBigSizeException();
                }

                if (upload_status == "File access error")
                {
                    throw new FileLockedException(Path.GetFileName(filename));
                }

                if (upload_status == "Success")
                {
                    return;
                }

                throw new WrongSessionException();
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation from the read, the progress task, the request or the reply parsing is
            // reported to callers as a communication timeout, not as a cancellation.
            throw new CommunicationTimeoutException();
        }
    }


    /// <summary>
    /// Скачивает с контроллера произвольный файл
    /// </summary>
    /// <param name="filename">Имя файла для скачивания</param>
    /// <param name="progress">Канал передачи информации о ходе операции</param>
    /// <param name="cancellation">Канал насильного прерывания выполнения команды</param>
    /// <returns>Массив байтов, соответствующих содержимому файла</returns>
    public async Task<byte[]> DownloadFile(string            filename,
                                           IProgress<int>    progress,
                                           CancellationToken cancellation)
    {
        // Unlike the uploads, this method does not validate the file name locally; a name the PLC
        // does not know comes back as the "File not exists" status.
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || (Session?.TheHttpClient is null) || (Session?.SessionId == 0))
        {
            throw new WrongSessionException();
        }

        try
        {
            // The request carries the session id and the file name exactly as given, without
            // stripping directories.
            var asyncFileDownloadedData = Session.TheHttpClient.PostAsync(Session.ServerConnectionPoint,
                                                                        (Session as BasePLCCommunicationSession)?.MakeContentWithArray("download",
                                                                                                                                       [
                                                                                                                                           Session.SessionId,
                                                                                                                                           filename
                                                                                                                                       ]),
                                                                        cancellation) ?? throw new WrongSessionException();
            using (var response = await asyncFileDownloadedData)
            {
                var callResult = await response.Content.ReadFromJsonAsync<CallResult?>(cancellation);
                var download_status = callResult?.result?.result ?? "nothing";

                // Every status other than "nothing" and "File not exists" is decoded as the file's
                // Base64 content, so a successful reply has no separate success marker.
                if (download_status != "nothing")
                {
                    if (download_status == "File not exists")
                    {
                        throw new FileNotExistsException(filename);
                    }

                    return Convert.FromBase64String(download_status);
                }

                throw new WrongSessionException();
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation while the request is posted or the reply is read is reported as a
            // communication timeout.
            throw new CommunicationTimeoutException();
        }
    }

    /// <summary>
    /// Выгружает данные в PLC
    /// </summary>
    /// <param name="uploadContent">Пакет данных для выгрузки</param>
    /// <param name="progress">Индикатор хода выполнения операции</param>
    /// <param name="cancellation">Возможность прерывания операции</param>
    public async Task UploadFromData(IReadOnlyCollection<UploadData> uploadContent,
                                     IProgress<int>                  progress,
                                     CancellationToken               cancellation)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || (Session?.TheHttpClient is null) || (Session?.SessionId == 0))
        {
            throw new WrongSessionException();
        }

        ArgumentNullException.ThrowIfNull(uploadContent, nameof(uploadContent));
        // An empty collection is rejected with IndexOutOfRangeException, which also keeps the
        // share computation below from dividing by zero.
        if (uploadContent.Count == 0)
        {
            throw new IndexOutOfRangeException(nameof(uploadContent));
        }

        try
        {
            // Each upload is worth an equal whole share of 100: with three items the share is 33,
            // so the reports climb to 99 before the final 100; with more than 100 items the share
            // is 0, and progress jumps from 0 straight to 100.
            var StepsOfProgress = 100 / uploadContent.Count;
            var CurrentStepOfProgress = 0;
            var progressLock = new Lock();
            progress.Report(0);
            // No more than three uploads run at the same time, and an exception in any upload is
            // rethrown by the await below.
            var options = new ParallelOptions { MaxDegreeOfParallelism = 3 };
            await Parallel.ForEachAsync(uploadContent,
                                        options,
                                        async (IterUploadData,
                                               cancelation) =>
                                        {
                                            // A blank name is checked per item inside the loop, so
                                            // items handled before it may already have been
                                            // uploaded when the exception is raised.
                                            if (string.IsNullOrEmpty(IterUploadData.Filename))
                                            {
                                                throw new WrongInputDataException(Strings.PlcCommNullOrEmptyFilenameExceptionMessage);
                                            }

                                            // Uses the same in-place scheme as UploadFromFile: the
                                            // data is copied into a buffer eight times its size
                                            // and Base64-encoded there, so the caller's array is
                                            // left unchanged.
                                            var fileLoadBuffer = new byte[IterUploadData.Data.Length * 8];
                                            IterUploadData.Data.CopyTo(fileLoadBuffer);

                                            Base64.EncodeToUtf8InPlace(fileLoadBuffer.AsSpan(), IterUploadData.Data.Length, out var EncodedLength);

                                            var asyncFileUploadedData = Session.TheHttpClient.PostAsync(Session.ServerConnectionPoint,
                                                                                                        (Session as BasePLCCommunicationSession)?.MakeContentWithArray("upload",
                                                                                                                                                                       [
                                                                                                                                                                           Session.SessionId,
                                                                                                                                                                           Encoding.UTF8.GetString(fileLoadBuffer, 0, EncodedLength),
                                                                                                                                                                           Path.GetFileName(IterUploadData.Filename)
                                                                                                                                                                       ]),
                                                                                                        cancellation) ?? throw new WrongSessionException(Strings.PlcCommWrongSessionExceptionMessage + ":PostAsync");
                                            using (var response = await asyncFileUploadedData)
                                            {
                                                var callResult = await response.Content.ReadFromJsonAsync<CallResult?>(cancellation);
                                                var upload_status = callResult?.result?.result ?? "nothing";
                                                if (upload_status == "File access error")
                                                {
                                                    throw new FileLockedException(Path.GetFileName(IterUploadData.Filename));
                                                }

                                                if (upload_status == "Too big file size")
                                                {
                                                    throw new TooBigSizeException();
                                                }

                                                // Unlike UploadFromFile, this method appends an
                                                // unknown status to the WrongSessionException
                                                // message, so the server's text is kept for the
                                                // caller.
                                                if (upload_status != "Success")
                                                {
                                                    throw new WrongSessionException(Strings.PlcCommWrongSessionExceptionMessage + ":" + upload_status);
                                                }

                                                // Progress grows by one share after each confirmed
                                                // upload, so the order of reports follows completion
                                                // order, not collection order; the lock keeps
                                                // the parallel uploads from losing a share.
                                                lock (progressLock)
                                                {
                                                    CurrentStepOfProgress += StepsOfProgress;
                                                    progress.Report(CurrentStepOfProgress);
                                                }
                                            }
                                        });
            // Reported only after every upload has succeeded, and it covers the remainder lost to
            // integer division.
            progress.Report(100);
        }
        catch (OperationCanceledException)
        {
            throw new CommunicationTimeoutException();
        }
    }
}
