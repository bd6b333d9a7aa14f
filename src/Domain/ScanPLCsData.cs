/*
 * Result of a PLC scan: an outcome value plus the PLCs that were found.
 */
using PlcCommunicationLibrary.Public;
using System.Collections.Generic;
using System.Linq;

namespace PlcCommunicationLibrary.Domain
{
    internal sealed class ScanPLCsData : IScanPlcData
    {
        public ScanPLCResult ScanPLCResult { get; init; }
        /// <summary>
        /// Defaults to an empty sequence, so callers can enumerate without a null check.
        /// </summary>
        public IEnumerable<IScanInfo> PLCs { get; init; } = Enumerable.Empty<IScanInfo>();
    }
}
