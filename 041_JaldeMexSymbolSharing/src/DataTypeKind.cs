/*
 * Numbers every data-type kind: simple kinds 1 to 23, NotDefined at 24, the complex kinds 25 to 29
 * and five module kinds below zero, with many format-specific names folded onto them as aliases.
 * The complex values match ComplexDataTypeKind one for one, so a cast between the two enums keeps
 * a complex kind. The default value, 0, is Invalid.
 */
namespace JaldeMex.SymbolSharing
{
    public enum DataTypeKind
    {
        /// <summary>
        /// Zero, so an unset field reads as Invalid; Low shares this value, which puts the module
        /// kinds at -1 to -5 below it.
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// Boolean-like names share 1, Bool8 among them, while Bool16 has its own value below zero.
        /// </summary>
        Bit = 1,
        /// <summary>
        /// Bit-field names of every width, 8 to 64, fold onto this one value, so the kind does not
        /// carry the width.
        /// </summary>
        BitField = 2,
        BitString = 3,
        Char = 4,
        SInt8 = 5,
        SInt16 = 6,
        SInt32 = 7,
        SInt64 = 8,
        UInt8 = 9,
        UInt16 = 10,
        UInt32 = 11,
        UInt64 = 12,
        Float16 = 13,
        Float32 = 14,
        Float64 = 15,
        /// <summary>
        /// One value for many ASCII and ISO string names; String16 and String32 stay separate
        /// kinds.
        /// </summary>
        String = 16,
        String16 = 17,
        String32 = 18,
        /// <summary>
        /// Wide-string names share 19, and Char16 is among them, so Char16 reads as a Unicode
        /// string kind, not as Char.
        /// </summary>
        UnicodeString = 19,
        IECDate = 20,
        IECTime = 21,
        IECTimeOfDay = 22,
        IECDateAndTime = 23,
        /// <summary>
        /// Also the complex bound: Structure (28) &gt; 24 counts as complex, String (16) does not.
        /// POINTER, Tag and Bloc fold here too, so they read as undefined.
        /// </summary>
        NotDefined = 24,
        /// <summary>
        /// Each complex kind from here on equals the ComplexDataTypeKind member of the same name.
        /// </summary>
        NamedBasicType = 25,
        Enumeration = 26,
        Array = 27,
        Structure = 28,
        FunctionBlock = 29,
        // Names the format modules give these kinds (one value per kind). ComplexDataType and the other
        // bounds below stand for the last kind that is not complex: kinds above them are complex.
        Low = Invalid,
        Boolean = Bit, BOOL = Bit, BooleanType = Bit, Logical = Bit, EBOOL = Bit, Bool8 = Bit, dt_Bool = Bit, BitAddressable = Bit, BitAddressable8 = Bit,
        Bit8Field = BitField, Bit16Field = BitField, Bit32Field = BitField, Bit64Field = BitField, WordBitSet = BitField, dt_Word0_63 = BitField,
        StandAloneBitString = BitString, dt_BoolArray = BitString,
        Char8 = Char, Character = Char,
        SINT = SInt8, Int8 = SInt8, SignedInteger8 = SInt8, ByteInt = SInt8, StandAloneByte = SInt8, dt_ShortInt = SInt8,
        INT = SInt16, Int = SInt16, Int16 = SInt16, SignedInteger16 = SInt16, SignedWord = SInt16, WordInt = SInt16, StandAloneWord = SInt16, dt_Integer = SInt16,
        DINT = SInt32, DoubleInt = SInt32, Int32 = SInt32, SignedInteger32 = SInt32, SignedDoubleWord = SInt32, StandAloneDWord = SInt32, dt_DoubleInt = SInt32,
        LINT = SInt64, LongInt = SInt64, Int64 = SInt64, SignedInteger64 = SInt64, StandAloneLWord = SInt64, dt_LongLong = SInt64,
        BYTE = UInt8, Byte = UInt8, USINT = UInt8, ByteUint = UInt8, dt_Byte = UInt8,
        UINT = UInt16, Word = UInt16, WordUint = UInt16, Unsigned16 = UInt16, BinaryWord = UInt16, dt_Word = UInt16,
        UDINT = UInt32, DoubleWord = UInt32, Dword = UInt32, BinaryDWord = UInt32, dt_DoubleWord = UInt32,
        ULINT = UInt64, Twodword = UInt64, dt_LongWord = UInt64,
        ByteReal = Float16,
        REAL = Float32, Real = Float32, Float = Float32, FLOAT = Float32, WordReal = Float32, StandAloneReal = Float32, dt_Float = Float32,
        LREAL = Float64, TwowordReal = Float64, StandAloneLReal = Float64, dt_LongFloat = Float64,
        STRING = String, StringType = String, AsciiString = String, IsoString = String, String8 = String, StringCharacters = String, StringPrintable = String, GenericString = String, StandAloneString = String, eString = String, dt_String = String, dt_DerivedFromString = String,
        STRING_16 = String16, StandAloneString16Char = String16,
        STRING_32 = String32, StandAloneString32Char = String32,
        WSTRING = UnicodeString, WString = UnicodeString, WStringType = UnicodeString, Unicode = UnicodeString, Char16 = UnicodeString, eWString = UnicodeString, dt_Unicode = UnicodeString,
        DATE = IECDate, Date = IECDate, DateType = IECDate, dt_Date = IECDate,
        /// <summary>
        /// TIME and LTIME share one value, so the kind does not tell the two apart.
        /// </summary>
        TIME = IECTime, Time = IECTime, LTIME = IECTime, Duration = IECTime, IECTimer = IECTime, dt_Time = IECTime, dt_Timer = IECTime,
        TOD = IECTimeOfDay, Tod = IECTimeOfDay, TimeOfDay = IECTimeOfDay, TimeofDay = IECTimeOfDay, TimeOfDayType = IECTimeOfDay,
        DT = IECDateAndTime, DateAndTime = IECDateAndTime, DATETIME = IECDateAndTime,
        Undefined = NotDefined, UndefinedKind = NotDefined, Unknown = NotDefined, Unknow = NotDefined, None = NotDefined, NoneByDefault = NotDefined, eUndefined = NotDefined, Unsupported = NotDefined, UnsigedGeneric = NotDefined, POINTER = NotDefined, dt_Pointer = NotDefined, Tag = NotDefined, Bloc = NotDefined,
        /// <summary>
        /// Every bound alias here equals 24, not 29, so FieldSet, UserDUT and ENUM64 fall on the
        /// undefined kind, at or below the bound.
        /// </summary>
        ComplexDataType = NotDefined, ENUM64 = NotDefined, BasicDataType = NotDefined, HighLimitOfPredefinedTypes = NotDefined, LastNativeType = NotDefined, FieldSet = NotDefined, UserDUT = NotDefined, ExtendedDataType = NotDefined, dt_DataTypeBlock = NotDefined,
        Unsuported_DataType_With_InterTypeLink = NamedBasicType, Named = NamedBasicType, NamedBasicDataType = NamedBasicType, AliasType = NamedBasicType, UserDefinedAlias = NamedBasicType,
        EnumerationDataType = Enumeration, EnumeratedType = Enumeration, EnumerationType = Enumeration, UserList = Enumeration,
        ArrayDataType = Array, ArrayType = Array, CompositeArray = Array, StandAloneArray = Array, eArray = Array, dt_Array = Array,
        STRUCTURE = Structure, StructType = Structure, StructureDataType = Structure, UserStructure = Structure, UserDefinedStructure = Structure, UserDefinedData = Structure, CODESYSDUT = Structure, StandAloneStructure = Structure, eStructure = Structure, dt_Structure = Structure,
        /// <summary>
        /// At 29 this is the highest value in the enum; no member lies above it.
        /// </summary>
        FUNCTION_BLOCK = FunctionBlock, FunctionBlockDataType = FunctionBlock, FunctionBlockType = FunctionBlock, IECFunctionInstance = FunctionBlock,
        // Kinds a module tells apart from the engine's nearest kind (a Tbit or Bool16 takes two bytes, a word, double
        // word or long word bit string 16, 32 or 64 bits): each has a value of its own, below Invalid, so that it stays
        // a simple kind below the complex bounds. (ISO and derived strings stay String: only a String keeps a length.)
        dt_Tbit = -1, Bool16 = -2, StandAloneWordString = -3, StandAloneDWordString = -4, StandAloneLWordString = -5
    }
}
