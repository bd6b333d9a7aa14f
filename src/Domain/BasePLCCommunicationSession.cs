/*
 * Wraps a PLC's JSON-RPC interface reached over HTTP: every call builds a JSON-RPC 2.0 request
 * through MakeContentWithArray or MakeContentWithValue, posts it to the one endpoint URL fixed at
 * construction, and maps the reply's result string or error code to a return value or one of the
 * library's exceptions. The constructor creates the HTTP client and the service objects. Login
 * must succeed before any method that checks SessionId will run, while IsConnected and Wink work
 * without it. Login also starts a background pinger that shares lastAccess with the request
 * builders and sends a ping whenever the session has been idle close to the server's logout
 * timeout. Logout, a failed ping, a new Login or finalization cancels that pinger.
 */
using PlcCommunicationLibrary.Domain.DebugSvc;
using PlcCommunicationLibrary.Domain.FileService;
using PlcCommunicationLibrary.Domain.HotReload;
using PlcCommunicationLibrary.Domain.ServiceSymbols;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public;
using PlcCommunicationLibrary.Public.Exceptions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace PlcCommunicationLibrary.Domain;

/// <summary>
/// Internal PLC communication session. Provides simple interface to call PLC functions.
/// </summary>
internal class BasePLCCommunicationSession : IBasePLCCommunicationSession
{
    // Internal error codes
    const int LoginEmptyErrorCode = -32100;
    const int PasswordEmptyErrorCode = -32200;
    /// <summary>
    /// Returned when the server refuses another concurrent session; Login turns it into
    /// SingleSessionViolationException instead of a credential error.
    /// </summary>
    const int OneSessionErrorCode = -32300;
    const int UnknownCredentionalCode = -32400;

    /// <summary>
    /// Login-time codes for a target, modification or version mismatch; each maps to its own
    /// exception type, not to WrongInputDataException.
    /// </summary>
    const int WrongOrNotDefinedTargetID = -32401;
    const int WrongOrNotDefinedModification = -32402;
    const int WrongOrNotDefinedTargetVersion = -32403;

    /// <summary>
    /// UTC time of the last request body built by MakeContentWithArray or MakeContentWithValue; the
    /// pinger compares it with DateTime.UtcNow to decide whether the session has been idle long
    /// enough to need a ping.
    /// </summary>
    internal DateTime lastAccess;
    /// <summary>
    /// Service objects built in the constructor, each created with a reference to this session
    /// object.
    /// </summary>
    public IBaseDebugService? BaseDebug { get; init; }
    public IBaseHotReloadService? BaseHotReload { get; init; }
    public IBaseFilesService? BaseFileService { get; init; }
    public IBaseSymbolsRoot? BaseSymbolRoot { get; init; }

    /// <summary>
    /// Cancels whichever pinger token source is current when the object is finalized, so a pinger
    /// loop that is still running stops at its next check or delay.
    /// </summary>
    ~BasePLCCommunicationSession()
    {
        cancelPing.Cancel();
    }

    /// <summary>
    /// Shared client for every request; its Timeout and the handler's pooled connection lifetime
    /// both come from the constructor's sessionTimeout.
    /// </summary>
    public HttpClient? TheHttpClient { get; init; }
    public SocketsHttpHandler? SocketsHttpHandler { get; init; }
    /// <summary>
    /// Holds the task returned by Task.Factory.StartNew in Login; because the delegate is async,
    /// that task completes at the delegate's first await while PingerTask keeps looping.
    /// </summary>
    System.Threading.Tasks.Task? PingTimerTask;
    /// <summary>
    /// Seconds of idle time the server allows before logout; starts at 10 and is replaced at login
    /// by the server's LogoutTimeout clamped to the range 1 to 60.
    /// </summary>
    int PingTimeout = 10;
    /// <summary>
    /// Token source of the current pinger; Login cancels and replaces it, and Logout or a failed
    /// ping cancels it.
    /// </summary>
    CancellationTokenSource cancelPing = new();
    /// <summary>
    /// Server-issued session id; 0 means no session, and every method that needs a login throws
    /// WrongSessionException while it is 0.
    /// </summary>
    public long SessionId { get; set; }
    /// <summary>
    /// Endpoint URL that every request is posted to; the JSON-RPC method name travels in the body,
    /// not in the path.
    /// </summary>
    public string? ServerConnectionPoint { get; init; }

    public BasePLCCommunicationSession(IPAddress address, int port, TimeSpan sessionTimeout)
    {
        // init services
        BaseHotReload = new BaseHotReloadService(this) ?? throw new ServiceCreateException("HotReload");
        BaseFileService = new BaseFilesService(this) ?? throw new ServiceCreateException("FileService");
        BaseSymbolRoot = new BaseSymbolRoot(this) ?? throw new ServiceCreateException("SymbolsIO");
        BaseDebug = new BaseDebugService(this) ?? throw new ServiceCreateException("DebugService");
        // Port 0 and values above 65535 are rejected before any HTTP object is created; for
        // example 8080 passes and 70000 throws WrongInputDataException.
        if (port is < 1 or > 65535)
        {
            throw new WrongInputDataException(Strings.PlcCommIpPortOutOfRangeExceptionMessage);
        }

        // PooledConnectionLifetime makes the handler retire pooled connections after
        // sessionTimeout and open new ones for later requests.
        SocketsHttpHandler = new()
        {
            PooledConnectionLifetime = sessionTimeout,
        };

        // Built once from the address's string form and the port with a plain http scheme; all
        // requests use this URL unchanged.
        ServerConnectionPoint = @$"http://{address}:{port}";
        TheHttpClient = new(SocketsHttpHandler)
        {
            Timeout = sessionTimeout
        };
        // ExpectContinue adds an Expect: 100-continue header to each POST, so the client waits for
        // the server's interim reply, or the handler's continue timeout, before sending the body.
        TheHttpClient.DefaultRequestHeaders.ExpectContinue = true;
    }

    /// <summary>
    /// Ping server
    /// </summary>
    async System.Threading.Tasks.Task PingerTask(CancellationTokenSource cancelPing)
    {
        // Runs until this pinger's token source is cancelled; the loop wakes about once a second
        // and checks idle time against PingTimeout.
        while (!cancelPing.IsCancellationRequested)
        {
            // Idle time since the last built request. With PingTimeout 10 a ping goes out once 9
            // or more seconds have passed; with PingTimeout 1 the threshold is 0 and a ping is
            // sent on every pass, about once a second.
            TimeSpan diff = new(DateTime.UtcNow.Ticks - lastAccess.Ticks);
            if (diff.TotalSeconds >= PingTimeout - 1)
            {
                try
                {
                    // Ping builds its request through MakeContentWithArray, which resets
                    // lastAccess, so the next ping waits for another full idle interval.
                    await Ping(cancelPing.Token);
                }
                catch
                {
                    // Any ping failure, including a session id of 0 or a non-Success reply,
                    // cancels this pinger's source for good; the Delay below then throws on the
                    // cancelled token, which ends the loop.
                    cancelPing.Cancel();
                }
            }

            // Passing the token lets Logout or a new Login interrupt the wait at once; the
            // resulting cancellation exception ends the task instead of the while test.
            await System.Threading.Tasks.Task.Delay(1000, cancelPing.Token);
        }
    }

    /// <summary>
    /// Make client call
    /// </summary>
    /// <param name="MethodName">Method Name</param>
    /// <param name="ListOfArguments">Json args</param>
    /// <returns>Json content</returns>
    internal JsonContent MakeContentWithArray(string MethodName, List<object> ListOfArguments)
    {
        // Builds the JSON-RPC 2.0 request body used by most calls: the arguments go into params as
        // a positional array, and id is always 1.
        ArgumentNullException.ThrowIfNull(MethodName);
        ArgumentNullException.ThrowIfNull(ListOfArguments);

        JsonArray jsonArguments = [];

        // Each argument becomes a JSON node in list order, so the order of ListOfArguments is the
        // order the server sees; an empty list gives an empty params array.
        foreach (var item in ListOfArguments)
        {
            jsonArguments.Add(item);
        }

        // For Logout with session 42 the body is
        // {"id":1,"jsonrpc":"2.0","method":"close","params":[42]}.
        JsonObject doc = new()
        {
            ["id"] = 1,
            ["jsonrpc"] = "2.0",
            ["method"] = MethodName,
            ["params"] = jsonArguments
        };
        // Updated master access time to prevent logout
        lastAccess = DateTime.UtcNow;

        // Because lastAccess was set while building, before any post, a request that later fails
        // still counts as activity for the pinger.
        return JsonContent.Create(doc);
    }

    /// <summary>
    /// Make client call
    /// </summary>
    /// <param name="MethodName">Method Name</param>
    /// <param name="value">The value (all arguments) - so you need to make an array at stage higher</param>
    /// <returns>Json content</returns>
    internal JsonContent MakeContentWithValue(string MethodName, JsonObject value)
    {
        // Same envelope as MakeContentWithArray, but params is the caller's object itself, so the
        // server receives named parameters; AskApplicationInformation nests its fields under an
        // args object for this.
        ArgumentNullException.ThrowIfNull(MethodName);
        ArgumentNullException.ThrowIfNull(value);

        JsonObject doc = new()
        {
            ["id"] = 1,
            ["jsonrpc"] = "2.0",
            ["method"] = MethodName,
            ["params"] = value
        };
        // Updated master access time to prevent logout
        lastAccess = DateTime.UtcNow;

        return JsonContent.Create(doc);
    }

    /// <summary>
    /// Get host info from PLC
    /// </summary>
    /// <param name="cancellation">CancellationToken</param>
    /// <returns>PLC Info interface</returns>
    /// <exception cref="WrongSessionException"></exception>
    public async Task<IPlcInfo> IsConnected(CancellationToken cancellation)
    {
        // Needs only the endpoint and client, not a session id, so it can be called before Login
        // to probe the PLC.
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null)
        {
            throw new WrongSessionException();
        }

        try
        {
            var args = MakeContentWithArray("getinfo", [0]);

            Task<HttpResponseMessage>? post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            // A reply that lacks result or any of its fields still yields a PlcInfo, with each
            // missing field replaced by a placeholder string.
            var result = await response.Content.ReadFromJsonAsync<CallGetInfo>(cancellation);
            return new PlcInfo(
                result?.result?.hostname ?? "Unknown host",
                result?.result?.model ?? "Unknown host",
                result?.result?.version ?? "Unknown version",
                result?.result?.application_status ?? "Unknown status",
                result?.result?.modification ?? "Unknown modification") ?? throw new WrongSessionException();
        }
        catch (Exception ex)
        {
            // Only connection failures become CommunicationTimeoutException; cancellation,
            // HttpClient timeouts and JSON errors are rethrown unchanged.
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError })
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Login to PLC with specified credentials
    /// </summary>
    /// <param name="Username">Username</param>
    /// <param name="Password">Password</param>
    /// <param name="deviceInfo">device info</param>
    /// <param name="cancellation">CancellationToken</param>
    /// <returns>PLC Communication Session | Exception</returns>
    /// <exception cref="WrongInputDataException"></exception>
    /// <exception cref="WrongSessionException"></exception>
    /// <exception cref="SingleSessionViolationException"></exception>
    /// <exception cref="WrongTargetIDException"></exception>
    /// <exception cref="WrongDeviceModificationException"></exception>
    /// <exception cref="WrongTargetVersionException"></exception>
    public async Task<PlcCommunicationSession> Login(string Username, string Password, DeviceInfo deviceInfo, CancellationToken cancellation)
    {
        // Null or empty credentials are rejected locally, before any request is sent.
        if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(Password))
        {
            throw new WrongInputDataException(Strings.PlcCommInputCredentialNullOrEmptyExceptionMessage);
        }

        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null)
        {
            throw new WrongSessionException();
        }

        // create new session anyway to avoid any NullPointer exceptions
        PlcCommunicationSession session = new()
        {
            BasePLCCommunicationSession = this,
        };
        try
        {
            // deviceInfo is serialized as the third positional parameter, after the username and
            // password.
            var args = MakeContentWithArray("login", [Username, Password, deviceInfo]);
            Task<HttpResponseMessage>? post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;

            var result = await response.Content.ReadFromJsonAsync<InternalLoginResult>(cancellation);
            // A null result or a reply without an error object skips the switch, and unknown codes
            // fall through too, leaving the Id and LogoutTimeout checks below to decide.
            switch (result?.Error?.Code)
            {
                case OneSessionErrorCode:
                    throw new SingleSessionViolationException(Strings.PlcCommSingleSessionViolationExceptionMessage);
                case LoginEmptyErrorCode:
                    throw new WrongInputDataException(Strings.PlcCommEmptyLoginExceptionMessage);
                case PasswordEmptyErrorCode:
                    throw new WrongInputDataException(Strings.PlcCommEmptyPasswordExceptionMessage);
                case UnknownCredentionalCode:
                    throw new WrongInputDataException(Strings.PlcCommWrongCredentialExceptionMessage);
                case WrongOrNotDefinedTargetID:
                    throw new WrongTargetIDException();
                case WrongOrNotDefinedModification:
                    throw new WrongDeviceModificationException();
                case WrongOrNotDefinedTargetVersion:
                    throw new WrongTargetVersionException();
            }

            // A missing session id throws WrongSessionException, but an id of 0 is accepted and
            // simply starts no pinger.
            SessionId = result?.result?.Id ?? throw new WrongSessionException();
            // LogoutTimeout is clamped to 1 to 60 seconds: a server value of 120 gives 60, 0 or a
            // negative value gives 1, and 30 stays 30; a missing value throws.
            PingTimeout = int.Min(60, int.Max(1, result?.result?.LogoutTimeout ?? throw new WrongSessionException()));

            if (SessionId != 0)
            {
                // Updated master access time to prevent logout
                lastAccess = DateTime.UtcNow;
                // Each login's pinger has its own token source: a logout or a failed ping cancels
                // it for good, and a new login stops an earlier pinger.
                cancelPing.Cancel();
                cancelPing = new();
                // The new source is passed as the task state, so this pinger keeps watching its
                // own source even after a later Login replaces the field; LongRunning applies only
                // until the async delegate's first await.
                PingTimerTask = System.Threading.Tasks.Task.Factory.StartNew(async cancelPing =>
                {
                    await PingerTask((CancellationTokenSource)cancelPing!);
                }, cancelPing, CancellationToken.None, System.Threading.Tasks.TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }

            // The returned session wraps this object; it is returned even when SessionId is 0, and
            // later session calls then throw WrongSessionException.
            return session ?? throw new WrongSessionException();
        }
        catch (Exception ex)
        {
            // As in IsConnected, only connection errors are converted; the mapped login exceptions
            // thrown above pass through this catch unchanged.
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError })
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }
    /// <summary>
    /// Is Autorun mode internal function
    /// </summary>
    /// <param name="cancellation">CancellationToken</param>
    /// <returns>True or False</returns>
    /// <exception cref="WrongSessionException"></exception>
    public async Task<bool> IsAutorunMode(CancellationToken cancellation)
    {
        // Uses the setautorun method with -1 in place of the 1 or 0 that SetAutorunMode sends, and
        // turns the reply string into a bool.
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient is null || SessionId == 0)
        {
            throw new WrongSessionException();
        }

        try
        {
            var args = MakeContentWithArray("setautorun", [SessionId, -1]);
            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;

            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
            var status = result?.result?.result;
            // A reply with no result string is treated as a broken session rather than as false.
            if (status == null)
            {
                throw new WrongSessionException();
            }

            // "Unknown Error" maps to false like "No"; any other unexpected string throws
            // WrongSessionException.
            return status switch
            {
                "Yes" => true,
                "No" => false,
                "Unknown Error" => false,
                _ => throw new WrongSessionException(),
            };
        }
        catch (Exception ex)
        {
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError })
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Has Runnned Application internal function
    /// </summary>
    /// <param name="cancellation">CancellationToken</param>
    /// <returns>True or False</returns>
    /// <exception cref="WrongSessionException"></exception>
    public async Task<bool> HasRunnedApplication(CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null || SessionId == 0)
        {
            throw new WrongSessionException();
        }

        try
        {
            var args = MakeContentWithArray("isrunning", [SessionId]);

            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);

            // A missing result string becomes "nothing" and so returns false, unlike
            // IsAutorunMode, which throws in that case; any string other than Yes or No throws.
            string status = result?.result?.result ?? "nothing";
            return status switch
            {
                "Yes" => true,
                "No" => false,
                "nothing" => false,
                _ => throw new WrongSessionException(),
            };
        }
        catch (Exception ex)
        {
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError })
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Logout from PLC
    /// </summary>
    /// <param name="cancellation">CancellationToken</param>
    /// <exception cref="WrongSessionException"></exception>
    public async Task Logout(CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null || SessionId == 0)
        {
            throw new WrongSessionException();
        }

        try
        {
            var args = MakeContentWithArray("close", [SessionId]);
            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
            string status = result?.result?.result ?? "nothing";
            // Only a Success reply stops the pinger; any other reply throws and leaves the pinger
            // running.
            if (status == "Success")
            {
                cancelPing.Cancel();
                return;
            }
            throw new WrongSessionException();
        }
        catch (Exception ex)
        {
            // When the caller's own token caused the failure, the original cancellation exception
            // is rethrown; otherwise a TaskCanceledException, which HttpClient raises when its
            // Timeout elapses, or a connection error becomes CommunicationTimeoutException.
            if (cancellation.IsCancellationRequested)
            {
                throw;
            }
            if (ex is TaskCanceledException ||
                (ex is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError }))
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Runs without debug
    /// </summary>
    /// <param name="cancellation">CancellationToken</param>
    /// <exception cref="WrongSessionException"></exception>
    public async Task RunWithoutDebug(CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null || SessionId == 0)
        {
            throw new WrongSessionException();
        }
        try
        {
            var args = MakeContentWithArray("run", [SessionId]);

            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
            string status = result?.result?.result ?? "nothing";
            // "Error Launch" is reported as AlreadyRunnedException; Success returns, and every
            // other reply, including a missing one, throws WrongSessionException.
            if (status == "Error Launch")
            {
                throw new AlreadyRunnedException();
            }

            if (status == "Success")
            {
                return;
            }

            throw new WrongSessionException();
        }
        catch (Exception ex)
        {
            // Any OperationCanceledException, whether from the caller's token or from the
            // HttpClient timeout, becomes CommunicationTimeoutException; connection errors are
            // rethrown unchanged here, unlike in IsConnected and Login.
            if (ex is OperationCanceledException)
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Stops without debug
    /// </summary>
    /// <param name="cancellation">CancellationToken</param>
    /// <exception cref="WrongSessionException"></exception>
    public async Task StopWithoutDebug(CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null || SessionId == 0)
        {
            throw new WrongSessionException();
        }
        try
        {
            var args = MakeContentWithArray("stop", [SessionId]);
            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
            string status = result?.result?.result ?? "nothing";
            if (status == "Success")
            {
                return;
            }
            throw new WrongSessionException();
        }
        catch (Exception ex)
        {
            // Both cancellation types, including TaskCanceledException from the client timeout,
            // become CommunicationTimeoutException.
            if (ex is TaskCanceledException or OperationCanceledException)
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Set application option. Aka setappoption
    /// </summary>
    /// <param name="option"></param>
    /// <param name="value"></param>
    /// <param name="cancellation"></param>
    /// <exception cref="WrongSessionException"></exception>
    /// <exception cref="CommunicationException"></exception>
    public async Task SetApplicationOption(string option, string value, CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null || SessionId == 0)
        {
            throw new WrongSessionException();
        }
        try
        {
            // option and value are sent as strings after the session id.
            var args = MakeContentWithArray("setappoption", [SessionId, option, value]);
            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
            string status = result?.result?.result ?? "nothing";
            if (status == "Success")
            {
                return;
            }
            // The exception message is the server's status string, or "unknown" when the reply has
            // no result.
            throw new CommunicationException(result?.result?.result ?? "unknown");
        }
        catch (Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Get application option. Aka getappoption
    /// </summary>
    /// <param name="option"></param>
    /// <param name="cancellation"></param>
    /// <returns></returns>
    /// <exception cref="WrongSessionException"></exception>
    /// <exception cref="CommunicationException"></exception>
    public async Task<string> GetApplicationOption(string option, CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null || SessionId == 0)
        {
            throw new WrongSessionException();
        }
        try
        {
            var args = MakeContentWithArray("getappoption", [SessionId, option]);
            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
            string status = result?.result?.result ?? "nothing";
            // When the reply is Success but carries no value field, the caller gets the string
            // "nothing" rather than null.
            string value = result?.result?.value ?? "nothing";
            if (status == "Success")
            {
                return value;
            }
            throw new CommunicationException(result?.result?.result ?? "unknown");
        }
        catch (Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Set services autorun mode
    /// </summary>
    /// <param name="AutoRunMode">True or False</param>
    /// <param name="cancellation">CancellationToken</param>
    /// <exception cref="WrongSessionException"></exception>
    public async Task SetAutorunMode(bool AutoRunMode, CancellationToken cancellation)
    {
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null || SessionId == 0)
        {
            throw new WrongSessionException();
        }
        try
        {
            // Convert.ToInt32 turns true into 1 and false into 0.
            var args = MakeContentWithArray("setautorun", [SessionId, Convert.ToInt32(AutoRunMode)]);
            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            var result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
            string status = result?.result?.result ?? "nothing";
            // Either Yes or No counts as success, so the reply confirms only that the call was
            // handled; it is not compared with the requested mode.
            if (status == "Yes" || status == "No")
            {
                return;
            }
            throw new WrongSessionException();
        }
        catch (Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Ask application information via ExecuteCommand
    /// </summary>
    /// <param name="sessionTimeout">Command timeout</param>
    /// <param name="cancel">CancellationToken</param>
    /// <returns>IApplicationInformation</returns>
    /// <exception cref="WrongSessionException"></exception>
    /// <exception cref="ExecuteCommandException"></exception>
    /// <exception cref="CommunicationException"></exception>
    public async Task<IApplicationInformation> AskApplicationInformation(TimeSpan sessionTimeout, CancellationToken cancel)
    {
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null || SessionId == 0)
        {
            throw new WrongSessionException();
        }
        try
        {
            // The command parameters are nested under args and sent as named params through
            // MakeContentWithValue; the timeout is in whole milliseconds, so 5 seconds gives 5000
            // and any fraction below a millisecond is dropped.
            JsonObject inputJSON = new()
            {
                ["args"] = new JsonObject()
                {
                    ["sessionID"] = SessionId,
                    ["command"] = 11,
                    ["timeout"] = (int)sessionTimeout.TotalMilliseconds
                }
            };
            var value = MakeContentWithValue("executecommand", inputJSON);

            Task<HttpResponseMessage>? post = TheHttpClient?.PostAsync(ServerConnectionPoint, value, cancel) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancel);
            // Error replies carry their detail after a fixed prefix: for example "Unknown or wrong
            // parameter: timeout" yields an ExecuteCommandException with the message "timeout".
            if (result?.result?.result?.StartsWith("Unknown or wrong parameter:") == true)
            {
                throw new ExecuteCommandException(result?.result?.result?["Unknown or wrong parameter: ".Length..] ?? "");
            }
            // For "Execute command error return: 7" the suffix parses to 7 and the message becomes
            // "Exec error7"; a suffix that is not an integer makes Convert.ToInt32 throw
            // FormatException, which the catch rethrows.
            if (result?.result?.result?.StartsWith("Execute command error return: ") == true)
            {
                var str = result?.result?.result?["Execute command error return: ".Length..];
                int errorCode = Convert.ToInt32(str);
                throw new ExecuteCommandException($"Exec error{errorCode}");
            }
            string status = result?.result?.result ?? "nothing";
            if (status == "Success")
            {
                // Fields missing from the reply stay null in the returned ApplicationInformation.
                return new ApplicationInformation()
                {
                    TargetName = result?.result?.TargetName,
                    TargetVersion = result?.result?.TargetVersion,
                    DeviceID = result?.result?.DeviceID,
                    SerialNumer = result?.result?.SerialNumber,
                    ProjectName = result?.result?.ProjectName,
                    ProjectID = result?.result?.ProjectID,
                    ProjectRevision = result?.result?.ProjectRevision,
                    ProjectExtraInformation = result?.result?.ProjectExtraInformation,
                    TargetID = result?.result?.TargetID
                };
            }
            throw new WrongSessionException();
        }
        catch (Exception ex)
        {
            if (ex is OperationCanceledException)
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Ping server to avoid logout
    /// </summary>
    /// <param name="cancellation">CancellationToken</param>
    /// <exception cref="WrongSessionException"></exception>
    async Task Ping(CancellationToken cancellation)
    {
        // Only PingerTask calls this, passing its own token, so Logout or a new Login cancels a
        // ping in flight, and that cancellation is reported as CommunicationTimeoutException.
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null || SessionId == 0)
        {
            throw new WrongSessionException();
        }
        try
        {
            var args = MakeContentWithArray("ping", [SessionId]);
            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
            string status = result?.result?.result ?? "nothing";
            if (status == "Success")
            {
                return;
            }
            throw new WrongSessionException();
        }
        catch (Exception ex)
        {
            if (ex is TaskCanceledException or OperationCanceledException)
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }

    /// <summary>
    /// Communication function to check connection and make device to wink 
    /// </summary>
    /// <param name="cancellation">CancellationToken</param>
    /// <exception cref="WrongSessionException"></exception>
    public async Task Wink(CancellationToken cancellation)
    {
        // Like IsConnected, this needs no session id and can be used before Login; the fixed
        // argument 5 is sent unchanged.
        if (string.IsNullOrEmpty(ServerConnectionPoint) || TheHttpClient == null)
        {
            throw new WrongSessionException();
        }
        try
        {
            var args = MakeContentWithArray("wink", [5]);
            Task<HttpResponseMessage> post = TheHttpClient?.PostAsync(ServerConnectionPoint, args, cancellation) ?? throw new WrongSessionException();
            using HttpResponseMessage response = await post;
            CallResult? result = await response.Content.ReadFromJsonAsync<CallResult>(cancellation);
            string status = result?.result?.result ?? "nothing";
            if (status == "Success")
            {
                return;
            }
            throw new WrongSessionException();
        }
        catch (Exception ex)
        {
            // Only connection errors are converted; a non-Success reply throws
            // WrongSessionException, and cancellations pass through unchanged.
            if (ex is HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError })
            {
                throw new CommunicationTimeoutException();
            }
            throw;
        }
    }
}
