/*
 * Asks the server to expand one variable into its sub-fields and decodes the answer into
 * variables. The request carries the variable's Id, Position and AreaID. After the shared error
 * check, the reply must say exactly "Success". Its single binary blob is then decoded by
 * BlobToSubFields, which receives m_allVars by reference together with the parent variable and its
 * area.
 */
using PlcCommunicationLibrary.Domain.Convertors;
using PlcCommunicationLibrary.Domain.Helpers;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;
using PlcCommunicationLibrary.Public.ServiceSymbols;
using System.Net.Http.Json;
namespace PlcCommunicationLibrary.Domain.ServiceSymbols;

internal sealed partial class BaseSymbolRoot
{
    public async Task<IEnumerable<IVariable>> ExtractFieldsInformation(SymbolVariable TheVariable,
                                                                       CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient == null ||
                                  Session?.SessionId == 0)
            throw new WrongSessionException();
        try
        {

            // Reads and writes encode Id and Position in a binary buffer and use AreaID only to
            // choose the buffer, whereas here all three go as plain JSON fields.
            var ExtractArgs = new System.Text.Json.Nodes.JsonObject
            {
                [JsonHttpContentMaker.RootName.args.ToString()] = new System.Text.Json.Nodes.JsonObject
                {
                    ["sessionID"] = Session?.SessionId,
                    ["Id"] = TheVariable.Id,
                    ["Position"] = TheVariable.Position,
                    ["AreaID"] = TheVariable.AreaID
                }
            };

            var resultPost = Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint,
                                                              (Session as BasePLCCommunicationSession)?.
                                                                                MakeContentWithValue(
                                                                                JsonHttpContentMaker.RootName.extractsubfields.
                                                                                ToString(), ExtractArgs)
                                                            , token);
            if (resultPost == null) throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage);
            using var response = await resultPost;

            var GotResponseSymbolsOrError =
              await response.Content.ReadFromJsonAsync<CallResult>(token);
            // A missing result string also lands here, because the null-conditional StartsWith
            // yields null and null != false is true.
            if (GotResponseSymbolsOrError?.result?.result == ErrorReturnNoSymbols ||
                GotResponseSymbolsOrError?.result?.result?.
                 StartsWith("Can't get values of variables error:") != false)
                throw new ServiceUnavailableException();

            // Unlike GetVariables, any other reply text is rejected, and that text becomes the
            // exception message.
            if (GotResponseSymbolsOrError?.result?.result != "Success")
                throw new InvalidTranslationException(GotResponseSymbolsOrError?.result?.result ?? UnknownError);

            // This reply uses a single binary field rather than binary_0/binary_1; a missing field
            // decodes to an empty array.
            var SubBlob = Convert.FromBase64String(GotResponseSymbolsOrError?.result?.
                                                           binary ?? string.Empty);
            return CastleEvdeviaToVariblesAndFields.
                   BlobToSubFields(ref m_allVars, TheVariable.AreaID, this, TheVariable, SubBlob, token);

        }
        catch (Exception ex)
        {
            // Caller cancellation is rethrown first; timeouts and connection errors then become
            // CommunicationTimeoutException, and everything else is rethrown as is.
            token.ThrowIfCancellationRequested();
            if (ex is TaskCanceledException || (ex is HttpRequestException req &&
                                                req.HttpRequestError == HttpRequestError.ConnectionError))
                throw new CommunicationTimeoutException();
            throw;
        }
    }
}
