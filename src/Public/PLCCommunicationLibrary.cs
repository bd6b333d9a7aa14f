using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Domain.DebugSvc;
using PlcCommunicationLibrary.Domain.ServiceSymbols;
using PlcCommunicationLibrary.Public.Exceptions;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace PlcCommunicationLibrary.Public;
/// <summary>
/// Facade over a session's BasePLCCommunicationSession. A null session, or one with no inner
/// session, makes the non-async methods throw WrongSessionException straight away rather than
/// return a faulted task.
/// </summary>
public sealed class PLCCommunicationLibrary : IPLCCommunicationLibrary
{
    /// <summary>
    /// ASCII is used both for the scan probe and for decoding the JSON replies. Any non-ASCII byte
    /// in a reply decodes as '?'.
    /// </summary>
    readonly Encoding encoding = Encoding.ASCII;
    /// <summary>
    /// Адрес, на который отправляется запрос сканирования (широковещательный по умолчанию)
    /// </summary>
    public string ScanAddress { get; init; } = "255.255.255.255";
    /// <summary>
    /// true – контроллер в режиме "Работа"
    /// </summary>
    /// <param name="session"> может быть получена с помощью метода <see cref="Login"/></param>
    /// <param name="cancel">токен отмены</param>
    /// <returns></returns>
    public Task<bool> IsAutorunMode(PlcCommunicationSession session, CancellationToken cancel)
    {
        // The null-conditional chain turns a missing session into a null task, and that null is
        // what triggers WrongSessionException.
        var res = session?.BasePLCCommunicationSession?.IsAutorunMode(cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// If the PLC has not been rebooted since the time the application was last run - regardless of who started the application, false is returned
    /// </summary>
    /// <param name="session">session of connection to PLC</param>
    /// <param name="cancel">token of cancellation</param>
    /// <returns></returns>
    public Task<bool> HasRunnedApplication(PlcCommunicationSession session, CancellationToken cancel)
    {
        var res = session?.BasePLCCommunicationSession?.HasRunnedApplication(cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// инициализация соединения с контроллером
    /// </summary>
    /// <param name="address">ip</param>
    /// <param name="port">порт подключения (обычно: ST – 11740, SR - 10240, ВШ ПЛК45 - 11740)</param>
    /// <param name="user">имя пользоветеля крторый захотел подключиться. Если null то будет использовано имя по умолчанию</param>
    /// <param name="password">пароль пользователя. для случае если имя не указано так же кудет использован пароль по умолчанию</param>
    /// <param name="deviceInfo">информация об ПЛК, может быть получена с помощью метода <see cref="ScanPLCs"/></param>
    /// <param name="sessionTimeout">время отклика ответа</param>
    /// <param name="cancel">токен отмены</param>
    /// <exception cref="WrongSessionException"></exception>
    public Task<PlcCommunicationSession> Login(string user, string password, IPAddress address, int port, DeviceInfo deviceInfo, TimeSpan sessionTimeout, CancellationToken cancel)
    {
        // Every login builds a new BasePLCCommunicationSession, so sessionTimeout belongs to that
        // session alone.
        var res = new BasePLCCommunicationSession(address, port, sessionTimeout).Login(user, password, deviceInfo, cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// метод отключения от ПЛК
    /// </summary>
    /// <param name="session">session of connection to PLC</param>
    /// <param name="cancel">token of cancellation</param>
    /// <returns></returns>
    public Task Logout(PlcCommunicationSession session, CancellationToken cancel)
    {
        var res = session?.BasePLCCommunicationSession?.Logout(cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// Режим работы «Работа без отладки». Запуск пользовательского проекта без трассировки, останов возможен только по ключу сброса контроллера или с АРМ разработчика
    /// </summary>
    /// <param name="session">session of connection to PLC</param>
    /// <param name="cancel">token of cancellation</param>
    /// <returns></returns>
    public Task RunWithoutDebug(PlcCommunicationSession session, CancellationToken cancel)
    {
        var res = session?.BasePLCCommunicationSession?.RunWithoutDebug(cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// Обнаружение ПЛК в локальной сети
    /// </summary>
    /// <param name="timeout">время ожидания ответа</param>
    /// <param name="scanport">порт обнаружения</param>
    /// <param name="cancel">токен омтены</param>
    /// <returns></returns>
    public async Task<IScanPlcData> ScanPLCs(TimeSpan timeout, int scanport = 10102, CancellationToken cancel = default)
    {

        // Replies come back on scanport, the same port the probe was sent to.
        using var TheUdpServer = new UdpClient { EnableBroadcast = true };
        // ReuseAddress has to be set before Bind, so that another listener already on scanport
        // does not make Bind fail.
        TheUdpServer.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        TheUdpServer.ExclusiveAddressUse = false;
        TheUdpServer.Client.Bind(new IPEndPoint(IPAddress.Any, scanport));

        // Sending uses its own client; the probe goes out only once the listening socket above is
        // bound, so no early reply is lost.
        using var udpClient = new UdpClient { EnableBroadcast = true };
        var eventBytes = encoding.GetBytes("areanybodyhearme");
        await udpClient.SendAsync(eventBytes, eventBytes.Length, ScanAddress, scanport);

        // The scan ends on whichever comes first, the caller's token or the timeout.
        using var timeoutCts = new CancellationTokenSource(timeout);
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancel, timeoutCts.Token);
        // The loop ends only by an exception, so this Timeout result with an empty list is never
        // returned.
        var result = new Domain.ScanPLCsData
        {
            PLCs = Array.Empty<IScanInfo>(),
            ScanPLCResult = Domain.ScanPLCResult.Timeout
        };
        // Replies are kept in arrival order. Duplicates from the same controller are not merged.
        var plcs = new List<ScanInfoOfOnePLC>();
        try
        {
            // ReceiveAsync throws once the scan is cancelled or timed out, which ends the loop.
            while (true)
            {
                // Each datagram is decoded on its own as one JSON object describing one
                // controller.
                var received = await TheUdpServer.ReceiveAsync(linkedCts.Token);
                // A datagram that is not valid JSON (our own probe among them) is skipped, and the
                // replies gathered so far are kept.
                ScanInfoOfOnePLC? one;
                try
                {
                    one = JsonSerializer.Deserialize<ScanInfoOfOnePLC>(encoding.GetString(received.Buffer));
                }
                catch (JsonException)
                {
                    continue;
                }
                // A literal "null" payload deserializes to null and is skipped.
                plcs.AddRange(one == null ? [] : [one]);
            }
        }
        catch (Exception er)
        {
            // The timeout firing is the normal end of a scan. It yields Success with whatever
            // arrived, which may be nothing. Cancellation by the caller is rethrown instead.
            if (er is OperationCanceledException && !cancel.IsCancellationRequested)
            {
                result = new Domain.ScanPLCsData
                {
                    PLCs = plcs.AsEnumerable(),  //фактически полученный результат
                    ScanPLCResult = Domain.ScanPLCResult.Success
                };
            }
            else
                throw;
        }
        return result;
    }

    /// <summary>
    /// Изменение настроек программы
    /// Список автоматически сохранит
    /// </summary>
    /// <param name="session">session of connection to PLC</param>
    /// <param name="option">путь и имя параметра</param>
    /// <param name="value">значение параметра</param>
    /// <param name="cancellation">token of cancellation</param>
    /// <exception cref="InvalidOperationException">настройки можно изменять только в остановленных программах</exception>
    public Task SetApplicationOption(PlcCommunicationSession session, string option, string value, CancellationToken cancellation)
    {
        var res = session?.BasePLCCommunicationSession?.SetApplicationOption(option, value, cancellation);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// Получение настроек программы
    /// </summary>
    /// <param name="session">session of connection to PLC</param>
    /// <param name="option">путь и имя параметра</param>
    /// <param name="cancellation">token of cancellation</param>
    public Task<string> GetApplicationOption(PlcCommunicationSession session, string option, CancellationToken cancellation)
    {
        var res = session?.BasePLCCommunicationSession?.GetApplicationOption(option, cancellation);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// Установка режима работы контроллера «Работа»  или «Отладка»
    /// </summary>
    /// <param name="session">session of connection to PLC</param>
    /// <param name="AutoRunMode">true - «Работа», false - «Отладка»</param>
    /// <param name="cancel">token of cancellation</param>
    /// <exception cref="WrongSessionException"></exception>
    /// <exception cref="CommunicationException"></exception>
    public Task SetAutorunMode(PlcCommunicationSession session, bool AutoRunMode, CancellationToken cancel)
    {
        var res = session?.BasePLCCommunicationSession?.SetAutorunMode(AutoRunMode, cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// Режим работы «Работа без отладки» Останов программы. Текущие ошибки при останове не возникают.
    /// Если были текущие ошибки они удаляются.
    /// </summary>
    /// <param name="session">session of connection to PLC</param>
    /// <param name="cancel">token of cancellation</param>
    /// <returns></returns>
    public Task StopWithoutDebug(PlcCommunicationSession session, CancellationToken cancel)
    {
        var res = session?.BasePLCCommunicationSession?.StopWithoutDebug(cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// проверка если ли ПЛК по данному адресу в сети и собирает данные если запрошен 
    /// </summary>
    /// <param name="address">ip адрес искомого ПЛК</param>
    /// <param name="port">порт</param>
    /// <param name="sessionTimeout">время отклика ответа</param>
    /// <param name="cancel">токен отмены</param>
    public Task<IPlcInfo> IsConnected(IPAddress address, int port, TimeSpan sessionTimeout, CancellationToken cancel)
    {
        var res = new BasePLCCommunicationSession(address, port, sessionTimeout).IsConnected(cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// Blinks the controller through a fresh, unauthenticated session object, so no Login is needed
    /// first.
    /// </summary>
    public Task Wink(IPAddress address, int port, TimeSpan sessionTimeout, CancellationToken cancel = default)
    {
        var res = new BasePLCCommunicationSession(address, port, sessionTimeout).Wink(cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

    /// <summary>
    /// Получение имя проекта и время компиляции
    /// </summary>
    /// <param name="session">session of connection to PLC</param>
    /// <returns>имя запущенного проекта на ПЛК</returns>
    public Task<IApplicationInformation> AskApplicationInformation(PlcCommunicationSession session, TimeSpan sessionTimeout, CancellationToken cancel)
    {
        var res = session?.BasePLCCommunicationSession?.AskApplicationInformation(sessionTimeout, cancel);
        if (res is null)
            throw new WrongSessionException();
        return res;
    }

}
/// <summary>
/// One controller's scan reply. Keys are case-sensitive as written ("Ip", "Port" versus lowercase).
/// A missing key keeps its default, with Port 8383.
/// </summary>
internal sealed class ScanInfoOfOnePLC : IScanInfo
{
    [JsonPropertyName("hostname")]
    public string Hostname { get; init; } = "";

    [JsonPropertyName("model")]
    public string Model { get; init; } = "";

    [JsonPropertyName("modification")]
    public string Modification { get; init; } = "";

    [JsonPropertyName("version")]
    public string FirmwareVersion { get; init; } = "";

    [JsonPropertyName("Ip")]
    public string Address { get; init; } = "";

    [JsonPropertyName("Port")]
    public int Port { get; init; } = 8383;

    [JsonPropertyName("application_status")]
    public string ApplicationStatus { get; init; } = "";
    /// <summary>
    /// This is the only settable member. With no JsonPropertyName it binds to the key
    /// "IsLikeSelected" if one is present.
    /// </summary>
    public bool IsLikeSelected {get; set; } = false;
}
