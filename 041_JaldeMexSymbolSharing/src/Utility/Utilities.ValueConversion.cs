/*
 * Turns a dynamically typed input, usually text, into a boxed CLR value of the .NET type that
 * matches a DataTypeKind. MakeValueForType switches on the kind and passes numeric and character
 * kinds to Convert.ChangeType, which uses the current culture when it parses strings. Conversion
 * errors are rethrown as ArgumentOutOfRangeException. Overflow on the integer and floating kinds
 * is instead clamped to the target type's limits, and IsNegativeValue decides which limit applies.
 * Text, date and time kinds are passed through as strings.
 */
using System;
using System.IO.Packaging;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Windows;
using System.Xml.Schema;
using Newtonsoft.Json;

namespace JaldeMex.SymbolSharing.Utility
{
    public static partial class Utilities
    {
        /// <summary>
        /// Returns object, so the caller gets a boxed value whose runtime type depends on ForType:
        /// int for Bit, ulong for both bit-field kinds, Single for both 16- and 32-bit floats, and
        /// the same-sized CLR integer for each integer kind. Every unconvertible input surfaces as
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static object MakeValueForType(dynamic Value, DataTypeKind ForType)
        {
            switch (ForType)
            {
                // Only the exact strings "TRUE", "1", "FALSE" and "0" are accepted, compared
                // case-sensitively. So "true", " 1" or a non-string value such as a bool or an int
                // falls through to the throw.
                case DataTypeKind.Bit:
                    if (Value is string)
                    {
                        if ((Value == "TRUE") || (Value == "1"))
                            return 1;
                        if ((Value == "FALSE") || (Value == "0"))
                            return 0;
                    }
                    throw new ArgumentOutOfRangeException("Value", "Cannot convert to Bit");
                case DataTypeKind.Char:
                    // All three exceptions become the same ArgumentOutOfRangeException, with no
                    // clamping for Char. InvalidCastException comes from an input that cannot
                    // become a char, such as a double. FormatException comes from a string that is
                    // not exactly one character long. OverflowException comes from a number
                    // outside 0..65535.
                    try
                    {
                        return (char)Convert.ChangeType(Value, typeof(char));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Char");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Char");
                    }
                    catch (OverflowException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Char");
                    }
                // Converted to an unsigned 64-bit number with no clamping, so overflow throws
                // here. For example "-1" fails, whereas the UInt64 case below would return 0 for
                // it.
                case DataTypeKind.BitField:
                    try
                    {
                        return (ulong)Convert.ChangeType(Value, typeof(ulong));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to BitField");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to BitField");
                    }
                    catch (OverflowException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to BitField");
                    }
                // Same conversion and error handling as BitField, with only the message differing.
                case DataTypeKind.BitString:
                    try
                    {
                        return (ulong)Convert.ChangeType(Value, typeof(ulong));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to BitString");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to BitString");
                    }
                    catch (OverflowException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to BitString");
                    }
                // From here through Float64, an OverflowException is not an error: the result is
                // clamped to the target type's limit instead. For example "200" as SInt8 overflows
                // and returns 127, while "-200" returns -128.
                case DataTypeKind.SInt8:
                    try
                    {
                        return (sbyte)Convert.ChangeType(Value, typeof(sbyte));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to SByte");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to SByte");
                    }
                    catch (OverflowException)
                    {
                        if (IsNegativeValue(Value))
                            return SByte.MinValue;
                        return SByte.MaxValue;
                    }
                case DataTypeKind.SInt16:
                    try
                    {
                        return (short)Convert.ChangeType(Value, typeof(short));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Int16");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Int16");
                    }
                    catch (OverflowException)
                    {
                        if (IsNegativeValue(Value))
                            return Int16.MinValue;
                        return Int16.MaxValue;
                    }
                case DataTypeKind.SInt32:
                    try
                    {
                        // For a floating-point input, Convert rounds to the nearest integer with
                        // ties going to even, so 2.5 becomes 2 and 3.5 becomes 4.
                        return (int)Convert.ChangeType(Value, typeof(int));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Int32");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Int32");
                    }
                    catch (OverflowException)
                    {
                        if (IsNegativeValue(Value))
                            return Int32.MinValue;
                        return Int32.MaxValue;
                    }
                case DataTypeKind.SInt64:
                    try
                    {
                        return (long)Convert.ChangeType(Value, typeof(long));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Int64");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Int64");
                    }
                    catch (OverflowException)
                    {
                        if (IsNegativeValue(Value))
                            return Int64.MinValue;
                        return Int64.MaxValue;
                    }
                case DataTypeKind.UInt8:
                    try
                    {
                        return (byte)Convert.ChangeType(Value, typeof(byte));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Byte");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Byte");
                    }
                    catch (OverflowException)
                    {
                        // For unsigned targets, a negative input overflows and is clamped to
                        // MinValue, which is 0. So "-5" as UInt8 yields 0 and "300" yields 255.
                        if (IsNegativeValue(Value))
                            return Byte.MinValue;
                        return Byte.MaxValue;
                    }
                case DataTypeKind.UInt16:
                    try
                    {
                        return (System.UInt16)Convert.ChangeType(Value, typeof(System.UInt16));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to UInt16");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to UInt16");
                    }
                    catch (OverflowException)
                    {
                        if (IsNegativeValue(Value))
                            return System.UInt16.MinValue;
                        return System.UInt16.MaxValue;
                    }
                case DataTypeKind.UInt32:
                    try
                    {
                        return (System.UInt32)Convert.ChangeType(Value, typeof(System.UInt32));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to UInt32");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to UInt32");
                    }
                    catch (OverflowException)
                    {
                        if (IsNegativeValue(Value))
                            return System.UInt32.MinValue;
                        return System.UInt32.MaxValue;
                    }
                case DataTypeKind.UInt64:
                    try
                    {
                        return (System.UInt64)Convert.ChangeType(Value, typeof(System.UInt64));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to UInt64");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to UInt64");
                    }
                    catch (OverflowException)
                    {
                        if (IsNegativeValue(Value))
                            return System.UInt64.MinValue;
                        return System.UInt64.MaxValue;
                    }
                // Float16 has no separate type here and is converted exactly as Float32, so the
                // returned value is a Single with full single precision.
                case DataTypeKind.Float16:
                    try
                    {
                        return (Single)Convert.ChangeType(Value, typeof(Single));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Single");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Single");
                    }
                    catch (OverflowException)
                    {
                        // Single.MinValue is the most negative finite Single, not the smallest
                        // positive one, so a negative overflow clamps to about -3.4e38.
                        if (IsNegativeValue(Value))
                            return Single.MinValue;
                        return Single.MaxValue;
                    }
                case DataTypeKind.Float32:
                    try
                    {
                        return (Single)Convert.ChangeType(Value, typeof(Single));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Single");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Single");
                    }
                    catch (OverflowException)
                    {
                        if (IsNegativeValue(Value))
                            return Single.MinValue;
                        return Single.MaxValue;
                    }
                case DataTypeKind.Float64:
                    try
                    {
                        return (Double)Convert.ChangeType(Value, typeof(Double));
                    }
                    catch (InvalidCastException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Double");
                    }
                    catch (FormatException)
                    {
                        throw new ArgumentOutOfRangeException("Value", "Cannot convert to Double");
                    }
                    catch (OverflowException)
                    {
                        if (IsNegativeValue(Value))
                            return Double.MinValue;
                        return Double.MaxValue;
                    }
                // These kinds are returned as Value.ToString() with no parsing or validation, so
                // date and time values stay as whatever text the input produces. A non-string
                // input is formatted by its own ToString.
                case DataTypeKind.String:
                case DataTypeKind.UnicodeString:
                case DataTypeKind.IECDate:
                case DataTypeKind.IECTime:
                case DataTypeKind.IECTimeOfDay:
                case DataTypeKind.IECDateAndTime:
                    return Value.ToString();
                default:
                    // Reached for any DataTypeKind not listed above. Here ParamName is "ForType"
                    // rather than "Value", so a caller can tell an unsupported kind apart from bad
                    // input.
                    throw new ArgumentOutOfRangeException("ForType", "Bad DataTypeKind Value");
            }
        }

        /// <summary>
        /// Decides which limit an overflowing value clamps to. It is called only from the
        /// OverflowException handlers above.
        /// </summary>
        private static bool IsNegativeValue(dynamic Value)
        {
            // A string counts as negative if it starts with the current culture's negative sign
            // once leading whitespace is trimmed, the same culture Convert.ChangeType parsed with.
            // For example " -70000" as SInt16 counts as negative and clamps to -32768.
            if (Value is string)
                return ((string)Value).TrimStart().StartsWith(System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign, StringComparison.Ordinal);
            // A non-string input is compared with zero through dynamic binding, so any numeric
            // type works. For example -1e20 as SInt32 gives Int32.MinValue.
            return Value < 0;
        }
    }
}
