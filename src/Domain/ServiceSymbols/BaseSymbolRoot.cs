/*
 * Holds the PLC session and the variable list shared by all parts of this partial class, and
 * fetches the full variable list from the server. GetVariables posts a getvariables request, reads
 * a CallResult, and decodes its two base64 blobs into variables. Each decode receives m_allVars by
 * reference, so it can update the list that later reads and sub-field extracts pass on. Every
 * request method in the class checks the session first. Each one also treats a missing result
 * string, or one of the two known error texts, as ServiceUnavailableException. Each maps HTTP
 * timeouts and connection failures to CommunicationTimeoutException unless the caller's token was
 * cancelled.
 */
using PlcCommunicationLibrary.Domain.Convertors;
using PlcCommunicationLibrary.Domain.Helpers;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;
using PlcCommunicationLibrary.Public.ServiceSymbols;
using System.Buffers.Text;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
namespace PlcCommunicationLibrary.Domain.ServiceSymbols
{
    internal sealed partial class BaseSymbolRoot : IBaseSymbolsRoot
    {
        #region consts
        /// <summary>
        /// Writes build buffers for area IDs 0 and 1 only; values in any other area are skipped
        /// there.
        /// </summary>
        private const int MaximumAreasCount = 2;
        /// <summary>
        /// Result text the server returns when it has no symbols; every request method turns it
        /// into ServiceUnavailableException.
        /// </summary>
        private const string ErrorReturnNoSymbols = "No symbols available";
        private const string UnknownError = "Unknown error";
        /// <summary>
        /// Upper bound, in estimated bytes per area, for one read request; ReadValuesOrForced
        /// splits longer variable lists across several posts.
        /// </summary>
        private const int ReadBufferSize = 2048;
        private const int WriteBufferSize = 2048;
        #endregion

        #region session getter

        /// <summary>
        /// Set once in the constructor; every request takes its URL, HTTP client and session ID
        /// from it, and request content is built only when it is a BasePLCCommunicationSession.
        /// </summary>
        private IBasePLCCommunicationSession Session { get; init; }
        #endregion

        #region fields
        /// <summary>
        /// GetVariables and ExtractFieldsInformation pass this by reference to the blob decoders,
        /// and reads hand its current contents to BlobToValues.
        /// </summary>
        private List<SymbolVariable> m_allVars = [];
        #endregion

        #region constructor
        public BaseSymbolRoot(IBasePLCCommunicationSession _session)
        {
           Session = _session;
        }
        #endregion
        public async Task<IEnumerable<IVariable>> GetVariables(CancellationToken token = default)
        {
            // A null Session also fails here, since ServerConnectionPoint then reads as null; the
            // check sits outside the try, so WrongSessionException is never remapped.
            if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient == null ||
                                                                        Session?.SessionId == 0)
                throw new WrongSessionException();
            try
            {


                // The body is a getvariables call carrying the session ID and LastId 0; if Session
                // is not a BasePLCCommunicationSession the content argument is null.
                var resultPost = Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint ??
                                                                  throw new InvalidTranslationException(
                                                                      Strings.PLCCommGotEmptySymbolsMessage),
                                                                  (Session as BasePLCCommunicationSession)?.
                                                                        MakeContentWithValue(
                                                                        nameof(JsonHttpContentMaker.RootName.
                                                                            getvariables),
                                                                        new()
                                                                        {
                                                                            [JsonHttpContentMaker.RootName.args.
                                                                                     ToString()] =
                                                                                new JsonObject
                                                                                {
                                                                                    ["sessionID"] =
                                                                                        Session?.SessionId,
                                                                                    ["LastId"] = 0
                                                                                }
                                                                        }
                                                                          )
                                                                       , token);
                // Null here means the null-conditional chain stopped because Session or its HTTP
                // client was null.
                if (resultPost == null) throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage);
                using var response = await resultPost;

                var GotResponseSymbolsOrError =
                 (await response.Content.ReadFromJsonAsync<CallResult>(token));
                // The second test is also true when the result string itself is missing, because
                // null != false, so an empty reply is reported as unavailable rather than decoded.
                if (GotResponseSymbolsOrError?.result?.result == ErrorReturnNoSymbols ||
                    GotResponseSymbolsOrError?.result?.result?.StartsWith("Can't get values of variables error:") != false)
                    throw new ServiceUnavailableException();

                // Input-area variables come from binary_0 and output-area variables from binary_1;
                // both decodes run before Concat returns, input first, and a missing blob decodes
                // to an empty array.
                return CastleEvdeviaToVariblesAndFields.BlobToVariables(ref m_allVars, (byte)SymbolArea.AreaInput,
                                                                         this, Convert.FromBase64String
                                                                             (GotResponseSymbolsOrError?.result?.
                                                                                      binary_0 ?? string.Empty), token
                                                                        ).Concat
                    (CastleEvdeviaToVariblesAndFields.
                                 BlobToVariables(ref m_allVars, (byte)SymbolArea.AreaOutput,
                                                 this,
                                                 Convert.FromBase64String(GotResponseSymbolsOrError?.result?.binary_1 ??
                                                                           string.Empty),
                                                 token));
            }
            catch (Exception ex)
            {
                // A cancelled caller token surfaces as OperationCanceledException before any
                // remapping, so a TaskCanceledException reaching the next test comes from
                // elsewhere, such as the HttpClient timeout.
                token.ThrowIfCancellationRequested();
                if (ex is TaskCanceledException || (ex is HttpRequestException req &&
                                                    req.HttpRequestError == HttpRequestError.ConnectionError))
                    throw new CommunicationTimeoutException();
                // Other failures, including ServiceUnavailableException from the check above,
                // propagate unchanged.
                throw;
            }
        }
    }
}
