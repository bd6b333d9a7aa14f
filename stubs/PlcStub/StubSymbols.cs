// The symbol table of the PLC stand-in's loaded program (a plain stand-in, not a controller):
// variables of the system area (binary_0) and the user area (binary_1), values kept as bytes.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace PlcStub;

public sealed class StubSymbols
{
    // Kinds and string encoding as the wire carries them (TypeKind, RTTI_STRING_ENCODING index).
    const byte Opaque = 0, Bool = 1, UInteger = 2, SInteger = 3, Float = 4, Text = 5, Utf8 = 1;

    public sealed class Symbol(ulong idOrPosition, string name, string typeName, byte kind, ulong size, byte[]? value, params Symbol[] fields)
    {
        public ulong IdOrPosition { get; } = idOrPosition;
        public string Name { get; } = name;
        public string TypeName { get; } = typeName;
        public byte Kind { get; } = kind;
        public ulong Size { get; } = size;
        public IReadOnlyList<Symbol> Fields { get; } = fields;
        byte[] bytes = value ?? [];

        /// <summary>A structure's value is its fields' values one after another.</summary>
        public byte[] Value
        {
            get => Fields.Count == 0 ? bytes : [.. Fields.SelectMany(x => x.Value)];
            set
            {
                if ((ulong)value.Length != Size)
                    throw new ArgumentException($"{Name} takes {Size} bytes");
                if (Fields.Count == 0)
                    bytes = value;
                int offset = 0;
                foreach (var part in Fields)
                {
                    part.Value = value[offset..(offset + (int)part.Size)];
                    offset += (int)part.Size;
                }
            }
        }

        public string Format() => Kind switch
        {
            Bool => Value[0] == 0 ? "false" : "true",
            SInteger => Size == 2 ? BitConverter.ToInt16(Value).ToString() : BitConverter.ToInt32(Value).ToString(),
            UInteger => Size == 2 ? BitConverter.ToUInt16(Value).ToString() : BitConverter.ToUInt32(Value).ToString(),
            Float => BitConverter.ToSingle(Value).ToString(CultureInfo.InvariantCulture),
            Text => Encoding.UTF8.GetString(Value).TrimEnd('\0'),
            _ => ""
        };

        public IEnumerable<Symbol> Tree() => Fields.SelectMany(x => x.Tree()).Prepend(this);
    }

    static byte[] Utf8Text(string text, int size) => [.. Encoding.UTF8.GetBytes(text), .. new byte[size - Encoding.UTF8.GetByteCount(text)]];

    /// <summary>Roots of area 0 (system) and area 1 (user); ids are unique across both.</summary>
    public IReadOnlyList<Symbol>[] Areas { get; } =
    [
        [new Symbol(1, "PLC~Cycle", "UDINT", UInteger, 4, BitConverter.GetBytes(10u))],
        [
            new Symbol(2, "Counter", "INT", SInteger, 2, BitConverter.GetBytes((short)42)),
            new Symbol(3, "Speed", "REAL", Float, 4, BitConverter.GetBytes(1.5f)),
            new Symbol(4, "Flag", "BOOL", Bool, 1, [1]),
            new Symbol(5, "Text", "STRING(16)", Text, 16, Utf8Text("hello", 16)),
            new Symbol(6, "Motor", "MOTOR_T", Opaque, 6, null,
                       new Symbol(1, "Rpm", "REAL", Float, 4, BitConverter.GetBytes(1500f)),
                       new Symbol(2, "Mode", "UINT", UInteger, 2, BitConverter.GetBytes((ushort)3))),
            new Symbol(7, "Log", "STRING(4096)", Text, 4096, Utf8Text("started", 4096))
        ]
    ];

    /// <summary>Forced values by (Id, Position), kept apart from the values.</summary>
    readonly Dictionary<(ulong Id, ulong Position), byte[]> forced = [];

    public Symbol? Root(string name) => Areas[1].Concat(Areas[0]).FirstOrDefault(x => x.Name == name);

    /// <summary>The root with that Id, or the node with that Position in its tree; and its area.</summary>
    (Symbol Node, int Area)? Find(ulong id, ulong position)
    {
        for (int area = 0; area < Areas.Length; area++)
            if (Areas[area].FirstOrDefault(x => x.IdOrPosition == id) is { } root)
                return position == 0 ? (root, area)
                     : root.Tree().Skip(1).FirstOrDefault(x => x.IdOrPosition == position) is { } node ? (node, area) : null;
        return null;
    }

    public JsonObject Answer(string method, JsonObject args)
    {
        try
        {
            return method switch
            {
                "getvariables" => PlcStubServer.Status("Success", new JsonObject
                {
                    ["binary_0"] = Convert.ToBase64String(List(Areas[0])),
                    ["binary_1"] = Convert.ToBase64String(List(Areas[1]))
                }),
                "extractsubfields" => PlcStubServer.Status("Success", new JsonObject
                {
                    ["binary"] = Convert.ToBase64String(List(Node((ulong?)args["Id"] ?? 0, (ulong?)args["Position"] ?? 0).Node.Fields))
                }),
                "readvalues" => Read(args),
                _ => Write(args)
            };
        }
        catch (Exception error) when (error is ArgumentException or FormatException or KeyNotFoundException)
        {
            return PlcStubServer.Status($"Can't get values of variables error: {error.Message}");
        }
    }

    (Symbol Node, int Area) Node(ulong id, ulong position)
        => Find(id, position) ?? throw new KeyNotFoundException($"no variable {id}/{position}");

    /// <summary>Records: u64 IdOrPosition, u64 IdOfType, u64 Size, u64 NFields, u8 Kind, u8 StrEncoding, u16 + name, u16 + type name.</summary>
    static byte[] List(IEnumerable<Symbol> symbols)
    {
        var blob = new List<byte>();
        foreach (var symbol in symbols)
        {
            var name = Encoding.UTF8.GetBytes(symbol.Name);
            var typeName = Encoding.UTF8.GetBytes(symbol.TypeName);
            blob.AddRange([.. BitConverter.GetBytes(symbol.IdOrPosition), .. BitConverter.GetBytes((ulong)symbol.Kind),
                           .. BitConverter.GetBytes(symbol.Size), .. BitConverter.GetBytes((ulong)symbol.Fields.Count), symbol.Kind, Utf8,
                           .. BitConverter.GetBytes((ushort)name.Length), .. name, .. BitConverter.GetBytes((ushort)typeName.Length), .. typeName]);
        }
        return [.. blob];
    }

    static byte[] ValueRecord(ulong id, ulong position, byte[] value)
        => [.. BitConverter.GetBytes(id), .. BitConverter.GetBytes(position), .. BitConverter.GetBytes((uint)value.Length), .. value];

    static IEnumerable<(ulong Id, ulong Position)> Pairs(byte[] buffer, int count)
        => Enumerable.Range(0, count).Select(i => (BitConverter.ToUInt64(buffer, i * 16), BitConverter.ToUInt64(buffer, i * 16 + 8)));

    /// <summary>
    /// Values of the asked (Id, Position) pairs per area; with askForced and no buffers, the forced
    /// values, each in its variable's area.
    /// </summary>
    JsonObject Read(JsonObject args)
    {
        var reply = new JsonObject();
        for (int area = 0; area < Areas.Length; area++)
        {
            IEnumerable<byte[]> records;
            if ((bool?)args["askForced"] == true)
                records = forced.Where(x => Node(x.Key.Id, x.Key.Position).Area == area).Select(x => ValueRecord(x.Key.Id, x.Key.Position, x.Value));
            else
            {
                var buffer = Convert.FromBase64String((string?)args[$"buffer[{area}]"] ?? "");
                records = Pairs(buffer, buffer.Length / 16).Select(x => ValueRecord(x.Id, x.Position, Node(x.Id, x.Position).Node.Value));
            }
            reply[$"binary_{area}"] = Convert.ToBase64String([.. records.SelectMany(x => x)]);
        }
        return PlcStubServer.Status("Success", reply);
    }

    /// <summary>
    /// buffer[n] holds askCount[n] (Id, Position) pairs, then their values in the same order; with
    /// askForced the given values replace the force list.
    /// </summary>
    JsonObject Write(JsonObject args)
    {
        bool forcing = (bool?)args["askForced"] == true;
        var writes = new List<(ulong Id, ulong Position, Symbol Node, byte[] Value)>();
        for (int area = 0; area < Areas.Length; area++)
        {
            var buffer = Convert.FromBase64String((string?)args[$"buffer[{area}]"] ?? "");
            int count = (int?)args[$"askCount[{area}]"] ?? 0;
            int offset = count * 16;
            foreach (var (id, position) in Pairs(buffer, count))
            {
                var (node, nodeArea) = Node(id, position);
                if (nodeArea != area || offset + (int)node.Size > buffer.Length)
                    throw new ArgumentException($"wrong value of {node.Name}");
                writes.Add((id, position, node, buffer[offset..(offset + (int)node.Size)]));
                offset += (int)node.Size;
            }
        }
        if (forcing)
            forced.Clear();
        foreach (var (id, position, node, value) in writes)
            if (forcing)
                forced[(id, position)] = value;
            else
                node.Value = value;
        return PlcStubServer.Status("Success");
    }
}
