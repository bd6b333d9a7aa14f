/*
 * Each test starts its own stub controller, logs in and takes the session's file service. One test
 * checks that files uploaded from memory and from disk download back byte for byte, with progress
 * ending at 100. The other checks that each kind of bad input raises its own library exception.
 * Disposing the stub at the end of each test stops it.
 */
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;
using PlcStub;
using Xunit;

namespace PlcCommunicationLibrary.Tests;

/// <summary>Files moved to and from the controller.</summary>
public class FileTests
{
    /// <summary>
    /// xUnit makes a new class instance for every test, so each test gets its own library object.
    /// </summary>
    readonly PLCCommunicationLibrary library = new();

    [Fact]
    public async Task DownloadsGiveBackTheUploadedFiles()
    {
        await using var stub = await Controller.Start();
        var files = (await library.Login(stub)).PLCfiles;
        var progress = new ProgressRecorder();
        // A unique temp name keeps parallel runs from clashing. Only its base name is used to
        // download it, so the upload stores the file under its file name alone.
        var path = Path.Combine(Path.GetTempPath(), $"plc-{Guid.NewGuid():N}.cfg");
        await File.WriteAllBytesAsync(path, [9, 8, 7]);

        await files.UploadFromData([new UploadData { Filename = "a.txt", Data = "alpha"u8.ToArray() }, new UploadData { Filename = "b.bin", Data = new byte[] { 0, 1, 2, 255 } }], progress, default);
        await files.UploadFromFile(path, new ProgressRecorder(), default);

        Assert.Equal("alpha"u8.ToArray(), await files.DownloadFile("a.txt", progress, default));
        Assert.Equal([0, 1, 2, 255], await files.DownloadFile("b.bin", progress, default));
        Assert.Equal([9, 8, 7], await files.DownloadFile(Path.GetFileName(path), progress, default));
        // One recorder is shared by the downloads, so its last value comes from the final
        // download.
        Assert.Equal(100, progress.Values.Last());
        // The upload has let go of the file: it opens unshared.
        new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        File.Delete(path);
    }

    [Fact]
    public async Task FileErrorsGiveTheirExceptions()
    {
        // With MaxFileSize at 8, the 9-byte upload below is one byte over the limit.
        await using var stub = await Controller.Start(new PlcStubSettings { ScanPort = 0, MaxFileSize = 8 });
        var files = (await library.Login(stub)).PLCfiles;
        var progress = new ProgressRecorder();

        await Assert.ThrowsAsync<FileNotExistsException>(() => files.UploadFromFile("/no/such/file.cfg", progress, default));
        // An empty path counts as wrong input, not as a missing file.
        await Assert.ThrowsAsync<WrongInputDataException>(() => files.UploadFromFile("", progress, default));
        await Assert.ThrowsAsync<WrongInputDataException>(() => files.UploadFromData([new UploadData { Filename = "", Data = new byte[1] }], progress, default));
        await Assert.ThrowsAsync<FileNotExistsException>(() => files.DownloadFile("missing.txt", progress, default));
        await Assert.ThrowsAsync<TooBigSizeException>(() => files.UploadFromData([new UploadData { Filename = "big.bin", Data = new byte[9] }], progress, default));
        // A name ending in a slash is refused as locked.
        await Assert.ThrowsAsync<FileLockedException>(() => files.UploadFromData([new UploadData { Filename = "folder/", Data = new byte[1] }], progress, default));
        // An empty batch raises IndexOutOfRangeException rather than doing nothing.
        await Assert.ThrowsAsync<IndexOutOfRangeException>(() => files.UploadFromData([], progress, default));
    }
}
