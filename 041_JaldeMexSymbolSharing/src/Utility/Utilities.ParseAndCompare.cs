/*
 * Parses text into a boxed value whose CLR type depends on a DataTypeKind, and tests whether one
 * such value is lower than another. MakeValueForType turns Bit into an int 0 or 1, BitField and
 * BitString into UInt64, and Float16 into a float, and it keeps the string, date and time kinds as
 * text. TypedValue1IsLowerThanValue2 casts its operands back to those same types before comparing,
 * so values built by the parser fit the comparison. Both methods switch over the same set of
 * kinds.
 */
using System;
using Microsoft.Win32;
using System.Runtime.CompilerServices;


namespace JaldeMex.SymbolSharing.Utility
{
        public static partial class Utilities
        {
        /// <summary>
        /// Casting through dynamic defers each conversion to run time. Each operand must therefore
        /// hold something the runtime binder can convert to the case's type. A null, or a string
        /// given for SInt32, throws RuntimeBinderException instead of returning false.
        /// </summary>
        public static bool TypedValue1IsLowerThanValue2(object Value1, object Value2,DataTypeKind ForType)
        {
            switch (ForType)
            {
                case DataTypeKind.Bit:                    
                    // Bit values are held as int 0 or 1, so 0 < 1 is the only Bit pair that yields
                    // true.
                    return  (int)(dynamic)Value1 < (int)(dynamic)Value2;
               
                case DataTypeKind.Char:                   
                    return (char)(dynamic)Value1 < (char)(dynamic)Value2;

                case DataTypeKind.BitField:                  
                    return (UInt64)(dynamic)Value1 < (UInt64)(dynamic)Value2;
                 
                case DataTypeKind.BitString:                 
                    return (UInt64)(dynamic)Value1 < (UInt64)(dynamic)Value2; ;

                case DataTypeKind.SInt8:                   
                    return (sbyte)(dynamic)Value1 < (sbyte)(dynamic)Value2; ;

                case DataTypeKind.SInt16:                   
                    return (Int16)(dynamic)Value1 < (Int16)(dynamic)Value2; ;

                case DataTypeKind.SInt32:                
                    return (Int32)(dynamic)Value1 < (Int32)(dynamic)Value2; ;

                case DataTypeKind.SInt64:                    
                    return (Int64)(dynamic)Value1 < (Int64)(dynamic)Value2; ;

                case DataTypeKind.UInt8:                  
                    return (byte)(dynamic)Value1 < (byte)(dynamic)Value2;;

                case DataTypeKind.UInt16:
                    return (UInt16)(dynamic)Value1 < (UInt16)(dynamic)Value2; ;

                case DataTypeKind.UInt32:                    
                    return (UInt32)(dynamic)Value1 < (UInt32)(dynamic)Value2; ;

                case DataTypeKind.UInt64:                    
                    return (UInt64)(dynamic)Value1 < (UInt64)(dynamic)Value2; ;

                case DataTypeKind.Float16:                    
                    // Float16 is compared as float, matching the float that MakeValueForType
                    // produces for it.
                    return (float)(dynamic)Value1 < (float)(dynamic)Value2;

                case DataTypeKind.Float32:                    
                    return (float)(dynamic)Value1 < (float)(dynamic)Value2; ;

                case DataTypeKind.Float64:                    
                    return (double)(dynamic)Value1 < (double)(dynamic)Value2; ;

                case DataTypeKind.String:
                case DataTypeKind.UnicodeString:
                case DataTypeKind.IECDate:
                case DataTypeKind.IECTime:
                case DataTypeKind.IECTimeOfDay:
                case DataTypeKind.IECDateAndTime:                    
                    // String.CompareTo returns a negative number rather than exactly -1 for "less
                    // than", so this test relies only on the sign of the value it gives. The comparison is
                    // culture-sensitive, so date and time text orders by characters, not by the
                    // moment it names.
                    return ((string)(dynamic)Value1).CompareTo((string)(dynamic)Value2) < 0;

                // An unlisted kind answers false, so neither value counts as lower than the other.
                default:                   
                    return false;
            }
        }
    
        public static object MakeValueForType(string Text, DataTypeKind ForType)
        {
            // Blank text is rejected for every kind, including the string kinds, so those kinds
            // cannot hold whitespace-only text.
            if (string.IsNullOrWhiteSpace(Text))
            {
                throw new ArgumentNullException("Text");
            }
            switch (ForType)
            {
                case DataTypeKind.Bit:                    
                    // ToUpper follows the current culture, so "true" and "True" both give 1. Words
                    // are tried before digits. "1" and "0" must match exactly, so " 1" with a
                    // leading space reaches the exception.
                    if (Text.ToUpper() == "TRUE")  
                    {
                        return 1;
                    }
                    if(Text.ToUpper() == "FALSE")
                    {
                        return 0;
                    }
                    if(Text == "1")
                    {
                        return 1;
                    }
                    if(Text == "0")
                    {
                        return 0;
                    }
                    throw new Exception("Bad Bit Value");

                case DataTypeKind.Char:                    
                    // Convert.ToChar accepts only text of exactly one character, so "ab" throws
                    // FormatException.
                    return Convert.ToChar(Text); ;

                case DataTypeKind.BitField:                    
                    // Numeric text is parsed with the current culture. Non-numeric text throws
                    // FormatException, and a value outside the type's range throws
                    // OverflowException; for example, "-1" fails here.
                    return Convert.ToUInt64(Text); ;

                case DataTypeKind.BitString:
                    return Convert.ToUInt64(Text); ;

                case DataTypeKind.SInt8:                    
                    return Convert.ToSByte(Text); ;

                case DataTypeKind.SInt16:                    
                    return Convert.ToInt16(Text); ;

                case DataTypeKind.SInt32:                    
                    return Convert.ToInt32(Text); ;

                case DataTypeKind.SInt64:                    
                    return Convert.ToInt64(Text); ;

                case DataTypeKind.UInt8:                   
                    // The text "300" overflows a byte and throws OverflowException instead of
                    // wrapping around.
                    return Convert.ToByte(Text); ;

                case DataTypeKind.UInt16:
                    return Convert.ToUInt16(Text); ;

                case DataTypeKind.UInt32:                    
                    return Convert.ToUInt32(Text); ;

                case DataTypeKind.UInt64:                    
                    return Convert.ToUInt64(Text); ;

                case DataTypeKind.Float16:                   
                    // Float16 has no separate parse path here; it is read as a 32-bit float.
                    return Convert.ToSingle(Text); ;

                case DataTypeKind.Float32:                    
                    return Convert.ToSingle(Text); ;

                case DataTypeKind.Float64:                   
                    return Convert.ToDouble(Text); ;

                case DataTypeKind.String:
                case DataTypeKind.UnicodeString:
                case DataTypeKind.IECDate:
                case DataTypeKind.IECTime:
                case DataTypeKind.IECTimeOfDay:
                case DataTypeKind.IECDateAndTime:
                    // The text is returned as given, with no trimming or date validation, so later
                    // comparisons use these exact characters.
                    return Text;
                default:
                    // An unknown kind throws, and the offending text is passed as the exception's
                    // parameter name.
                    throw new ArgumentOutOfRangeException(Text,"Bad DataTypeKind Value");
            }
        }

    }
}
