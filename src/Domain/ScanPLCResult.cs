/*
 * Outcome of a PLC scan: success, timeout or cancellation.
 */
namespace PlcCommunicationLibrary.Domain
{
    public enum ScanPLCResult
    {
        Success,
        Timeout,
        Cancelled
    }

}
