/*
 * Reads current values, or the server's force list, for a set of variables; ReadValues is the
 * plain entry point and ReadValuesOrForced does the work. For a normal read it walks readList
 * once, packing each variable's Id and Position bytes into one of two per-area buffers until a
 * size estimate is exceeded. It base64-encodes those buffers into the request arguments, posts
 * readvalues, and appends the values that BlobToValues decodes from the binary_0 and binary_1
 * reply blobs. This repeats until every variable has been sent. A forced read posts once with
 * askForced true and no buffers. Decoding relies on m_allVars as filled by earlier GetVariables or
 * ExtractFieldsInformation calls.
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
    public async Task<IEnumerable<VariableValue>> ReadValues(IEnumerable<IVariable> readList,
                                                             CancellationToken token = default)
    {
        return await ReadValuesOrForced(readList, false, token);
    }
    /// <summary>
    /// For normal reads, variables are packed in readList order into as many requests as needed to
    /// keep each area's estimate within ReadBufferSize (a variable larger than that is sent alone);
    /// a forced read sends one request with no variable list.
    /// </summary>
    internal async Task<IEnumerable<VariableValue>> ReadValuesOrForced(IEnumerable<IVariable> readList,
                                                                       bool askForced,
                                                                       CancellationToken token = default)
    {
        if (string.IsNullOrEmpty(Session?.ServerConnectionPoint) || Session?.TheHttpClient == null ||
                                   Session?.SessionId == 0)
            throw new WrongSessionException();

        // Starts empty so each request's decoded values can be appended with Concat; stays empty
        // if no reply carries a blob.
        IEnumerable<VariableValue> result = [];
        if (!askForced)
        {
            // Index into readList of the next variable still to be sent; it survives across
            // requests so each post resumes where the last one stopped.
            int currentVarPosition = 0;
            int lengthForRead0 = 8;
            int lengthForRead1 = 8;
            List<byte> blobIdAndPosArrayArea0 = [];
            List<byte> blobIdAndPosArrayArea1 = [];
            do
            {
                // Rebuilt for every request so buffer keys from the previous chunk do not carry
                // over.
                var ReadArgs = new System.Text.Json.Nodes.JsonObject
                {
                    [JsonHttpContentMaker.RootName.args.ToString()] = new System.Text.Json.Nodes.JsonObject
                    {
                        ["sessionID"] = Session?.SessionId,
                        ["askForced"] = askForced
                    }
                };
                // Each estimate restarts at 8 bytes per request, before any variable is counted.
                lengthForRead0 = 8;
                lengthForRead1 = 8;
                blobIdAndPosArrayArea0.Clear();
                blobIdAndPosArrayArea1.Clear();
                // An empty readList returns an empty result at once without posting anything.
                if (readList.Any())
                {
                    do
                    {
                        // Any element that is not a SymbolVariable throws
                        // InvalidTranslationException; this happens outside the try, so it is not
                        // remapped.
                        var x = readList.ElementAt(currentVarPosition) as SymbolVariable ??
                            throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage);
                        var varId = BitConverter.GetBytes(x.Id);
                        var varpos = BitConverter.GetBytes(x.Position);
                        // Only AreaInput goes to buffer[0]; every other AreaID is packed into
                        // buffer[1].
                        if (x.AreaID == (byte)SymbolArea.AreaInput)
                        {
                            // The estimate adds the key bytes plus the variable's TypeLength; for
                            // example, at 2040 an input variable adding 16 gives 2056 > 2048, so
                            // if buffer[0] already holds an entry the chunk ends and that variable
                            // starts the next request.
                            lengthForRead0 += varId.Length + varpos.Length + (int)x.TypeLength;
                            // Breaking before currentVarPosition is advanced leaves this variable
                            // for the next request; one that alone exceeds the estimate goes on
                            // its own.
                            if (lengthForRead0 > ReadBufferSize && blobIdAndPosArrayArea0.Count > 0) break;
                            blobIdAndPosArrayArea0.AddRange(varId.Concat(varpos));
                        }
                        else
                        {
                            lengthForRead1 += varId.Length + varpos.Length + (int)x.TypeLength;
                            // A break on either area ends the whole chunk, even if the other area
                            // still has room.
                            if (lengthForRead1 > ReadBufferSize && blobIdAndPosArrayArea1.Count > 0) break;
                            blobIdAndPosArrayArea1.AddRange(varId.Concat(varpos));
                        }
                        // A break needs that area's buffer to already hold an entry from this
                        // request, so each request consumes at least one variable and the outer
                        // loop ends.
                        currentVarPosition++;
                    }
                    while (currentVarPosition < readList.Count());
                }
                else return Array.Empty<VariableValue>();
                // Count * 8 leaves room for base64 in place: 16 packed bytes become 24 characters
                // inside a 128-byte buffer.
                byte[] BufferForId = new byte[blobIdAndPosArrayArea0.Count() * 8];
                byte[] BufferForIdF = new byte[blobIdAndPosArrayArea1.Count() * 8];
                int bufferLength = blobIdAndPosArrayArea0.Count();
                if (bufferLength > 0)
                {
                    blobIdAndPosArrayArea0.ToArray().CopyTo(BufferForId, 0);
                    // Reads the first bufferLength raw bytes and overwrites the buffer with the
                    // encoded text; written is the encoded length used to cut the string.
                    Base64.EncodeToUtf8InPlace(BufferForId.AsSpan(), bufferLength, out int written);
                    // Keys are added only for non-empty areas, so a chunk holding only non-input
                    // variables has no buffer[0] field.
                    ReadArgs[JsonHttpContentMaker.RootName.args.ToString()]["buffer[0]"] =
                        System.Text.Encoding.UTF8.GetString(BufferForId, 0, written);
                }
                bufferLength = blobIdAndPosArrayArea1.Count();
                if (bufferLength > 0)
                {
                    blobIdAndPosArrayArea1.ToArray().CopyTo(BufferForIdF, 0);
                    Base64.EncodeToUtf8InPlace(BufferForIdF.AsSpan(), bufferLength, out int written);
                    ReadArgs[JsonHttpContentMaker.RootName.args.ToString()]["buffer[1]"] =
                        System.Text.Encoding.UTF8.GetString(BufferForIdF, 0, written);
                }
                // Each request has its own try, so a failure on a later chunk propagates and the
                // values already decoded from earlier chunks are not returned.
                try
                {

                    var resultPost = Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint,
                                                                      (Session as BasePLCCommunicationSession)?.
                                                                                MakeContentWithValue(
                                                                                JsonHttpContentMaker.RootName.readvalues.
                                                                                ToString(), ReadArgs)
                                                                    , token);
                    if (resultPost == null) throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage);
                    using var response = await resultPost;

                    var GotResponseSymbolsOrError =
                     await response.Content.ReadFromJsonAsync<CallResult>(token);
                    if (GotResponseSymbolsOrError?.result?.result == ErrorReturnNoSymbols ||
                        GotResponseSymbolsOrError?.result?.result?.
                         StartsWith("Can't get values of variables error:") != false)
                        throw new ServiceUnavailableException();

                    // Every blob is decoded against the whole readList and m_allVars, not only the
                    // variables of this chunk.
                    byte[] bufferToConvertNonOptimized = Convert.FromBase64String(GotResponseSymbolsOrError?.result?.
                                                                   binary_0 ?? string.Empty);
                    if (bufferToConvertNonOptimized.Length > 0)
                    {
                        var OldResult = result ?? [];
                        result = OldResult.Concat(await CastleEvdeviaToVariblesAndFields.
                                BlobToValues(m_allVars, readList, bufferToConvertNonOptimized, token));
                    }
                    // binary_1 is decoded after binary_0, so within each chunk its values follow
                    // those of binary_0 in the result.
                    bufferToConvertNonOptimized = Convert.FromBase64String(GotResponseSymbolsOrError?.result?.
                                                                   binary_1 ?? string.Empty);
                    if (bufferToConvertNonOptimized.Length > 0)
                    {
                        var OldResult = result ?? [];
                        result = OldResult.Concat(await CastleEvdeviaToVariblesAndFields.
                                BlobToValues(m_allVars, readList, bufferToConvertNonOptimized, token));
                    }
                }
                catch (Exception ex)
                {
                    token.ThrowIfCancellationRequested();
                    if (ex is TaskCanceledException || (ex is HttpRequestException req &&
                                                        req.HttpRequestError == HttpRequestError.ConnectionError))
                        throw new CommunicationTimeoutException();
                    throw;
                }

            } while (currentVarPosition < readList.Count());
        }
        else
        {
            try
            {

                // No variable buffers are sent here, so the server decides which entries come
                // back; readList is used only to decode them.
                var ReadArgs = new System.Text.Json.Nodes.JsonObject
                {
                    [JsonHttpContentMaker.RootName.args.ToString()] = new System.Text.Json.Nodes.JsonObject
                    {
                        ["sessionID"] = Session?.SessionId,
                        ["askForced"] = askForced
                    }
                };
                var resultPost = Session?.TheHttpClient?.PostAsync(Session?.ServerConnectionPoint,
                                                                      (Session as BasePLCCommunicationSession)?.
                                                                                MakeContentWithValue(
                                                                                JsonHttpContentMaker.RootName.readvalues.
                                                                                ToString(), ReadArgs)
                                                                    , token);
                if (resultPost == null) throw new InvalidTranslationException(Strings.PLCCommGotEmptySymbolsMessage);
                using var response = await resultPost;

                var GotResponseSymbolsOrError =
                 await response.Content.ReadFromJsonAsync<CallResult>(token);
                if (GotResponseSymbolsOrError?.result?.result == ErrorReturnNoSymbols ||
                    GotResponseSymbolsOrError?.result?.result?.
                     StartsWith("Can't get values of variables error:") != false)
                    throw new ServiceUnavailableException();

                byte[] bufferToConvertNonOptimized = Convert.FromBase64String(GotResponseSymbolsOrError?.result?.
                                                               binary_0 ?? string.Empty);
                // Here binary_0 replaces the empty initial result instead of being appended to it.
                if (bufferToConvertNonOptimized.Length > 0)
                {
                    result = await CastleEvdeviaToVariblesAndFields.
                      BlobToValues(m_allVars, readList, bufferToConvertNonOptimized, token);
                }
                var bufferToConvertArea1 = Convert.FromBase64String(GotResponseSymbolsOrError?.result?.
                                                               binary_1 ?? string.Empty);
                if (bufferToConvertArea1.Length > 0)
                {
                    if (result == null)
                    {
                        result = await CastleEvdeviaToVariblesAndFields.
                            BlobToValues(m_allVars, readList, bufferToConvertArea1, token);
                    }
                    else
                    {
                        result = result.Concat(await CastleEvdeviaToVariblesAndFields.
                             BlobToValues(m_allVars, readList, bufferToConvertArea1, token));
                    }
                }
            }
            catch (Exception ex)
            {
                token.ThrowIfCancellationRequested();
                if (ex is TaskCanceledException || (ex is HttpRequestException req &&
                                                    req.HttpRequestError == HttpRequestError.ConnectionError))
                    throw new CommunicationTimeoutException();
                throw;
            }

        }
        // Keeps the return value non-null for callers.
        return result ?? [];
    }
}
