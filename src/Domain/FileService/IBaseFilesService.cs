/*
 * Declares how the library moves data to and from the controller: it can upload a local file or
 * in-memory UploadData items, or download a named file as bytes. Each call reports integer
 * progress and accepts cancellation.
 */
using PlcCommunicationLibrary.Public;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Domain.FileService
{
    /// <summary>
    /// With no access modifier this interface is internal to the assembly; the public IFilesService
    /// declares the same three operations.
    /// </summary>
    interface IBaseFilesService
    {
        /// <summary>
        /// Загрузить файл на контроллер 
        /// </summary>
        Task UploadFromFile(string filename, IProgress<int> progress, CancellationToken cancellation);

        

        /// <summary>
        /// Скачать файл с контроллера
        /// </summary>
        Task<byte[]> DownloadFile(string filename, IProgress<int> progress, CancellationToken cancellation);

        /// <summary>
        /// Загрузить 
        /// </summary>
        Task UploadFromData(IReadOnlyCollection<UploadData> uploadContent, IProgress<int> progress, CancellationToken cancellation);
    }
}
