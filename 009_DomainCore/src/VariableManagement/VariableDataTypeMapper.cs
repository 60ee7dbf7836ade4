/*
 * Two static lookup tables keyed by upper-case data type names, compared case-sensitively by the
 * default string comparer. Mapper gives each type a distinct power of two from 1 to 65536, gives
 * NONE the value 0, and gives ARRAY and STRUCTURE two values above int.MaxValue. BitLengthMapper
 * gives a bit width per type and has no ARRAY or STRUCTURE key, so its indexer throws
 * KeyNotFoundException for those names, while TryGetValue returns false.
 */
using System.Collections.Generic;

namespace Domain.Core.VariableManagement
{
    public static class VariableDataTypeMapper
    {
        /// <summary>
        /// The constants named as sizes hold powers of two, not byte counts. Aliases share one
        /// constant, so USINT and BYTE both map to 4.
        /// </summary>
        private const int SintSize = 2;
        private const int UsintAndByteSize = 4;
        private const int IntSize = 8;
        /// <summary>
        /// These two exceed int.MaxValue (2147483647), which is why they and the tables are typed
        /// uint.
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
        private const uint LengthEight = 8;
        private const uint LengthSixteen = 16;
        private const uint LengthThirtyTwo = 32;
        private const uint LengthSixtyFour = 64;

        /// <summary>
        /// The property has only a getter, so the reference cannot be replaced, but entries can
        /// still be added or changed through it.
        /// </summary>
        public static Dictionary<string, uint> Mapper { get; } = new Dictionary<string, uint>
        {
            { "NONE" , NoneSize },
            { "BOOL", BoolSize },
            { "SINT", SintSize  },
            { "USINT", UsintAndByteSize },
            { "BYTE", UsintAndByteSize },
            { "INT", IntSize  },
            { "UINT", UintAndWordSize },
            { "WORD", UintAndWordSize },
            { "DINT", DintSize  },
            { "UDINT", UdintAndDwordSize },
            { "DWORD", UdintAndDwordSize },
            { "LINT", LintSize },
            { "ULINT", UlintAndLwordSize },
            { "LWORD", UlintAndLwordSize },
            { "REAL", RealSize  },
            { "LREAL", LrealSize },
            { "STRING", StringSize  },
            { "WSTRING", WstringSize },
            { "TIME", TimeSize },
            { "DATE", DateSize },
            { "TIME_OF_DAY", TimeOfTheDaySize },
            { "DATE_AND_TIME", DateAndTimeSize  },
            { "ARRAY",  ArraySize},
            { "STRUCTURE",  StructureSize}
        };

        /// <summary>
        /// Widths are grouped by type size: NONE, BOOL, SINT, USINT, BYTE and STRING map to 8, and
        /// WSTRING maps to 16, the same as INT.
        /// </summary>
        public static readonly Dictionary<string, uint> BitLengthMapper = new Dictionary<string, uint>
        {
            { "NONE" , LengthEight },
            { "BOOL", LengthEight },
            { "SINT", LengthEight  },
            { "USINT", LengthEight },
            { "BYTE", LengthEight },
            { "INT", LengthSixteen  },
            { "UINT", LengthSixteen },
            { "WORD", LengthSixteen },
            { "DINT", LengthThirtyTwo  },
            { "UDINT", LengthThirtyTwo },
            { "DWORD", LengthThirtyTwo },
            { "LINT", LengthSixtyFour },
            { "ULINT", LengthSixtyFour },
            { "LWORD", LengthSixtyFour },
            { "REAL", LengthThirtyTwo  },
            { "LREAL", LengthSixtyFour },
            { "STRING", LengthEight  },
            { "WSTRING", LengthSixteen },
            { "TIME", LengthThirtyTwo },
            { "DATE", LengthThirtyTwo },
            { "TIME_OF_DAY", LengthThirtyTwo },
            { "DATE_AND_TIME", LengthSixtyFour  }
        };
    }
}
