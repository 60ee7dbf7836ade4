/*
 * Decides whether a value fits the data type of a symbol, field or named basic type. The item's
 * kind and bit definition are read first, then a switch on the kind applies that type's rule:
 * accepted text or bool for single bits, a width-based range for bit fields and strings, a `char`
 * check, the bounds of the matching numeric type, or unconditional acceptance for string kinds. An
 * item of any other type, or an unlisted kind, is rejected.
 */
using System;
using System.Net.Cache;

namespace JaldeMex.SymbolSharing.Utility
{
    public static partial class Utilities
    {
        /// <summary>
        /// The value is `dynamic`, so each comparison below is bound at run time against the
        /// value's actual type.
        /// </summary>
        public static bool IsValidValueForitem(IItemCommonProperties TheItem, dynamic TheValue)
        {
            DataTypeKind dataTypeKind = DataTypeKind.Invalid;
            BitsManagement bitsDefinition = null;

            // An item that is none of these three types keeps the kind `Invalid` and is rejected
            // by the default case.
            if (TheItem is SymbolBase)
            {
                dataTypeKind = (TheItem as SymbolBase).DataTypeKind;
                bitsDefinition = (TheItem as SymbolBase).BitsDefinition;
            }
            else if (TheItem is Field)
            {
                dataTypeKind = (TheItem as Field).DataTypeKind;
                bitsDefinition = (TheItem as Field).BitsDefinition;
            }
            else if (TheItem is NamedBasicDataType)
            {
                dataTypeKind = (TheItem as NamedBasicDataType).OverridenType;
                bitsDefinition = (TheItem as NamedBasicDataType).BitsDefinition;
            }

            switch (dataTypeKind)
            {
                case DataTypeKind.Bit:
                    if (TheValue is string)
                    {
                        // String equality here is exact and case-sensitive, so "TRUE" passes while
                        // "true" or " 1" return false.
                        if (TheValue == ("TRUE") || TheValue == ("1") || (TheValue == ("FALSE")) || (TheValue == ("0")))
                            return true;
                    }
                    else if (TheValue is bool)
                    {
                        return true;
                    }
                    return false;

                case DataTypeKind.BitField:
                case DataTypeKind.BitString:
                    // For a definition of length 4, the limit is 2^4 − 1 = 15, so values 0 through
                    // 15 pass and 16 fails.
                    double maxAllowed = Math.Pow(2, bitsDefinition.Length) - 1;
                    return ((TheValue >= 0) && (TheValue <= maxAllowed));

                case DataTypeKind.Char:
                    return (TheValue is char);

                case DataTypeKind.UInt8:
                    return ((TheValue >= Byte.MinValue) && (TheValue <= Byte.MaxValue));

                case DataTypeKind.UInt16:
                    return ((TheValue >= UInt16.MinValue) && (TheValue <= UInt16.MaxValue));

                case DataTypeKind.UInt32:
                    return ((TheValue >= UInt32.MinValue) && (TheValue <= UInt32.MaxValue));

                case DataTypeKind.UInt64:
                    // C# defines no comparison between a signed integer and `ulong`, so signed
                    // values are only checked for being non-negative.
                    if (TheValue is sbyte || TheValue is short || TheValue is int || TheValue is long)
                        return (TheValue >= 0);
                    return ((TheValue >= UInt64.MinValue) && (TheValue <= UInt64.MaxValue));

                case DataTypeKind.SInt8:
                    return ((TheValue >= SByte.MinValue) && (TheValue <= SByte.MaxValue));

                case DataTypeKind.SInt16:
                    return ((TheValue >= Int16.MinValue) && (TheValue <= Int16.MaxValue));

                case DataTypeKind.SInt32:
                    return ((TheValue >= Int32.MinValue) && (TheValue <= Int32.MaxValue));

                case DataTypeKind.SInt64:
                    return ((TheValue >= Int64.MinValue) && (TheValue <= Int64.MaxValue));

                case DataTypeKind.Float16:
                    return ((TheValue >= float.MinValue) && (TheValue <= float.MaxValue));

                case DataTypeKind.Float32:
                    return ((TheValue >= float.MinValue) && (TheValue <= float.MaxValue));

                case DataTypeKind.Float64:
                    return ((TheValue >= double.MinValue) && (TheValue <= double.MaxValue));

                // Any value is accepted for either string kind.
                case DataTypeKind.String:
                case DataTypeKind.UnicodeString:
                    return true;

                default:
                    return false;
            }
        }
    }
}
