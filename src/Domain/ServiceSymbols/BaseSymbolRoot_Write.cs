/*
 * Writes values, or sets the force list, through a single writevalues request that is never split
 * into chunks. WriteOrForceValues groups the values by area 0 and 1, packs each group as all
 * Id/Position pairs followed by all value buffers in the same order, and base64-encodes that into
 * buffer[n] with a matching askCount[n]. It then posts once with the askForced flag. WriteValue,
 * WriteValues and SetForceList are thin wrappers that choose the flag, and GetForceList forwards
 * to the forced read.
 */
using PlcCommunicationLibrary.Domain.Convertors;
using PlcCommunicationLibrary.Domain.Helpers;
using PlcCommunicationLibrary.Properties;
using PlcCommunicationLibrary.Public.Exceptions;
using PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;
using PlcCommunicationLibrary.Public.ServiceSymbols;
using System.Buffers.Text;
using System.Net.Http.Json;
namespace PlcCommunicationLibrary.Domain.ServiceSymbols;

internal sealed partial class BaseSymbolRoot
{
    public async Task WriteValues(IEnumerable<VariableValue> newValues, CancellationToken token = default)
    {
        await WriteOrForceValues(newValues, false, token);
    }
    internal async Task WriteOrForceValues(IEnumerable<VariableValue> newValues,
                                           bool isForcing,
                                           CancellationToken token = default)
    {
        // Arguments are built before the session is checked, so a value with a null Buffer fails
        // with InvalidTranslationException before WrongSessionException can be thrown.
        var WriteArgs = new System.Text.Json.Nodes.JsonObject
        {
            [JsonHttpContentMaker.RootName.args.ToString()] = new System.Text.Json.Nodes.JsonObject
            {
                ["sessionID"] = Session?.SessionId,
                ["askForced"] = isForcing
            }
        };
        for (int AreaID = 0; AreaID < MaximumAreasCount; AreaID++)
        {
            // Values whose Variable is not a SymbolVariable, or whose AreaID is not 0 or 1, match
            // no area and are left out of the request without error.
            var BufferOfIDPLUSpositions =
            newValues.Where(x => (x.Variable as SymbolVariable)?.AreaID == AreaID).SelectMany(x =>
            {
                var varId = BitConverter.GetBytes((x.Variable as SymbolVariable ??
                            throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage)).Id);
                var varpos = BitConverter.GetBytes((x.Variable as SymbolVariable ??
                            throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage)).Position);
                return varId.Concat(varpos);
            });
            if (BufferOfIDPLUSpositions.Any())
            {
                // All Id/Position pairs come first, then all value buffers in the same order; a
                // null Buffer throws only when this lazy sequence is enumerated.
                var BufferOfIDPLUSpositionsPLUSBufferToWrite =
                    BufferOfIDPLUSpositions.Concat(newValues.Where(x => (x.Variable as SymbolVariable)?.AreaID ==
                                                    AreaID).SelectMany(x =>
                                                    x.Buffer?.
                                                    AsEnumerable() ?? throw new
                                                    InvalidTranslationException
                                                        (Strings.PlcCommUnexpectedNullValueOfVariable)));

                // The lazy query runs again for each Count and for ToArray; Count * 8 leaves room
                // for base64 in place, e.g. 20 bytes become 28 characters in a 160-byte buffer.
                byte[] Buffer = new byte[BufferOfIDPLUSpositionsPLUSBufferToWrite.Count() * 8];
                int bufferLength = BufferOfIDPLUSpositionsPLUSBufferToWrite.Count();
                BufferOfIDPLUSpositionsPLUSBufferToWrite.ToArray().CopyTo(Buffer, 0);
                Base64.EncodeToUtf8InPlace(Buffer.AsSpan(), bufferLength, out int written);
                var bufferArgName = string.Format("buffer[{0}]", AreaID);
                var askCountInsideArgs = string.Format("askCount[{0}]", AreaID);
                WriteArgs[JsonHttpContentMaker.RootName.args.ToString()][bufferArgName] =
                    System.Text.Encoding.UTF8.GetString(Buffer, 0, written);
                // The count is the number of Id/Position pairs in this area's buffer.
                WriteArgs[JsonHttpContentMaker.RootName.args.ToString()][askCountInsideArgs] =
              newValues.Count(x => (x.Variable as SymbolVariable)?.AreaID == AreaID);
            }
        }
        // With no matching values no buffer keys are added, and the request is still posted
        // carrying only sessionID and askForced.
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient == null ||
                                    Session?.SessionId == 0)
            throw new WrongSessionException();
        try
        {

            var resultPost = Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint,
                                                              (Session as BasePLCCommunicationSession)?.
                                                                                MakeContentWithValue(
                                                                                JsonHttpContentMaker.RootName.writevalues.
                                                                                ToString(), WriteArgs)
                                                            , token);
            if (resultPost == null) throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage);
            using var response = await resultPost;

            var GotResponseSymbolsOrError = await response.Content.ReadFromJsonAsync<CallResult>(token);
            // Only the error texts are checked; unlike ExtractFieldsInformation, no exact
            // "Success" reply is required.
            if (GotResponseSymbolsOrError?.result?.result == ErrorReturnNoSymbols ||
                GotResponseSymbolsOrError?.result?.result?.
                 StartsWith("Can't get values of variables error:") != false)
                throw new ServiceUnavailableException();
        }
        catch (Exception ex)
        {
            token.ThrowIfCancellationRequested();
            // Same mapping as the other requests, written as a pattern match.
            if (ex is TaskCanceledException or
                      (HttpRequestException { HttpRequestError: HttpRequestError.ConnectionError }))
                throw new CommunicationTimeoutException();
            throw;
        }
    }
    public async Task WriteValue(VariableValue newValue, CancellationToken token = default)
    {
        // A single value goes through the same path as a list of one.
        await WriteValues([newValue], token);
    }
    public async Task SetForceList(IEnumerable<VariableValue> ForcingValues, CancellationToken token = default)
    {
        // Forcing uses the write path with askForced set to true.
        await WriteOrForceValues(ForcingValues, true, token);
    }
    public async Task<IEnumerable<VariableValue>> GetForceList(
        IEnumerable<IVariable> AllRootVars, CancellationToken token = default)
    {
        // These variables are not sent; they are used only to decode the force list the server
        // returns.
        return await ReadValuesOrForced(AllRootVars, true, token);
    }
}
