// A plain stand-in for the PLC controller, not a controller. It serves the JSON-RPC methods and the
// scan probe of shared/PROTOCOL.md over loopback and answers every call from its own state.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace PlcStub;

public sealed class PlcStubServer(PlcStubSettings settings) : IAsyncDisposable
{
    const string WrongSession = "Wrong session";
    const string NoSymbols = "No symbols available";

    readonly object gate = new();
    readonly CancellationTokenSource stopping = new();
    WebApplication? app;
    UdpClient? scanListener;

    long sessionId;
    long lastSessionId;
    DateTime lastSeen;
    bool running;
    bool paused;
    bool loaded = true;
    bool autorun;
    readonly Dictionary<string, string> options = new() { ["cycletime"] = "10", ["watchdog"] = "100" };
    readonly Dictionary<string, byte[]> files = [];

    /// <summary>The HTTP port in use (the one chosen when the settings give 0).</summary>
    public int Port { get; private set; }
    public int Winks { get; private set; }
    StubSymbols Symbols { get; } = new();
    StubDebugger Debugger { get; } = new();

    public async Task StartAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{settings.Port}");
        app = builder.Build();
        app.MapPost("/", async context =>
        {
            var request = await JsonNode.ParseAsync(context.Request.Body) ?? new JsonObject();
            JsonObject reply;
            lock (gate)
                reply = Answer((string?)request["method"] ?? "", request["params"]);
            reply["jsonrpc"] = "2.0";
            reply["id"] = 1;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(reply.ToJsonString());
        });
        await app.StartAsync();
        Port = new Uri(app.Urls.First()).Port;

        if (settings.ScanPort != 0)
        {
            scanListener = new UdpClient();
            scanListener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            scanListener.Client.Bind(new IPEndPoint(IPAddress.Parse(settings.ScanAddress), settings.ScanPort));
            _ = AnswerProbes(scanListener);
        }
    }

    /// <summary>
    /// Answers each "areanybodyhearme" at once with this controller's description, sent to the
    /// prober's address at the scan port.
    /// </summary>
    async Task AnswerProbes(UdpClient listener)
    {
        using var sender = new UdpClient();
        while (!stopping.IsCancellationRequested)
        {
            try
            {
                var probe = await listener.ReceiveAsync(stopping.Token);
                if (Encoding.ASCII.GetString(probe.Buffer) != "areanybodyhearme")
                    continue;
                JsonObject info;
                lock (gate)
                    info = new JsonObject
                    {
                        ["hostname"] = settings.Hostname,
                        ["model"] = settings.Model,
                        ["modification"] = settings.Modification,
                        ["version"] = settings.FirmwareVersion,
                        ["Ip"] = "127.0.0.1",
                        ["Port"] = Port,
                        ["application_status"] = running ? "start" : "stop"
                    };
                var bytes = Encoding.ASCII.GetBytes(info.ToJsonString());
                await sender.SendAsync(bytes, new IPEndPoint(probe.RemoteEndPoint.Address, settings.ScanPort), stopping.Token);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (SocketException)
            {
            }
        }
    }

    JsonObject Answer(string method, JsonNode? parameters)
    {
        var args = parameters as JsonArray ?? new JsonArray();
        var named = (parameters as JsonObject)?["args"] as JsonObject ?? new JsonObject();
        switch (method)
        {
            case "getinfo":
                return Result(new JsonObject
                {
                    ["hostname"] = settings.Hostname,
                    ["model"] = settings.Model,
                    ["version"] = settings.FirmwareVersion,
                    ["application_status"] = running ? "start" : "stop",
                    ["modification"] = settings.Modification
                });
            case "login":
                return Login(args);
            case "wink":
                Winks++;
                return Status("Success");
        }

        var id = parameters is JsonArray ? (long?)args.FirstOrDefault() : (long?)named["sessionID"];
        if (!SessionOpen(id ?? 0))
            return Status(WrongSession);

        switch (method)
        {
            case "ping":
                return Status("Success");
            case "close":
                sessionId = 0;
                return Status("Success");
            case "setautorun":
                if ((int?)args[1] is 0 or 1)
                    autorun = (int?)args[1] == 1;
                return Status(autorun ? "Yes" : "No");
            case "isrunning":
                return Status(running ? "Yes" : "No");
            case "run":
                if (running)
                    return Status("Error Launch");
                running = true;
                return Status("Success");
            case "stop":
                running = paused = false;
                return Status("Success");
            case "setappoption":
                return SetOption((string?)args[1] ?? "", (string?)args[2] ?? "");
            case "getappoption":
                return GetOption((string?)args[1] ?? "");
            case "executecommand":
                return ExecuteCommand((int?)named["command"] ?? 0);
            case "upload":
                var data = Convert.FromBase64String((string?)args[1] ?? "");
                var name = (string?)args[2] ?? "";
                if (data.Length > settings.MaxFileSize)
                    return Status("Too big file size");
                if (name.Length == 0)
                    return Status("File access error");
                files[name] = data;
                return Status("Success");
            case "download":
                return Status(files.TryGetValue((string?)args[1] ?? "", out var file) ? Convert.ToBase64String(file) : "File not exists");
            case "getvariables" or "extractsubfields" or "readvalues" or "writevalues":
                return loaded ? Symbols.Answer(method, named) : Status(NoSymbols);
            default:
                return loaded ? Debugger.Answer(method, named, Symbols) : Status(NoSymbols);
        }
    }

    JsonObject Login(JsonArray args)
    {
        var device = args.Count > 2 ? args[2] as JsonObject : null;
        string? Device(string key) => (string?)device?.FirstOrDefault(x => string.Equals(x.Key, key, StringComparison.OrdinalIgnoreCase)).Value;

        int? error = null;
        if (SessionOpen(sessionId))
            error = -32300;
        else if ((string?)args[0] != settings.User || (string?)args[1] != settings.Password)
            error = -32400;
        else if (Device("targetID") != settings.TargetID)
            error = -32401;
        else if (Device("modification") != settings.Modification)
            error = -32402;
        else if (Device("targetVersion") != settings.TargetVersion)
            error = -32403;
        if (error is not null)
            return new JsonObject { ["error"] = new JsonObject { ["code"] = error } };

        sessionId = ++lastSessionId;
        lastSeen = DateTime.UtcNow;
        return Result(new JsonObject { ["id"] = sessionId, ["timeout"] = settings.SessionTimeout });
    }

    /// <summary>
    /// A session ends when it has been idle for more whole seconds than its timeout.
    /// </summary>
    bool SessionOpen(long id)
    {
        if (sessionId != 0 && (int)(DateTime.UtcNow - lastSeen).TotalSeconds > settings.SessionTimeout)
            sessionId = 0;
        if (sessionId == 0 || id != sessionId)
            return false;
        lastSeen = DateTime.UtcNow;
        return true;
    }

    JsonObject SetOption(string option, string value)
    {
        if (!options.ContainsKey(option))
            return Status($"Unknown option: {option}");
        options[option] = value;
        return Status("Success");
    }

    JsonObject GetOption(string option)
        => options.TryGetValue(option, out var value) ? Status("Success", new JsonObject { ["value"] = value }) : Status($"Unknown option: {option}");

    /// <summary>
    /// Commands 1–5 change the application's state where it allows them, else answer WrongState
    /// (7); 10 and 11 report the state and the project.
    /// </summary>
    JsonObject ExecuteCommand(int command)
    {
        bool? allowed = command switch
        {
            1 or 10 or 11 => true,
            2 => running,
            3 => running && !paused,
            4 => paused,
            5 => loaded,
            _ => null
        };
        if (allowed is null)
            return Status("Unknown or wrong parameter: command");
        if (allowed == false)
            return Status("Execute command error return: 7");

        switch (command)
        {
            case 1:
                loaded = running = true;
                paused = false;
                break;
            case 2:
                running = paused = false;
                break;
            case 3 or 4:
                paused = command == 3;
                break;
            case 5:
                loaded = running = paused = false;
                break;
            case 10:
                return Status("Success", new JsonObject
                {
                    ["State"] = paused ? 4 : running ? 3 : 1,
                    ["AutorunStatus"] = autorun ? 1 : 0,
                    ["LastRebootStatus"] = 0,
                    ["LastError"] = 0,
                    ["LastDebugStatus"] = (int)Debugger.Status,
                    ["event"] = new JsonArray()
                });
            case 11:
                return Status("Success", new JsonObject
                {
                    ["TargetName"] = settings.Model,
                    ["TargetVersion"] = settings.TargetVersion,
                    ["DeviceID"] = settings.DeviceID,
                    ["SerialNumber"] = settings.SerialNumber,
                    ["ProjectName"] = settings.ProjectName,
                    ["ProjectID"] = settings.ProjectID,
                    ["ProjectRevision"] = settings.ProjectRevision,
                    ["ProjectExtraInformation"] = settings.ProjectExtraInformation,
                    ["TargetID"] = settings.TargetID
                });
        }
        return Status("Success");
    }

    static JsonObject Result(JsonObject result) => new() { ["result"] = result };

    /// <summary>{"result":{"result":text, ...fields}}</summary>
    internal static JsonObject Status(string text, JsonObject? fields = null)
    {
        var result = fields ?? new JsonObject();
        result["result"] = text;
        return Result(result);
    }

    /// <summary>Runs until Ctrl+C or SIGTERM.</summary>
    public Task WaitForShutdownAsync() => app!.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        stopping.Cancel();
        scanListener?.Dispose();
        if (app is not null)
            await app.DisposeAsync();
    }
}
