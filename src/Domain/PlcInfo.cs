/*
 * Immutable PLC description built from hostname, model, firmware version, application status and
 * modification strings.
 */
using PlcCommunicationLibrary.Public;

namespace PlcCommunicationLibrary.Domain
{
    internal class PlcInfo : IPlcInfo
    {
        public PlcInfo(string hostname, string model, string FWVersion, string applicationStatus, string modification)
        {
            Hostname = hostname;
            Model = model;
            FirmwareVersion = FWVersion;
            ApplicationStatus = applicationStatus;
            Modification = modification;
        }
        public string Hostname { get; init; }
        public string Model { get; init; }
        public string FirmwareVersion { get; init; }
        public string ApplicationStatus { get; init; }
        /// <summary>
        /// Exact, case-sensitive comparison: only the status text start counts as running, so Start
        /// or any other value gives false.
        /// </summary>
        public bool IsRunning => ApplicationStatus == "start";
        public string Modification { get; init; }
    }
}
