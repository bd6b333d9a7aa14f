/*
 * Describes a session with a PLC server reached over HTTP. It carries the HttpClient with its
 * SocketsHttpHandler, the server connection point and a session id. It exposes debug, hot-reload,
 * file and symbol services as sub-interfaces. Every method is asynchronous and takes a
 * CancellationToken, covering login and logout, running and stopping the application without the
 * debugger, autorun mode, application options and information queries.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using PlcCommunicationLibrary.Domain.DebugSvc;
using PlcCommunicationLibrary.Domain.FileService;
using PlcCommunicationLibrary.Domain.HotReload;
using PlcCommunicationLibrary.Domain.ServiceSymbols;
using PlcCommunicationLibrary.Public;

namespace PlcCommunicationLibrary.Domain
{
    internal interface IBasePLCCommunicationSession
    {
        HttpClient TheHttpClient { get; init; }
        SocketsHttpHandler SocketsHttpHandler { get; init; }

        /// <summary>
        /// SessionId is the only settable property; all the others are init-only and fixed once the
        /// session object is built.
        /// </summary>
        long SessionId { get; set; }

        string ServerConnectionPoint { get; init; }
        IBaseDebugService BaseDebug { get; init; }
        IBaseHotReloadService BaseHotReload { get; init; }
        IBaseFilesService BaseFileService { get; init; }
        IBaseSymbolsRoot BaseSymbolRoot { get; init; }
        Task<bool> HasRunnedApplication(CancellationToken cancellation);
        Task<bool> IsAutorunMode(CancellationToken cancellation);
        Task<IPlcInfo> IsConnected(CancellationToken cancellation);
        /// <summary>
        /// Login returns the concrete PlcCommunicationSession type rather than this interface.
        /// </summary>
        Task<PlcCommunicationSession> Login(string Username, string Password, DeviceInfo deviceInfo, CancellationToken cancellation);
        Task Logout(CancellationToken cancellation);
        Task RunWithoutDebug(CancellationToken cancellation);
        Task SetApplicationOption(string option, string value, CancellationToken cancellation);
        Task<string> GetApplicationOption(string option, CancellationToken cancellation);
        Task SetAutorunMode(bool AutoRunMode, CancellationToken cancellation);
        Task StopWithoutDebug(CancellationToken cancellation);
        Task<IApplicationInformation> AskApplicationInformation(System.TimeSpan sessionTimeout, CancellationToken cancellation);
        Task Wink(CancellationToken cancellation);

    }
}
