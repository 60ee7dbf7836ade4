/*
 * Converts between three descriptions of a data type: the VariableTypes enum, the PrimitiveType
 * enum and short upper-case display strings. The fixed tables in the class drive every lookup, and
 * several source types map onto one target. For example, DINT becomes Int32 and then shows as
 * "INT". Because of this, a conversion followed by ToDisplayName does not return the original
 * name. CompareAndGetCommonType picks a shared type for two primitives by comparing enum ranges.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{

    public static class PropertyTypeMapper
    {
        /// <summary>
        /// Boolean and the date and time kinds are included, so IsIntegerType returns true for them
        /// as well as for the fixed-width integers.
        /// </summary>
        private static readonly HashSet<PrimitiveType> IntegerTypes = new HashSet<PrimitiveType>
        {
            PrimitiveType.Boolean, PrimitiveType.SByte, PrimitiveType.Byte,
            PrimitiveType.Int16, PrimitiveType.Int32, PrimitiveType.Int64,
            PrimitiveType.UInt16, PrimitiveType.UInt32, PrimitiveType.UInt64,
            PrimitiveType.Date, PrimitiveType.DateTime, PrimitiveType.Time,
            PrimitiveType.TimeOfDay
        };

        /// <summary>
        /// Only Single and Double are listed, so IsDecimalType returns false for Float and Decimal.
        /// </summary>
        private static readonly HashSet<PrimitiveType> DecimalTypes = new HashSet<PrimitiveType>
        {
            PrimitiveType.Single, PrimitiveType.Double
        };

        /// <summary>
        /// Display strings. USInt, Uint, Word, Dint, UDint, Dword, Lint, ULint, LWord, Real, LReal
        /// and WString have no entry in the display-name table below; the first eleven are used
        /// only by NumericTypes.
        /// </summary>
        public const string Bool = "BOOL";
        public const string SInt = "SINT";
        public const string USInt = "USINT";
        public const string Byte = "BYTE";
        public const string Int = "INT";
        public const string Uint = "UINT";
        public const string Word = "WORD";
        public const string Dint = "DINT";
        public const string UDint = "UDINT";
        public const string Dword = "DWORD";
        public const string Lint = "LINT";
        public const string ULint = "ULINT";
        public const string LWord = "LWORD";
        public const string Real = "REAL";
        public const string Date = "DATE";
        public const string LReal = "LREAL";
        public const string DateAndTime = "DATE_AND_TIME";
        public const string Time = "TIME";
        public const string TimeOfDay = "TIME_OF_DAY";
        public const string String = "STRING";
        public const string WString = "WSTRING";
        public const string Float = "FLOAT";

        /// <summary>
        /// Display name for PrimitiveType.None; it is private because only the table below uses it.
        /// </summary>
        private const string None = "NONE";


        /// <summary>
        /// A VariableTypes value that has no entry in the table gives None instead of throwing.
        /// </summary>
        public static PrimitiveType ToPrimitiveType(this VariableTypes variableType)
        {
            return VariableTypeToPrimitiveType.TryGetValue(variableType, out var primitiveType) ? primitiveType : PrimitiveType.None;
        }

        /// <summary>
        /// Convert the display type name as represented at the UI level to its system primitive type.
        /// </summary>
        public static PrimitiveType ConvertVariableTypeToPrimitiveType(string typeName)
        {
            // A null or empty name returns None. Otherwise Enum.TryParse is case-sensitive, so
            // "DINT" gives Int32 but "dint" gives None. It also accepts numeric strings, which are
            // parsed as the underlying enum value.
            if (string.IsNullOrEmpty(typeName))
            {
                return PrimitiveType.None;
            }

            // Check if the typename from expression matches any of the VariableTypes enum display names then convert it to PrimitiveType enum value.
            return Enum.TryParse(typeName, out VariableTypes variableType) ? ToPrimitiveType(variableType) : PrimitiveType.None;
        }

        /// <summary>
        /// The lookup is case-sensitive, and it does not contain BOOL, DATE, TIME, STRING or FLOAT.
        /// For example, "REAL" is true, while "real" and "FLOAT" are false.
        /// </summary>
        public static bool IsNumericType(string typeName) => typeName != null && NumericTypes.Contains(typeName);

        /// <summary>
        /// Several entries share a target: USINT and BYTE both give Byte, WORD gives UInt16 like
        /// UINT, and WSTRING gives String like STRING, so the mapping cannot be inverted.
        /// </summary>
        private static readonly Dictionary<VariableTypes, PrimitiveType> VariableTypeToPrimitiveType = new Dictionary<VariableTypes, PrimitiveType>
        {
            { VariableTypes.NONE, PrimitiveType.None },
            { VariableTypes.BOOL, PrimitiveType.Boolean },
            { VariableTypes.SINT, PrimitiveType.SByte },
            { VariableTypes.USINT, PrimitiveType.Byte },
            { VariableTypes.BYTE, PrimitiveType.Byte },
            { VariableTypes.INT, PrimitiveType.Int16 },
            { VariableTypes.UINT, PrimitiveType.UInt16 },
            { VariableTypes.WORD, PrimitiveType.UInt16 },
            { VariableTypes.DINT, PrimitiveType.Int32 },
            { VariableTypes.UDINT, PrimitiveType.UInt32 },
            { VariableTypes.DWORD, PrimitiveType.UInt32 },
            { VariableTypes.LINT, PrimitiveType.Int64 },
            { VariableTypes.ULINT, PrimitiveType.UInt64 },
            { VariableTypes.LWORD, PrimitiveType.UInt64 },
            { VariableTypes.REAL, PrimitiveType.Single },
            { VariableTypes.LREAL, PrimitiveType.Double },
            { VariableTypes.DATE, PrimitiveType.Date },
            { VariableTypes.DATE_AND_TIME, PrimitiveType.DateTime },
            { VariableTypes.TIME, PrimitiveType.Time },
            { VariableTypes.TIME_OF_DAY, PrimitiveType.TimeOfDay },
            { VariableTypes.STRING, PrimitiveType.String },
            { VariableTypes.WSTRING, PrimitiveType.String },
        };

        /// <summary>
        /// Every integer width except SByte and Byte is shown as "INT", and Single, Double and
        /// Float are all shown as "FLOAT". Decimal has no entry.
        /// </summary>
        private static readonly Dictionary<PrimitiveType, string> PrimitiveTypeToDisplayNameMapping = new Dictionary<PrimitiveType, string>
        {
            { PrimitiveType.None, None },
            { PrimitiveType.Boolean, Bool },
            { PrimitiveType.SByte, SInt },
            { PrimitiveType.Byte, Byte },
            { PrimitiveType.Int16, Int },
            { PrimitiveType.Int32, Int },
            { PrimitiveType.Int64, Int },
            { PrimitiveType.UInt16, Int },
            { PrimitiveType.UInt32, Int },
            { PrimitiveType.UInt64, Int },
            { PrimitiveType.Single, Float },
            { PrimitiveType.Double, Float },
            { PrimitiveType.Float, Float },
            { PrimitiveType.Date, Date },
            { PrimitiveType.DateTime, DateAndTime },
            { PrimitiveType.Time, Time },
            { PrimitiveType.TimeOfDay, TimeOfDay },
            { PrimitiveType.String, String }
        };

        /// <summary>
        /// Holds the integer and real names only; booleans, strings and the date and time names are
        /// left out.
        /// </summary>
        private static readonly HashSet<string> NumericTypes = new HashSet<string>
        {
            SInt, USInt, Byte, Int, Uint, Word, Dint, UDint, Dword, Lint, ULint, LWord,
            Real, LReal
        };

        /// <summary>
        /// The lookup uses the dictionary indexer, so any PrimitiveType missing from the table,
        /// such as Decimal, throws KeyNotFoundException.
        /// </summary>
        public static string ToDisplayName(this PrimitiveType primitiveType)
        {
            return PrimitiveTypeToDisplayNameMapping[primitiveType];
        }

        /// <summary>
        /// Determines if the specified <see cref="PrimitiveType"/> is an integer type (including boolean).
        /// </summary>
        /// <param name="primitiveType">The primitive type to check.</param>
        /// <returns>True if the type is an integer type; otherwise, false.</returns>
        public static bool IsIntegerType(PrimitiveType primitiveType)
        {
            return IntegerTypes.Contains(primitiveType);
        }

        /// <summary>
        /// Determines if the specified <see cref="PrimitiveType"/> is a decimal type (single or double precision).
        /// </summary>
        /// <param name="primitiveType">The primitive type to check.</param>
        /// <returns>True if the type is a decimal type; otherwise, false.</returns>
        public static bool IsDecimalType(PrimitiveType primitiveType)
        {
            return DecimalTypes.Contains(primitiveType);
        }

        /// <summary>
        /// Equal inputs return themselves. Otherwise the ranges rely on the declaration order of
        /// PrimitiveType. Two different members between SByte and UInt64 widen to Int64; for
        /// example, Int16 with UInt32 gives Int64. Two members between Single and Decimal give
        /// Double; for example, Single with Decimal gives Double. Any mix of the two ranges, or any
        /// type outside them, gives None. Swapping the arguments does not change the result.
        /// </summary>
        public static PrimitiveType CompareAndGetCommonType(this PrimitiveType type1, PrimitiveType type2)
        {
            if (type1 == type2)
            {
                return type1;
            }

            if (type1 >= PrimitiveType.SByte && type1 <= PrimitiveType.UInt64)
            {
                return type2 switch
                {
                    >= PrimitiveType.SByte and <= PrimitiveType.UInt64 => type1 == PrimitiveType.UInt64 && type2 == PrimitiveType.UInt64 ? PrimitiveType.UInt64 : PrimitiveType.Int64,
                    _ => PrimitiveType.None
                };
            }

            if (type1 >= PrimitiveType.Single && type1 <= PrimitiveType.Decimal)
            {
                return type2 >= PrimitiveType.Single && type2 <= PrimitiveType.Decimal ? PrimitiveType.Double : PrimitiveType.None;
            }

            return PrimitiveType.None;
        }
    }
}
