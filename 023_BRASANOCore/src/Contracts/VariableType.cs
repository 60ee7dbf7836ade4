/*
 * Bit-flag codes for variable data types. Each type from Bit (0x01) to DT (0x10000) has its own
 * bit, and several alias names share a value.
 */
namespace BRASANO.Core.Contracts
{
    public enum VariableType : uint
    {
        VariableType_Bit = 0x01,
        VariableType_SInt = 0x02,
        VariableType_USInt = 0x04,
        /// <summary>
        /// The aliases share values: BYTE equals USInt, WORD equals UInt, DWORD equals UDInt, LWORD
        /// equals ULInt, TOD equals TIME_OF_DAY and DT equals DATE_AND_TIME.
        /// </summary>
        VariableType_BYTE = 0x04,
        VariableType_Int = 0x08,
        VariableType_UInt = 0x10,
        VariableType_WORD = 0x10,
        VariableType_DInt = 0x20,
        VariableType_UDInt = 0x40,
        VariableType_DWORD = 0x40,
        VariableType_LInt = 0x80,
        VariableType_ULInt = 0x100,
        VariableType_LWORD = 0x100,
        VariableType_Real = 0x200,
        VariableType_LReal = 0x400,
        VariableType_String = 0x800,
        VariableType_WString = 0x1000,
        VariableType_TIME = 0x2000,
        VariableType_DATE = 0x4000,
        VariableType_TIME_OF_DAY = 0x8000,
        VariableType_TOD = 0x8000,
        VariableType_DATE_AND_TIME = 0x10000,
        VariableType_DT = 0x10000,
        /// <summary>
        /// The top bit, allowed by the uint base type, marks user data types. ARRAY and STRUCT add
        /// a low value to it, so their low bits match Bit and SInt.
        /// </summary>
        VariableType_USERDATATYPE = 0x80000000,
        VariableType_ARRAY = 0x80000001,
        VariableType_STRUCT = 0x80000002
    }
}
