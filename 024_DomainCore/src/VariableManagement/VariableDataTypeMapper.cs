/*
 * Provides two static lookup tables keyed by upper-case elementary type names. Mapper gives each
 * name a code, and BitLengthMapper gives its width in bits. Both use the default Dictionary
 * comparer, so lookups are case-sensitive, and an unknown name makes the indexer throw
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.VariableManagement;

public static class VariableDataTypeMapper
{
    #region Constant variables used in the dictionaries below

    /// <summary>
    /// The codes below are zero or distinct powers of two from 1 to 65536. Type pairs such as USINT
    /// and BYTE share one code.
    /// </summary>
    private const int SintSize = 2;
    private const int UsintAndByteSize = 4;
    private const int IntSize = 8;
    /// <summary>
    /// These two values exceed int range, hence uint: ArraySize is 2^31 + 1 and StructureSize is
    /// 2^31 + 2, so neither is a single bit.
    /// </summary>
    private const uint ArraySize = 2147483649;
    private const uint StructureSize = 2147483650;
    private const int DateAndTimeSize = 65536;
    private const int TimeOfTheDaySize = 32768;
    private const int UintAndWordSize = 16;
    private const int UdintAndDwordSize = 64;
    private const int UlintAndLwordSize = 256;
    private const int TimeSize = 8192;
    private const int DateSize = 16384;
    private const int WstringSize = 4096;
    private const int RealSize = 512;
    private const int DintSize = 32;
    private const int LintSize = 128;
    private const int StringSize = 2048;
    private const int LrealSize = 1024;
    private const int NoneSize = 0;
    private const int BoolSize = 1;

    /// <summary>
    /// Widths for BitLengthMapper. NONE, BOOL and STRING all map to 8.
    /// </summary>
    private const uint LengthEight = 8;
    private const uint LengthSixteen = 16;
    private const uint LengthThirtyTwo = 32;
    private const uint LengthSixtyFour = 64;

    #endregion

    public static Dictionary<string, uint> Mapper { get; } = new()
    {
        { "NONE", NoneSize },
        { "BOOL", BoolSize },
        { "SINT", SintSize },
        { "USINT", UsintAndByteSize },
        { "BYTE", UsintAndByteSize },
        { "INT", IntSize },
        { "UINT", UintAndWordSize },
        { "WORD", UintAndWordSize },
        { "DINT", DintSize },
        { "UDINT", UdintAndDwordSize },
        { "DWORD", UdintAndDwordSize },
        { "LINT", LintSize },
        { "ULINT", UlintAndLwordSize },
        { "LWORD", UlintAndLwordSize },
        { "REAL", RealSize },
        { "LREAL", LrealSize },
        { "STRING", StringSize },
        { "WSTRING", WstringSize },
        { "TIME", TimeSize },
        { "DATE", DateSize },
        { "TIME_OF_DAY", TimeOfTheDaySize },
        { "DATE_AND_TIME", DateAndTimeSize },
        { "ARRAY", ArraySize },
        { "STRUCTURE", StructureSize }
    };

    /// <summary>
    /// Has no ARRAY or STRUCTURE entries, so those names, though valid in Mapper, throw when used
    /// with this indexer and need TryGetValue here.
    /// </summary>
    public static readonly Dictionary<string, uint> BitLengthMapper = new()
    {
        { "NONE", LengthEight },
        { "BOOL", LengthEight },
        { "SINT", LengthEight },
        { "USINT", LengthEight },
        { "BYTE", LengthEight },
        { "INT", LengthSixteen },
        { "UINT", LengthSixteen },
        { "WORD", LengthSixteen },
        { "DINT", LengthThirtyTwo },
        { "UDINT", LengthThirtyTwo },
        { "DWORD", LengthThirtyTwo },
        { "LINT", LengthSixtyFour },
        { "ULINT", LengthSixtyFour },
        { "LWORD", LengthSixtyFour },
        { "REAL", LengthThirtyTwo },
        { "LREAL", LengthSixtyFour },
        { "STRING", LengthEight },
        { "WSTRING", LengthSixteen },
        { "TIME", LengthThirtyTwo },
        { "DATE", LengthThirtyTwo },
        { "TIME_OF_DAY", LengthThirtyTwo },
        { "DATE_AND_TIME", LengthSixtyFour }
    };
}
