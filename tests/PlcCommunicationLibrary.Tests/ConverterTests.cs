/*
 * Tests of the converter that turns the byte blobs of the symbol protocol into variables,
 * subfields and values. Static helpers build symbol records and value records byte by byte.
 * UserRoots decodes a fixed set of five user-area roots that most tests start from. Every decode
 * gets allVars by ref, and the tests check what the converter adds to that list. The last test
 * feeds it unknown ids, wrong lengths and truncated blobs.
 */
using System.Net;
using System.Text;
using PlcCommunicationLibrary.Domain;
using PlcCommunicationLibrary.Domain.Convertors;
using PlcCommunicationLibrary.Domain.ServiceSymbols;
using PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;
using PlcCommunicationLibrary.Public.ServiceSymbols;
using Xunit;

namespace PlcCommunicationLibrary.Tests;

/// <summary>
/// The blob layouts of PROTOCOL.md, decoded by the converter that BaseSymbolRoot calls.
/// </summary>
public class ConverterTests
{
    /// <summary>
    /// The session is only constructed here; no test in this class logs in through it or calls the
    /// controller.
    /// </summary>
    readonly BaseSymbolRoot remote = new(new BasePLCCommunicationSession(IPAddress.Loopback, 8383, TimeSpan.FromSeconds(1)));
    /// <summary>
    /// The converter appends decoded variables to this list. xUnit builds a fresh test-class
    /// instance per test, so each test starts with an empty list.
    /// </summary>
    List<SymbolVariable> allVars = [];

    /// <summary>
    /// One symbol record is laid out as u64 id or position, u64 type id (fixed at 7 here), u64
    /// size, u64 field count, then a kind byte, an encoding byte, and a u16-prefixed name and type
    /// name. For example, "Counter"/"INT" takes 32 + 2 + (2 + 7) + (2 + 3) = 48 bytes.
    /// </summary>
    static byte[] Symbol(ulong idOrPosition, ulong size, ulong nFields, TypeKind kind, string name, string typeName, byte encoding = 1)
    {
        var nameBytes = Encoding.UTF8.GetBytes(name);
        var typeBytes = Encoding.UTF8.GetBytes(typeName);
        return [.. BitConverter.GetBytes(idOrPosition), .. BitConverter.GetBytes(7UL), .. BitConverter.GetBytes(size),
                .. BitConverter.GetBytes(nFields), (byte)kind, encoding,
                .. BitConverter.GetBytes((ushort)nameBytes.Length), .. nameBytes,
                .. BitConverter.GetBytes((ushort)typeBytes.Length), .. typeBytes];
    }

    /// <summary>
    /// One value record is u64 id, u64 position, u32 length, then the value bytes. For example, a
    /// short value gives 8 + 8 + 4 + 2 = 22 bytes.
    /// </summary>
    static byte[] Value(ulong id, ulong position, byte[] bytes)
        => [.. BitConverter.GetBytes(id), .. BitConverter.GetBytes(position), .. BitConverter.GetBytes((uint)bytes.Length), .. bytes];

    /// <summary>
    /// Decodes five roots into the output area. Motor declares 2 fields, but its field records are
    /// not in this blob; they are decoded separately through BlobToSubFields.
    /// </summary>
    List<SymbolVariable> UserRoots() =>
        CastleEvdeviaToVariblesAndFields.BlobToVariables(ref allVars, (byte)SymbolArea.AreaOutput, remote,
            [.. Symbol(11, 2, 0, TypeKind.SINTEGER, "Counter", "INT"), .. Symbol(12, 4, 0, TypeKind.FLOAT, "Speed", "REAL"),
             .. Symbol(13, 1, 0, TypeKind.BOOL, "Flag", "BOOL"), .. Symbol(14, 16, 0, TypeKind.STRING, "Text", "STRING(16)"),
             .. Symbol(15, 6, 2, TypeKind.OPAQUE, "Motor", "MOTOR_T")], default).Cast<SymbolVariable>().ToList();

    [Fact]
    public void VariableBlobsOfBothAreasDecodeToRootsAndAreKept()
    {
        // As the assertions below show, the input area decodes to SystemArea and the output area
        // to UserArea. Roots get position 0 and no owner.
        var system = CastleEvdeviaToVariblesAndFields.BlobToVariables(ref allVars, (byte)SymbolArea.AreaInput, remote,
            Symbol(1, 4, 0, TypeKind.UINTEGER, "PLC~Cycle", "UDINT"), default).Cast<SymbolVariable>().Single();
        var user = UserRoots();

        Assert.Equal(("PLC~Cycle", "UDINT", TypeKind.UINTEGER, 4UL, 1UL, AreaKind.SystemArea), (system.Name, system.TypeName, system.Kind, system.TypeLength, system.Id, system.Area));
        Assert.Equal(["Counter", "Speed", "Flag", "Text", "Motor"], user.Select(x => x.Name));
        Assert.Equal(["INT", "REAL", "BOOL", "STRING(16)", "MOTOR_T"], user.Select(x => x.TypeName));
        Assert.Equal([TypeKind.SINTEGER, TypeKind.FLOAT, TypeKind.BOOL, TypeKind.STRING, TypeKind.OPAQUE], user.Select(x => x.Kind));
        Assert.Equal([2UL, 4UL, 1UL, 16UL, 6UL], user.Select(x => x.TypeLength));
        Assert.Equal([11UL, 12UL, 13UL, 14UL, 15UL], user.Select(x => x.Id));
        Assert.All(user, x => Assert.Equal((AreaKind.UserArea, 0UL, (SymbolVariable?)null), (x.Area, x.Position, x.Owner)));
        Assert.True(user[4].HasFields);
        // The count of 6 is 1 system root plus 5 user roots. Decoding the same user blob again
        // leaves it at 6, so ids already in the list are not added a second time.
        Assert.Equal(6, allVars.Count);

        UserRoots();
        Assert.Equal(6, allVars.Count);
    }

    [Fact]
    public void SubFieldBlobDecodesToChildrenOfTheOwner()
    {
        var motor = UserRoots()[4];
        // Subfields take their Position from the record's first u64 (1 and 2). They inherit the
        // owner's Id 15 and area, and they are added to allVars.
        var fields = CastleEvdeviaToVariblesAndFields.BlobToSubFields(ref allVars, motor.AreaID, remote, motor,
            [.. Symbol(1, 4, 0, TypeKind.FLOAT, "Rpm", "REAL"), .. Symbol(2, 2, 0, TypeKind.UINTEGER, "Mode", "UINT")], default)
            .Cast<SymbolVariable>().ToList();

        Assert.Equal([("Rpm", "REAL", TypeKind.FLOAT, 4UL, 1UL), ("Mode", "UINT", TypeKind.UINTEGER, 2UL, 2UL)],
                     fields.Select(x => (x.Name, x.TypeName, x.Kind, x.TypeLength, x.Position)));
        Assert.All(fields, x => Assert.Equal((15UL, motor, AreaKind.UserArea), (x.Id, x.Owner, x.Area)));
        Assert.Contains(fields[1], allVars);
    }

    [Fact]
    public void StringVariablesTakeTheCodePageOfTheirEncoding()
    {
        // Registering CodePagesEncodingProvider is required on .NET Core and later before code
        // pages such as 950, 936, 20423 and 20424 are available through Encoding.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        var texts = CastleEvdeviaToVariblesAndFields.BlobToVariables(ref allVars, (byte)SymbolArea.AreaOutput, remote,
            [.. Symbol(21, 8, 0, TypeKind.STRING, "Big5", "STRING", 100), .. Symbol(22, 8, 0, TypeKind.STRING, "Gb", "STRING", 103),
             .. Symbol(23, 8, 0, TypeKind.STRING, "Greek", "STRING", 60), .. Symbol(24, 8, 0, TypeKind.STRING, "Hebrew", "STRING", 61)], default);

        // These are the code pages the converter chose for the four encoding bytes passed in the
        // records above.
        Assert.Equal([950, 936, 20423, 20424], texts.Cast<SymbolVariable>().Select(x => x.StringEncoding!.CodePage));
    }

    [Fact]
    public async Task ValueBlobGivesValuesThatPrintTheirType()
    {
        var roots = UserRoots();
        // Motor gets no value record, so only the first four roots come back, in blob order.
        // StringToBlob fills the whole 16-byte Text variable, and ToString keeps the trailing
        // NULs, which is why "hello" is padded with '\0' to 16.
        byte[] blob = [.. Value(11, 0, BitConverter.GetBytes((short)-42)), .. Value(12, 0, BitConverter.GetBytes(2.5f)),
                       .. Value(13, 0, [1]), .. Value(14, 0, roots[3].StringToBlob("hello"))];

        var values = (await CastleEvdeviaToVariblesAndFields.BlobToValues(allVars, roots, blob, default)).ToList();

        Assert.Equal(roots.Take(4), values.Select(x => x.Variable));
        Assert.Equal(["-42", "2.5", "true", "hello".PadRight(16, '\0')], values.Select(x => x.ToString()));
    }

    [Fact]
    public async Task BadValueBlobsThrowInvalidTranslation()
    {
        var roots = UserRoots();
        byte[] good = Value(11, 0, BitConverter.GetBytes((short)1));

        // Each blob is rejected: id 99 is not a known variable; 4 bytes are given for the 2-byte
        // Counter; the record is cut by one byte; the roots list is empty, so id 11 is unknown.
        // The last case drops the type name "B" and one byte of its length prefix from a symbol
        // record.
        await Assert.ThrowsAsync<InvalidTranslationException>(() => CastleEvdeviaToVariblesAndFields.BlobToValues(allVars, roots, Value(99, 0, [1, 2]), default));
        await Assert.ThrowsAsync<InvalidTranslationException>(() => CastleEvdeviaToVariblesAndFields.BlobToValues(allVars, roots, Value(11, 0, [1, 2, 3, 4]), default));
        await Assert.ThrowsAsync<InvalidTranslationException>(() => CastleEvdeviaToVariblesAndFields.BlobToValues(allVars, roots, good[..^1], default));
        await Assert.ThrowsAsync<InvalidTranslationException>(() => CastleEvdeviaToVariblesAndFields.BlobToValues(allVars, [], good, default));
        Assert.Throws<InvalidTranslationException>(() => CastleEvdeviaToVariblesAndFields.BlobToVariables(ref allVars, 1, remote, Symbol(1, 2, 0, TypeKind.BOOL, "A", "B")[..^2], default));
    }
}
