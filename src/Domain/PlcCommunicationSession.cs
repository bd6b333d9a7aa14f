/*
 * Public session object that creates the hot reload, files, symbols and debug services and hands
 * itself to each, so every service works through the same session.
 */
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.ServiceDebug;
using PlcCommunicationLibrary.Public.ServiceFiles;
using PlcCommunicationLibrary.Public.ServiceHotReload;
using PlcCommunicationLibrary.Public.ServiceSymbols;
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Domain
{
    public sealed class PlcCommunicationSession
    {
        internal IBasePLCCommunicationSession BasePLCCommunicationSession { get; init; }
        public IHotReloadService HotReload { get; init; }
        public ISymbolsRoot SymbolsIO { get; init; }
        public IFilesService PLCfiles { get; init; }
        public IDebugService Debug { get; init; }


        /// <summary>
        /// Each service receives this session before the constructor finishes, so a service
        /// constructor must not rely on properties assigned after it, such as the services created
        /// later.
        /// </summary>
        public PlcCommunicationSession()
        {
            HotReload = new HotReloadService(this) ?? throw new ServiceCreateException("HotReload");
            PLCfiles = new Public.ServiceFiles.FileService(this) ?? throw new ServiceCreateException("FilesSerivce");
            SymbolsIO = new SymbolsService(this) ?? throw new ServiceCreateException("SymbolIO");
            Debug = new DebugService(this) ?? throw new ServiceCreateException("Debug");
        }
    }
}
