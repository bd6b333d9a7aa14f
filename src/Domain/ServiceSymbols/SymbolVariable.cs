/*
 * Models one variable in a remote symbol tree and converts its values between text and raw bytes.
 * Each SymbolVariable is built from metadata: area, type id, size, field count, kind and string
 * encoding. A root variable is keyed by its own Id. A child has an Owner, shares the owner's Id
 * and is told apart by its Position. Children are fetched lazily from the IBaseSymbolsRoot service
 * by GetChildren and cached, and GetChild searches that tree by Position. BlobToString decodes a
 * value from a byte buffer at a moving offset, while StringToBlob and Parse turn user text back
 * into bytes.
 */
using PlcCommunicationLibrary.Public.Exceptions.SymbolExceptions;
using PlcCommunicationLibrary.Public.ServiceSymbols;
using PlcCommunicationLibrary.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PlcCommunicationLibrary.Domain.ServiceSymbols
{
    /// <summary>
    /// Implements IVariable for variables described by the remote symbol service; instances are
    /// created with their metadata and only the cached child list and the public fields Owner,
    /// AreaID and StringEncoding change later.
    /// </summary>
    internal class SymbolVariable : IVariable
    {
        /// <summary>
        /// Maps each encoding member to the code page number handed to Encoding.GetEncoding in the
        /// constructor. A member missing from this table makes the constructor throw "Unknown
        /// encoding" for a STRING variable. A code page the runtime cannot provide makes
        /// Encoding.GetEncoding throw instead.
        /// </summary>
        private static readonly ReadOnlyDictionary<RTTI_STRING_ENCODING, int> Rtti2CSEncoding = new(new Dictionary<RTTI_STRING_ENCODING, int>
        {
            { RTTI_STRING_ENCODING.RTTI_STRING_ASCII, 20127 },
            { RTTI_STRING_ENCODING.RTTI_STRING_UTF8, 65001 },
            { RTTI_STRING_ENCODING.RTTI_STRING_UTF7, 65000 },
            { RTTI_STRING_ENCODING.RTTI_STRING_UTF16, 1200 },
            { RTTI_STRING_ENCODING.RTTI_STRING_UTF16BE, 1201 },
            { RTTI_STRING_ENCODING.RTTI_STRING_UTF32, 12000 },
            { RTTI_STRING_ENCODING.RTTI_STRING_UTF32BE, 12001 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS874, 874 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS1250, 1250 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS1251, 1251 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS1252, 1252 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS1253, 1253 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS1254, 1254 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS1255, 1255 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS1256, 1256 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS1257, 1257 },
            { RTTI_STRING_ENCODING.RTTI_STRING_WINDOWS1258, 1258 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM037, 37 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM437, 437 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM500, 500 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ASMO708, 708 },
            { RTTI_STRING_ENCODING.RTTI_STRING_DOS720, 720 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM737, 737 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM775, 775 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM850, 850 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM852, 852 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM855, 855 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM857, 857 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM00858, 858 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM860, 860 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM861, 861 },
            { RTTI_STRING_ENCODING.RTTI_STRING_DOS862, 862 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM863, 863 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM864, 864 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM865, 865 },
            { RTTI_STRING_ENCODING.RTTI_STRING_CP866, 866 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM869, 869 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM870, 870 },
            { RTTI_STRING_ENCODING.RTTI_STRING_CP875, 875 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM1026, 1026 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01047, 1047 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01140, 1140 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01141, 1141 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01142, 1142 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01143, 1143 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01144, 1144 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01145, 1145 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01146, 1146 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01147, 1147 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01148, 1148 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM01149, 1149 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM273, 20273 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM277, 20277 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM278, 20278 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM280, 20280 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM284, 20284 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM285, 20285 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM290, 20290 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM297, 20297 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM420, 20420 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM423, 20423 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM424, 20424 },
            { RTTI_STRING_ENCODING.RTTI_STRING_EBCDIC_KOREAN_EXTENDED, 20833 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM_THAI, 20838 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM871, 20871 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM880, 20880 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM905, 20905 },
            { RTTI_STRING_ENCODING.RTTI_STRING_IBM00924, 20924 },
            { RTTI_STRING_ENCODING.RTTI_STRING_CP1025, 21025 },
            { RTTI_STRING_ENCODING.RTTI_STRING_JOHAB, 1361 },
            { RTTI_STRING_ENCODING.RTTI_STRING_MACINTOSH, 10000 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_JAPANESE, 10001 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_CHINESE_TRAD, 10002 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_KOREAN, 10003 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_ARABIC, 10004 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_HEBREW, 10005 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_GREEK, 10006 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_CYRILLIC, 10007 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_CHINESE_SIMP, 10008 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_ROMANIAN, 10010 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_UKRAINIAN, 10017 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_THAI, 10021 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_CE, 10029 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_ICELANDIC, 10079 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_TURKISH, 10081 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_MAC_CROATIAN, 10082 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CHINESE_CNS, 20000 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CP20001, 20001 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CHINESE_ETEN, 20002 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CP20003, 20003 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CP20004, 20004 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CP20005, 20005 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_IA5, 20006 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_IA5_GERMAN, 20106 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_IA5_SWEDISH, 20107 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_IA5_NORWEGIAN, 20108 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CP20261, 20261 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CP20269, 20269 },
            { RTTI_STRING_ENCODING.RTTI_STRING_KOI8_R, 20866 },
            { RTTI_STRING_ENCODING.RTTI_STRING_KOI8_U, 21866 },
            { RTTI_STRING_ENCODING.RTTI_STRING_BIG5, 950 },
            { RTTI_STRING_ENCODING.RTTI_STRING_EUC_CN, 51936 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CP50227, 50227 },
            { RTTI_STRING_ENCODING.RTTI_STRING_GB2312, 936 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CP20936, 20936 },
            { RTTI_STRING_ENCODING.RTTI_STRING_GB_2312_HZ, 52936 },
            { RTTI_STRING_ENCODING.RTTI_STRING_GB_18030, 54936 },
            { RTTI_STRING_ENCODING.RTTI_STRING_KS_C_560_1987, 949 },
            { RTTI_STRING_ENCODING.RTTI_STRING_EUC_KR, 51949 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_CP20949, 20949 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_2022_KR, 50225 },
            { RTTI_STRING_ENCODING.RTTI_STRING_SHIFT_JIS, 932 },
            { RTTI_STRING_ENCODING.RTTI_STRING_EUC_JP_JIS, 20932 },
            { RTTI_STRING_ENCODING.RTTI_STRING_EUC_JP, 51932 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_2022_JP, 50220 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_2022_JP1, 50221 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_2022_JP2, 50222 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_EUROPA, 29001 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_1, 28591 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_2, 28592 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_3, 28593 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_4, 28594 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_5, 28595 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_6, 28596 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_7, 28597 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_8, 28598 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_9, 28599 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_13, 28603 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_15, 28605 },
            { RTTI_STRING_ENCODING.RTTI_STRING_ISO_8859_8_I, 38598 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_DE, 57002 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_BE, 57003 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_TA, 57004 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_TE, 57005 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_AS, 57006 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_OR, 57007 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_KA, 57008 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_MA, 57009 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_GU, 57010 },
            { RTTI_STRING_ENCODING.RTTI_STRING_X_ISCII_PA, 57011 }
        });

        /// <summary>
        /// Members take implicit values 0, 1, 2 and so on in declaration order, and the constructor
        /// casts a raw byte straight to this enum. Inserting or reordering members therefore
        /// changes which code page a given byte selects; new members must go at the end and also be
        /// added to Rtti2CSEncoding.
        /// </summary>
        private enum RTTI_STRING_ENCODING
        {
            RTTI_STRING_ASCII,
            RTTI_STRING_UTF8,
            RTTI_STRING_UTF7,
            RTTI_STRING_UTF16,
            RTTI_STRING_UTF16BE,
            RTTI_STRING_UTF32,
            RTTI_STRING_UTF32BE,
            RTTI_STRING_WINDOWS874,
            RTTI_STRING_WINDOWS1250,
            RTTI_STRING_WINDOWS1251,
            RTTI_STRING_WINDOWS1252,
            RTTI_STRING_WINDOWS1253,
            RTTI_STRING_WINDOWS1254,
            RTTI_STRING_WINDOWS1255,
            RTTI_STRING_WINDOWS1256,
            RTTI_STRING_WINDOWS1257,
            RTTI_STRING_WINDOWS1258,
            RTTI_STRING_IBM037,
            RTTI_STRING_IBM437,
            RTTI_STRING_IBM500,
            RTTI_STRING_ASMO708,
            RTTI_STRING_DOS720,
            RTTI_STRING_IBM737,
            RTTI_STRING_IBM775,
            RTTI_STRING_IBM850,
            RTTI_STRING_IBM852,
            RTTI_STRING_IBM855,
            RTTI_STRING_IBM857,
            RTTI_STRING_IBM00858,
            RTTI_STRING_IBM860,
            RTTI_STRING_IBM861,
            RTTI_STRING_DOS862,
            RTTI_STRING_IBM863,
            RTTI_STRING_IBM864,
            RTTI_STRING_IBM865,
            RTTI_STRING_CP866,
            RTTI_STRING_IBM869,
            RTTI_STRING_IBM870,
            RTTI_STRING_CP875,
            RTTI_STRING_IBM1026,
            RTTI_STRING_IBM01047,
            RTTI_STRING_IBM01140,
            RTTI_STRING_IBM01141,
            RTTI_STRING_IBM01142,
            RTTI_STRING_IBM01143,
            RTTI_STRING_IBM01144,
            RTTI_STRING_IBM01145,
            RTTI_STRING_IBM01146,
            RTTI_STRING_IBM01147,
            RTTI_STRING_IBM01148,
            RTTI_STRING_IBM01149,
            RTTI_STRING_IBM273,
            RTTI_STRING_IBM277,
            RTTI_STRING_IBM278,
            RTTI_STRING_IBM280,
            RTTI_STRING_IBM284,
            RTTI_STRING_IBM285,
            RTTI_STRING_IBM290,
            RTTI_STRING_IBM297,
            RTTI_STRING_IBM420,
            RTTI_STRING_IBM423,
            RTTI_STRING_IBM424,
            RTTI_STRING_EBCDIC_KOREAN_EXTENDED,
            RTTI_STRING_IBM_THAI,
            RTTI_STRING_IBM871,
            RTTI_STRING_IBM880,
            RTTI_STRING_IBM905,
            RTTI_STRING_IBM00924,
            RTTI_STRING_CP1025,
            RTTI_STRING_JOHAB,
            RTTI_STRING_MACINTOSH,
            RTTI_STRING_X_MAC_JAPANESE,
            RTTI_STRING_X_MAC_CHINESE_TRAD,
            RTTI_STRING_X_MAC_KOREAN,
            RTTI_STRING_X_MAC_ARABIC,
            RTTI_STRING_X_MAC_HEBREW,
            RTTI_STRING_X_MAC_GREEK,
            RTTI_STRING_X_MAC_CYRILLIC,
            RTTI_STRING_X_MAC_CHINESE_SIMP,
            RTTI_STRING_X_MAC_ROMANIAN,
            RTTI_STRING_X_MAC_UKRAINIAN,
            RTTI_STRING_X_MAC_THAI,
            RTTI_STRING_X_MAC_CE,
            RTTI_STRING_X_MAC_ICELANDIC,
            RTTI_STRING_X_MAC_TURKISH,
            RTTI_STRING_X_MAC_CROATIAN,
            RTTI_STRING_X_CHINESE_CNS,
            RTTI_STRING_X_CP20001,
            RTTI_STRING_X_CHINESE_ETEN,
            RTTI_STRING_X_CP20003,
            RTTI_STRING_X_CP20004,
            RTTI_STRING_X_CP20005,
            RTTI_STRING_X_IA5,
            RTTI_STRING_X_IA5_GERMAN,
            RTTI_STRING_X_IA5_SWEDISH,
            RTTI_STRING_X_IA5_NORWEGIAN,
            RTTI_STRING_X_CP20261,
            RTTI_STRING_X_CP20269,
            RTTI_STRING_KOI8_R,
            RTTI_STRING_KOI8_U,
            RTTI_STRING_BIG5,
            RTTI_STRING_EUC_CN,
            RTTI_STRING_X_CP50227,
            RTTI_STRING_GB2312,
            RTTI_STRING_X_CP20936,
            RTTI_STRING_GB_2312_HZ,
            RTTI_STRING_GB_18030,
            RTTI_STRING_KS_C_560_1987,
            RTTI_STRING_EUC_KR,
            RTTI_STRING_X_CP20949,
            RTTI_STRING_ISO_2022_KR,
            RTTI_STRING_SHIFT_JIS,
            RTTI_STRING_EUC_JP_JIS,
            RTTI_STRING_EUC_JP,
            RTTI_STRING_ISO_2022_JP,
            RTTI_STRING_ISO_2022_JP1,
            RTTI_STRING_ISO_2022_JP2,
            RTTI_STRING_X_EUROPA,
            RTTI_STRING_ISO_8859_1,
            RTTI_STRING_ISO_8859_2,
            RTTI_STRING_ISO_8859_3,
            RTTI_STRING_ISO_8859_4,
            RTTI_STRING_ISO_8859_5,
            RTTI_STRING_ISO_8859_6,
            RTTI_STRING_ISO_8859_7,
            RTTI_STRING_ISO_8859_8,
            RTTI_STRING_ISO_8859_9,
            RTTI_STRING_ISO_8859_13,
            RTTI_STRING_ISO_8859_15,
            RTTI_STRING_ISO_8859_8_I,
            RTTI_STRING_X_ISCII_DE,
            RTTI_STRING_X_ISCII_BE,
            RTTI_STRING_X_ISCII_TA,
            RTTI_STRING_X_ISCII_TE,
            RTTI_STRING_X_ISCII_AS,
            RTTI_STRING_X_ISCII_OR,
            RTTI_STRING_X_ISCII_KA,
            RTTI_STRING_X_ISCII_MA,
            RTTI_STRING_X_ISCII_GU,
            RTTI_STRING_X_ISCII_PA
        }

        /// <summary>
        /// Raw area number as received; Area exposes it cast to AreaKind without any range check.
        /// </summary>
        internal byte AreaID;
        /// <summary>
        /// Null for a top-level variable; when set, the constructor copies the owner's Id and
        /// treats the position argument as a Position inside the owner.
        /// </summary>
        public SymbolVariable Owner;
        /// <summary>
        /// Set only for STRING variables; stays null for every other kind, so the string branches
        /// of BlobToString and StringToBlob throw if Kind is not STRING.
        /// </summary>
        public Encoding? StringEncoding = null;
        /// <summary>
        /// For a root this is the id passed to the constructor; every descendant carries the same
        /// value, copied from its Owner.
        /// </summary>
        public readonly ulong Id;
        public readonly ulong IdOfType;
        /// <summary>
        /// Offset or index of this field inside its owner as supplied by the service; always 0 for
        /// a root, which matters to GetChild.
        /// </summary>
        public readonly ulong Position;
        /// <summary>
        /// Number of fields reported by the service; only its zero or non-zero state is used,
        /// through HasFields.
        /// </summary>
        private readonly ulong NFields;
        /// <summary>
        /// Cache of the children returned by the remote service; null until the first GetChildren
        /// call on a variable that has fields.
        /// </summary>
        private IEnumerable<IVariable>? SubFields = null;
        /// <summary>
        /// Service that supplies child field descriptions; GetChildren passes this variable to it.
        /// </summary>
        IBaseSymbolsRoot RemoteService { get; init; }
        public string Name { get; init; }
        public string TypeName { get; init; }
        public AreaKind Area => (AreaKind)AreaID;
        public TypeKind Kind { get; init; }
        /// <summary>
        /// False for OPAQUE and TYPE_ERROR kinds, whose values cannot be shown as text; OPAQUE
        /// values render as "????" in BlobToString.
        /// </summary>
        public bool IsValueVisible
        {
            get => Kind != TypeKind.OPAQUE && Kind != TypeKind.TYPE_ERROR;
        }
        /// <summary>
        /// Lets GetChildren return an empty list at once without a remote call when the service
        /// reported no fields.
        /// </summary>
        public bool HasFields { get => NFields != 0; }

        /// <summary>
        /// Throws ArgumentNullException when _RemoteService is null. PostionOrId means Position
        /// when _owner is set and Id when it is null. _Kind and _StrEncoding are raw bytes cast to
        /// enums without checking.
        /// </summary>
        public SymbolVariable(IBaseSymbolsRoot _RemoteService, SymbolVariable _owner, byte _areaID, ulong PostionOrId, ulong _IdOfType, ulong _SizeOfSymbol, ulong _NFields, byte _Kind, byte _StrEncoding, string _Name, string _TypeName)
        {
            ArgumentNullException.ThrowIfNull(_RemoteService, nameof(_RemoteService));

            AreaID = _areaID;
            Owner = _owner;
            RemoteService = _RemoteService;
            NFields = _NFields;
            // A child inherits its owner's Id, so every node of one tree shares a single Id and
            // only Position tells siblings apart. A root gets Position 0.
            if (Owner is not null)
            {
                Name = _Name;
                Id = Owner.Id;
                Position = PostionOrId;
            }
            else
            {
                Name = _Name;
                Id = PostionOrId;
                Position = 0;
            }
            TypeName = _TypeName;
            IdOfType = _IdOfType;
            // Size of the value in bytes; the converters use it to pick 1, 2, 4 or 8 byte numbers
            // and as the fixed buffer length of strings.
            TypeLength = _SizeOfSymbol;
            Kind = (TypeKind)_Kind;

            // Only STRING variables need an Encoding; an unmapped byte here throws during
            // construction, so such a variable can never exist.
            if (Kind == TypeKind.STRING)
            {
                // Select the encoding format
                if (Rtti2CSEncoding.TryGetValue((RTTI_STRING_ENCODING)_StrEncoding, out int encoding))
                    StringEncoding = Encoding.GetEncoding(encoding);
                else
                    throw new Exception("Unknown encoding");
            }
        }

        /// <summary>
        /// Set once in the constructor from the symbol size.
        /// </summary>
        public ulong TypeLength { get; init; }

        /// <summary>
        /// Depth-first search by Position. It checks this node, then all direct children, then
        /// recurses into each child in order, and returns null when nothing matches. Every node in
        /// the tree shares the same Id, so Position is the only key used. Each level it visits may
        /// trigger a remote fetch through GetChildren.
        /// </summary>
        public async Task<IVariable> GetChild(ulong position, CancellationToken token = default)
        {
            // A root's Position is 0, so asking a root for position 0 returns the root itself.
            if (Position == position) return this;

            ReadOnlyCollection<IVariable>? subNodes = await GetChildren(token);
            // Direct children are checked before any recursion, so a match one level down wins
            // over a deeper match with the same Position.
            IVariable? ret = subNodes?.FirstOrDefault(x => (x is SymbolVariable symbol) && (symbol.Position == position));
            if (ret is not null) return ret;
            foreach (IVariable? node in subNodes ?? Enumerable.Empty<IVariable>())
            {
                // Checked once per child, so a cancelled token stops the walk before the next
                // subtree is searched.
                token.ThrowIfCancellationRequested();
                ret = await (node as SymbolVariable)?.GetChild(position, token);
                if (ret is not null)
                    return ret;
            }
            return null;
        }

        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="Exception"></exception>
        /// <exception cref="InvalidTranslationException"></exception>
        public string BlobToString(byte[] BlobWhithValues, ref int ByteOffset)
        {
            // Reads one value of this variable's kind starting at ByteOffset and advances
            // ByteOffset past the bytes used. A caller can therefore decode consecutive values
            // from one buffer by reusing the same offset variable.
            var Blob = BlobWhithValues ?? throw new ArgumentNullException(nameof(BlobWhithValues));

            // OPAQUE returns a placeholder without touching ByteOffset and before the bounds
            // check.
            if (Kind == TypeKind.OPAQUE) return "????";

            // Only checks that at least one byte is left at ByteOffset. Multi-byte reads past the
            // end fail inside BitConverter with its own exception.
            if ((ByteOffset + 1) > BlobWhithValues.Length)
                throw new Exception("Wrong ofset");

            // Any non-zero byte reads as "true"; exactly one byte is consumed.
            if (Kind == TypeKind.BOOL)
                return Blob[ByteOffset++] == 0 ? "false" : "true";

            if (Kind == TypeKind.SINTEGER)
            {
                // The offset is advanced first, so each read starts at ByteOffset minus
                // TypeLength. With ByteOffset 4 and TypeLength 2, the offset becomes 6 and Int16
                // is read from bytes 4 and 5. BitConverter uses the machine's byte order.
                ByteOffset += (int)TypeLength;
                return TypeLength switch
                {
                    1 => ((sbyte)Blob[ByteOffset - (int)TypeLength]).ToString(),
                    2 => BitConverter.ToInt16(Blob, ByteOffset - (int)TypeLength).ToString(),
                    4 => BitConverter.ToInt32(Blob, ByteOffset - (int)TypeLength).ToString(),
                    8 => BitConverter.ToInt64(Blob, ByteOffset - (int)TypeLength).ToString(),
                    _ => throw new InvalidTranslationException("Unknown type"),
                };
            }

            if (Kind == TypeKind.UINTEGER)
            {
                // Same advance-then-read pattern as the signed case; for 1 byte, 0xFF reads as
                // "255".
                ByteOffset += (int)TypeLength;
                return TypeLength switch
                {
                    1 => Blob[ByteOffset - (int)TypeLength].ToString(),
                    2 => BitConverter.ToUInt16(Blob, ByteOffset - (int)TypeLength).ToString(),
                    4 => BitConverter.ToUInt32(Blob, ByteOffset - (int)TypeLength).ToString(),
                    8 => BitConverter.ToUInt64(Blob, ByteOffset - (int)TypeLength).ToString(),
                    _ => throw new InvalidTranslationException("Unknown type"),
                };
            }

            if (Kind == TypeKind.FLOAT)
            {
                // Only 4-byte floats and 8-byte doubles are supported; any other size throws after
                // ByteOffset has already been moved.
                ByteOffset += (int)TypeLength;
                var stringize = TypeLength switch
                {
                    4 => BitConverter.ToSingle(Blob, ByteOffset - (int)TypeLength).ToString(),
                    8 => BitConverter.ToDouble(Blob, ByteOffset - (int)TypeLength).ToString(),
                    _ => throw new InvalidTranslationException("Unknown type"),
                };

                // Formatting uses the current culture, so its decimal separator is replaced with a
                // dot. Under a culture that formats 2.5 as "2,5" the result is still "2.5", which
                // StringToBlob reverses.
                return stringize.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            }

            // Decodes the whole Blob array with StringEncoding, not a slice starting at
            // ByteOffset, and advances ByteOffset by the full array length. Trailing zero padding
            // from StringToBlob is decoded as well.
            if (Kind == TypeKind.STRING)
            {
                ByteOffset += Blob.Length;
                return StringEncoding?.GetString(Blob) ?? throw new InvalidTranslationException("Unsuported string encoding");
            }

            // Kinds with no branch above, including TYPE_ERROR, end here.
            throw new InvalidTranslationException("Unsuported type for convert");
        }

        /// <exception cref="InvalidCastException"></exception>
        /// <exception cref="OverflowException"></exception>
        public byte[] StringToBlob(string sourceString)
        {
            // Builds the raw bytes for this variable from text. Numeric parsing uses the current
            // culture, and parse failures raise FormatException or OverflowException from the
            // framework in addition to the documented exceptions.
            if (Kind == TypeKind.OPAQUE) throw new InvalidCastException();

            if (Kind == TypeKind.BOOL)
            {
                // Convert.ToBoolean accepts only "true" or "false" in any letter case; "1" or
                // "yes" throws FormatException.
                bool value = Convert.ToBoolean(sourceString);
                return new byte[] { (byte)(value ? 1 : 0) };
            }

            if (Kind == TypeKind.SINTEGER)
            {
                return TypeLength switch
                {
                    1 => new byte[] { (byte)sbyte.Parse(sourceString) },
                    2 => BitConverter.GetBytes(short.Parse(sourceString)),
                    4 => BitConverter.GetBytes(int.Parse(sourceString)),
                    8 => BitConverter.GetBytes(long.Parse(sourceString)),
                    _ => throw new InvalidCastException()
                };
            }

            if (Kind == TypeKind.UINTEGER)
            {
                // Values outside the unsigned range, such as "300" for one byte or "-1" for any
                // size, make Parse throw OverflowException, which Parse reports as a range error.
                return TypeLength switch
                {
                    1 => new byte[] { byte.Parse(sourceString) },
                    2 => BitConverter.GetBytes(ushort.Parse(sourceString)),
                    4 => BitConverter.GetBytes(uint.Parse(sourceString)),
                    8 => BitConverter.GetBytes(ulong.Parse(sourceString)),
                    _ => throw new InvalidCastException(),
                };
            }

            if (Kind == TypeKind.FLOAT)
            {
                // Reverse of the replacement in BlobToString: a dot typed by the user becomes the
                // culture's separator before parsing, so "2.5" parses as 2.5 under a comma
                // culture.
                sourceString = sourceString.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                if (TypeLength == 4)
                {
                    var value = float.Parse(sourceString);
                    // A value too large for float, such as "1e39", parses as infinity; it is
                    // rejected here so infinity is never written.
                    if (Single.IsInfinity(value))
                        throw new InvalidCastException();
                    return System.BitConverter.GetBytes(value);
                }
                else if (TypeLength == 8)
                {
                    var value = double.Parse(sourceString);
                    if (Double.IsInfinity(value))
                        throw new InvalidCastException();
                    return System.BitConverter.GetBytes(value);
                }
                // Only 4 and 8 byte floating sizes are accepted.
                throw new InvalidCastException();
            }

            if (Kind == TypeKind.STRING)
            {
                // Strings use the encoding chosen in the constructor; a STRING variable always has
                // one, so the null branch applies to other kinds.
                var newByte = StringEncoding?.GetBytes(sourceString) ?? throw new InvalidCastException();

                // Encoded text longer than the variable's storage is refused rather than
                // truncated. This OverflowException is what Parse reports as a range error.
                if ((ulong)newByte.Length > TypeLength) throw new OverflowException();

                // The result is always exactly TypeLength bytes. For TypeLength 8 and ASCII "abc",
                // it holds 3 encoded bytes followed by 5 zero bytes.
                var returnArray = new byte[TypeLength];
                Array.Copy(newByte, 0, returnArray, 0, newByte.Length);

                // The new array is already zero-filled; this copies a zero array over the tail, so
                // the padding stays zero.
                if (TypeLength > (ulong)newByte.Length)
                {
                    var offsetValue = new byte[TypeLength - (ulong)newByte.Length];
                    Array.Copy(offsetValue, 0, returnArray, newByte.Length, offsetValue.Length);
                }

                return returnArray;
            }

            throw new InvalidCastException();
        }

        /// <summary>
        /// Returns an empty list when the variable has no fields and skips the remote call. On the
        /// first call with fields, it asks RemoteService for the field descriptions and caches
        /// them; a null answer is cached as an empty list. Every call returns a new read-only copy,
        /// so callers cannot change the cache.
        /// </summary>
        public async Task<ReadOnlyCollection<IVariable>> GetChildren(CancellationToken token = default)
        {
            if (!HasFields) return Enumerable.Empty<IVariable>().ToList().AsReadOnly();

            if (SubFields is null)
            {
                // The fetch happens only while SubFields is null, so later calls reuse the first
                // answer even if the remote side has changed.
                SubFields = await (RemoteService ?? throw new Exception("Undefined remote service")).ExtractFieldsInformation(this, token)
                    ?? Enumerable.Empty<IVariable>().ToList().AsReadOnly();
            }

            return SubFields?.ToList()?.AsReadOnly() ?? Enumerable.Empty<IVariable>().ToList().AsReadOnly();
        }

        /// <summary>
        /// Non-throwing variant: returns false, with a null value, for empty or whitespace input
        /// and for any exception raised by StringToBlob.
        /// </summary>
        [Obsolete("Should be use Parse - take a Parse Exception (see below)")]
        public bool TryParse(string Value, out VariableValue? variableValue)
        {
            try
            {

                // Blank input is rejected before conversion, unlike Parse, where an empty string
                // can still succeed for a STRING variable as an all-zero buffer.
                if (string.IsNullOrWhiteSpace(Value))
                {
                    variableValue = null;
                    return false;
                }
                variableValue = new VariableValue { Buffer = StringToBlob(Value), Variable = this };
                return true;
            }
            catch (Exception)
            {
                variableValue = null;
                return false;
            }
        }

        /// <exception cref="ValidationException">ошибки валидации</exception>
        public VariableValue Parse(string Value)
        {
            // Converts text into a VariableValue holding the encoded bytes and this variable.
            // Every conversion failure is turned into a ValidationException with a localized
            // message.
            try
            {
                return new VariableValue { Buffer = StringToBlob(Value), Variable = this };
            }
            catch (OverflowException)
            {
                throw new ValidationException(Strings.PlcCommValidationWrongRange);
            }
            catch
            {
                throw new ValidationException(Strings.PlcCommValidationWrongType);
            }
        }
    }
}
