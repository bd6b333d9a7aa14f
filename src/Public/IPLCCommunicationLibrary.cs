using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Public;
using System;
using System.Dynamic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Public
{
    /// <summary>
    /// Основной класс библиотеки, для начала работы с ним требуется подключение
    /// </summary>
    public interface IPLCCommunicationLibrary
    {
        /// <summary>
        /// Подключение к WAGO PFC контроллеру v03 
        /// </summary>
        /// <param name="user"> имя пользователя</param>
        /// <param name="password"> пароль пользователя</param>
        /// <param name="address"> адрес ПЛК </param>
        /// <param name="port"> порт = 6653 для бинарного протокола </param>
        /// <param name="deviceInfo"> информация на ПЛК, полученная при его сканировании </param>
        /// <param name="sessionTimeout"> тайм-аут ежедневного опроса ПЛК (для проверки присутствия) </param>
        /// <param name="cancel"> отмена действия </param>
        Task<PlcCommunicationSession> Login(string user, string password, IPAddress address, int port, DeviceInfo deviceInfo, TimeSpan sessionTimeout, CancellationToken cancel);

        /// <summary>
        /// Отключение библиотеки от контроллера ПЛК 
        /// </summary>
        /// <param name="session"> сессия к ПЛК, созданная при подключении</param>
        /// <param name="cancel"> отмена действия </param>
        Task Logout(PlcCommunicationSession session, CancellationToken cancel);

        /// <summary>
        /// Запустить компиляцию и показ переменных без запуска самой программы
        /// </summary>
        /// <param name="session"> сессия к ПЛК, созданная при подключении</param>
        /// <param name="cancel"> отмена действия </param>
        Task RunWithoutDebug(PlcCommunicationSession session, CancellationToken cancel);


        /// <summary>
        /// Остановить компиляцию и показ переменных без запуска самой программы
        /// </summary>
        /// <param name="session"> сессия к ПЛК, созданная при подключении</param>
        /// <param name="cancel"> отмена действия </param>
        Task StopWithoutDebug(PlcCommunicationSession session, CancellationToken cancel);


        /// <summary>
        /// Узнать автоматический режим загрузки проекта или нет
        /// </summary>
        /// <param name="session"> сессия к ПЛК, созданная при подключении</param>
        /// <param name="cancel"> отмена действия </param>
        [Obsolete("Should use GetApplicationOption(autorun)")]
        Task<bool> IsAutorunMode(PlcCommunicationSession session, CancellationToken cancel);
        
        /// <summary>
        /// Установить значение для опции пользовательского проекта
        /// </summary>
        Task SetApplicationOption(PlcCommunicationSession session, string option, string value, CancellationToken cancellation);
        
        /// <summary>
        /// Получить значение для опции пользовательского проекта
        /// </summary>
        Task<string> GetApplicationOption(PlcCommunicationSession session, string option, CancellationToken cancellation);

        /// <summary>
        /// Установить автоматический режим загрузки программы пользователя или отменить его
        /// </summary>
        [Obsolete("Should use SetApplicationOption(autorun,1/0)")]
        Task SetAutorunMode(PlcCommunicationSession session, bool AutoRunMode, CancellationToken cancel);

        /// <summary>
        /// Был ли запущен пользовательский  проект 
        /// </summary>
        /// <param name="session"> сессия к ПЛК, созданная при подключении</param>
        /// <param name="cancel"> отмена действия </param>
        Task<bool> HasRunnedApplication(PlcCommunicationSession session, CancellationToken cancel);

        /// <summary>
        /// Сканирование сети
        /// </summary>
        /// <param name="Timeout"> Таймаут, время на которое ведется сканирование </param>
        /// <param name="scanport"> Порт сканирования </param>
        /// <param name="cancel"> отмена действия </param>
        Task<IScanPlcData> ScanPLCs(TimeSpan Timeout, int scanport = 10102, CancellationToken cancel = default);


        /// <summary>
        /// Присутствие ПЛК в сети?
        /// </summary>
        /// 
        /// <param name="address"> адрес ПЛК </param>
        /// <param name="port"> порт = 6653 для бинарного протокола </param>
        /// <param name="sessionTimeout"> тайм-аут опроса ПЛК (для проверки присутствия) </param>
        /// <param name="cancel"> отмена действия </param>
        Task<IPlcInfo> IsConnected(IPAddress address, int port, TimeSpan sessionTimeout, CancellationToken cancel);

        /// <summary>
        /// Заставить мигать панель ПЛК
        /// </summary>
        /// 
        /// <param name="address"> адрес ПЛК </param>
        /// <param name="port"> порт = 6653 для бинарного протокола  </param>
        /// <param name="sessionTimeout"> тайм-аут опроса ПЛК (для проверки присутствия) </param>
        /// <param name="cancel"> отмена действия </param>
        Task Wink(IPAddress address, int port, TimeSpan sessionTimeout, CancellationToken cancel);

        /// <summary>
        /// Получить информацию о пользовательском проекте 
        /// </summary>
        /// <param name="session"> сессия к ПЛК, созданная при подключении</param>
        /// <param name="sessionTimeout"> тайм-аут ежедневного опроса ПЛК (для проверки присутствия) </param>
        /// <param name="cancel"> отмена действия </param>
        Task<IApplicationInformation> AskApplicationInformation(PlcCommunicationSession session, TimeSpan sessionTimeout, CancellationToken cancel);
    }
}
