using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Public.ServiceFiles
{
    public interface IFilesService
    {
        /// <summary>
        /// Загрузить файл на контроллер 
        /// </summary>
        Task UploadFromFile(string filename, IProgress<int> progress, CancellationToken cancel);


        /// <summary>
        /// Закачать данные на ПЛК
        /// </summary>
        Task UploadFromData(IReadOnlyCollection<UploadData> uploadContent, IProgress<int> progress, CancellationToken cancellation);

        /// <summary>
        /// Скачать файл с контроллера
        /// </summary>
        Task<Byte[]> DownloadFile(string filename, IProgress<int> progress, CancellationToken cancel);
    }
}
