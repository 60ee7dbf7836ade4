/*
 * Numbers the five complex data-type kinds 25 to 29, with alias names that share those values.
 * Each number equals the same-named DataTypeKind member, so a cast between the two enums keeps the
 * kind. Any value outside 25 to 29, such as the default 0, names no member here.
 */
namespace JaldeMex.SymbolSharing
{
    public enum ComplexDataTypeKind
    {
        NamedBasicType = 25,
        Enumeration = 26,
        Array = 27,
        Structure = 28,
        FunctionBlock = 29,
        // Names the format modules use for these values (one value where two names mean one thing).
        Named = NamedBasicType, NamedBasic = NamedBasicType, NamedBasicDataType = NamedBasicType, NamedbasicDatatype = NamedBasicType, DataTypeAlias = NamedBasicType, NamedGenericString = NamedBasicType, CustomString = NamedBasicType, Custom = NamedBasicType,
        EnumerationDataType = Enumeration, EnumerationDatatype = Enumeration,
        ARRAY = Array, ArrayDataType = Array, ArrayDatatype = Array, BaseOfArray = Array, kck_SimpleArray = Array,
        STRUCTURE = Structure, StructureDataType = Structure, StructureDatatype = Structure, StructureType = Structure, kck_Structure = Structure,
        FUNCTION_BLOCK = FunctionBlock, FunctionBlockDataType = FunctionBlock, FunctionBlockType = FunctionBlock, FunctionblockDatatype = FunctionBlock
    }
}
