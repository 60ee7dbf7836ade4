using System;
using System.Windows;

namespace JaldeMex.SymbolSharing.Utility
{
	/// <summary>
	/// Provides common methods for various problems
	/// </summary>
	public static partial class Utilities
    {
		/// <summary>
		/// Converts an IEC61131 elementary data type to a DataTypeKind. By default strict types must be used, so that unknown types are rejected.
		/// </summary>
		/// <param name="Value">The name of the data type.</param>
		/// <param name="Strict">if set to <c>true</c> then an unknown type throws, otherwise NotDefined is returned.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">If Value is null</exception>
		/// <exception cref="ArgumentOutOfRangeException">If value doesn't match any known or supported type.</exception>
		public static DataTypeKind	ConvertIEC61131SimpleDataTypeToBrickDataType(string Value, bool Strict = true)
		{
			// A blank or whitespace-only name is reported as ArgumentNullException, not only a
			// null one.
			if (string.IsNullOrWhiteSpace(Value))
			{
				throw new ArgumentNullException("Value");
			}

			DataTypeKind	Kind = DataTypeKind.Invalid;

			// Matching is case-insensitive, so "dint", "Dint" and "DINT" all give SInt32. ToUpper
			// uses the current culture.
			switch (Value.ToUpper())
			{
				case "BOOL":
					Kind = DataTypeKind.Bit;
					break;
				// BITSTRING maps to the BitString kind, for which BitSize gives 64.
				case "BITSTRING":
					Kind = DataTypeKind.BitString;
					break;
				case "BYTE":
					Kind = DataTypeKind.UInt8;
					break;
				case "CHAR":
					Kind = DataTypeKind.Char;
					break;
				case "WORD":
					Kind = DataTypeKind.UInt16;
					break;
				case "DWORD":
					Kind = DataTypeKind.UInt32;
					break;
				case "LWORD":
					Kind = DataTypeKind.UInt64;
					break;
				case "SINT":
					Kind = DataTypeKind.SInt8;
					break;
				case "INT":
					Kind = DataTypeKind.SInt16;
					break;
				case "DINT":
					Kind = DataTypeKind.SInt32;
					break;
				case "LINT":
					Kind = DataTypeKind.SInt64;
					break;
				case "USINT":
					Kind = DataTypeKind.UInt8;
					break;
				case "UINT":
					Kind = DataTypeKind.UInt16;
					break;
				case "UDINT":
					Kind = DataTypeKind.UInt32;
					break;
				case "ULINT":
					Kind = DataTypeKind.UInt64;
					break;
				case "REAL":
					Kind = DataTypeKind.Float32;
					break;
				case "LREAL":
					Kind = DataTypeKind.Float64;
					break;
				case "STRING":
					Kind = DataTypeKind.String;
					break;
				case "WSTRING":
					Kind = DataTypeKind.UnicodeString;
					break;
				case "DATE":
					Kind = DataTypeKind.IECDate;
					break;
				case "TIME":
					Kind = DataTypeKind.IECTime;
					break;
				case "TIME_OF_DAY":
				case "TOD":
					Kind = DataTypeKind.IECTimeOfDay;
					break;
				case "DATE_AND_TIME":
				case "DT":
					Kind = DataTypeKind.IECDateAndTime;
					break;
				default:
					if (true == Strict)
					{
						// The first argument is the parameter name, so the type text itself is
						// reported as that name. The message is Value followed directly by "Is
						// not...", with no space between them.
						throw new ArgumentOutOfRangeException(Value, Value + "Is not a supported or recognized IEC61131 data type");
					}
					else
					{
						// The NotDefined result is separate from the Invalid start value, so
						// callers in lenient mode can tell an unknown name apart from a failed
						// mapping.
						Kind = DataTypeKind.NotDefined;
					}
					break;
			}

			return Kind;
		}

		/// <summary>
		/// Converts the item name to IEC compatible name.
		/// </summary>
		/// <param name="TheName">The name to convert</param>
		/// <returns>The modified name that complies with the IEC61131-3 rules</returns>
		public static string	MakeItemNameIECCompatibleName(this string TheName)
		{
			// Each Replace returns a new string, so the order of the steps does not matter; every
			// listed character becomes exactly one underscore, and the length stays the same.
			// Example: "Motor[1].Speed" becomes "Motor_1__Speed". A null TheName throws
			// NullReferenceException at the first Replace.
			string		ConvertedName = TheName;

			ConvertedName = ConvertedName.Replace('[', '_');
			ConvertedName = ConvertedName.Replace(']', '_');
			ConvertedName = ConvertedName.Replace('<', '_');
			ConvertedName = ConvertedName.Replace('>', '_');
			ConvertedName = ConvertedName.Replace('{', '_');
			ConvertedName = ConvertedName.Replace('}', '_');
			ConvertedName = ConvertedName.Replace("(", "_");
			ConvertedName = ConvertedName.Replace(")", "_");
			ConvertedName = ConvertedName.Replace(',', '_');
			ConvertedName = ConvertedName.Replace(';', '_');
			ConvertedName = ConvertedName.Replace('.', '_');
			ConvertedName = ConvertedName.Replace(':', '_');
			ConvertedName = ConvertedName.Replace('-', '_');
			ConvertedName = ConvertedName.Replace('+', '_');
			ConvertedName = ConvertedName.Replace('*', '_');
			ConvertedName = ConvertedName.Replace('/', '_');
			ConvertedName = ConvertedName.Replace("=", "_");
			ConvertedName = ConvertedName.Replace('\\', '_');
			ConvertedName = ConvertedName.Replace('^', '_');
			ConvertedName = ConvertedName.Replace('#', '_');
			ConvertedName = ConvertedName.Replace('%', '_');
			ConvertedName = ConvertedName.Replace('$', '_');
			ConvertedName = ConvertedName.Replace('&', '_');
			ConvertedName = ConvertedName.Replace('|', '_');
			ConvertedName = ConvertedName.Replace('@', '_');
			ConvertedName = ConvertedName.Replace('~', '_');
			ConvertedName = ConvertedName.Replace("°", "_");
			ConvertedName = ConvertedName.Replace("%", "_");
			ConvertedName = ConvertedName.Replace(" ", "_");
			ConvertedName = ConvertedName.Replace("?", "_");
			ConvertedName = ConvertedName.Replace("!", "_");
			ConvertedName = ConvertedName.Replace("'", "_");
			ConvertedName = ConvertedName.Replace("`", "_");
			ConvertedName = ConvertedName.Replace("\"", "_");

			return ConvertedName;
		}

		/// <summary>
		/// The first name the enumeration declares for the value. The engine's enumerations also give their values the
		/// names the format modules use, and ToString may return any of a value's names.
		/// </summary>
		/// <param name="Value">The enumeration value</param>
		/// <returns>The declared name written first, or ToString for a value with no name of its own</returns>
		public static string	PrimaryName(this Enum Value)
		{
			System.Reflection.FieldInfo	First = null;
			foreach (System.Reflection.FieldInfo Member in Value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
			{
				// Field tokens follow the declaration order.
				if (Member.GetValue(null).Equals(Value) && (First == null || Member.MetadataToken < First.MetadataToken))
				{
					First = Member;
				}
			}
			return (First != null) ? First.Name : Value.ToString();
		}

		/// <summary>
		/// Verifies if an IOItem name is IEC compatible. This method does not throw exceptions.
		/// </summary>
		/// <param name="TheName">Name of the item to verify.</param>
		/// <returns>true if no character is invalid</returns>
		public static bool		IsItemNameIECCompatible(string TheName)
		{
			// Either test alone covers null and empty; a whitespace-only name also returns false
			// here, so a blank name is never reported as compatible.
			if (string.IsNullOrEmpty(TheName) == true || string.IsNullOrWhiteSpace(TheName) == true)
			{
				return (false);
			}

			// Only the characters held in _ForbiddenIECChars count as offending, so this check
			// agrees with MakeItemNameIECCompatibleName only as far as that set matches the
			// characters replaced there.
			int		OffendingCharPos = TheName.IndexOfAny(_ForbiddenIECChars);

			return (OffendingCharPos == -1);
		}

		/// <summary>
		/// Returns the number of bit per element for the specified type
		/// </summary>
		/// <param name="ForType">For type.</param>
		/// <returns>-1 if the type is invalid</returns>
		public static int		BitSize(DataTypeKind ForType)
		{
			// Kinds not listed here, such as String, Char-based strings and the IEC date and time
			// kinds, fall through to -1, so callers must check for -1 before using the size in
			// arithmetic.
			switch (ForType)
			{
				case DataTypeKind.Bit:
					return 1;
				case DataTypeKind.BitField:
					return 64;
				case DataTypeKind.BitString:
					return 64;
				case DataTypeKind.Char:
					return 8;
				case DataTypeKind.SInt8:
					return 8;
				case DataTypeKind.SInt16:
					return 16;
				case DataTypeKind.SInt32:
					return 32;
				case DataTypeKind.SInt64:
					return 64;
				case DataTypeKind.UInt8:
					return 8;
				case DataTypeKind.UInt16:
					return 16;
				case DataTypeKind.UInt32:
					return 32;
				case DataTypeKind.UInt64:
					return 64;
				case DataTypeKind.Float16:
					return 16;
				case DataTypeKind.Float32:
					return 32;
				case DataTypeKind.Float64:
					return 64;
			}

			return -1;
		}

		/// <summary>
		/// Validates the new value and control if it fits in the specified type
		/// </summary>
		/// <param name="Value">The Value.</param>
		/// <param name="ForType">For type.</param>
		/// <returns>True if type is OK</returns>
		public static bool		ValidateDynamicDataTypeKind(dynamic Value, DataTypeKind ForType)
		{
			// A null Value fails here at run time, because the dynamic call has no object to bind
			// to; the method does not return false for null.
			TypeCode	TheCode = Value.GetTypeCode();

			switch (ForType)
			{
				case DataTypeKind.Bit:
					return TypeCode.Boolean == TheCode;
				case DataTypeKind.BitField:
					return TypeCode.UInt64 == TheCode;
				case DataTypeKind.BitString:
					return TypeCode.UInt64 == TheCode;
				case DataTypeKind.Char:
					return TypeCode.Char == TheCode;
				case DataTypeKind.SInt8:
					return TypeCode.SByte == TheCode;
				case DataTypeKind.SInt16:
					return TypeCode.Int16 == TheCode;
				case DataTypeKind.SInt32:
					return TypeCode.Int32 == TheCode;
				case DataTypeKind.SInt64:
					return TypeCode.Int64 == TheCode;
				case DataTypeKind.UInt8:
					return TypeCode.Byte == TheCode;
				case DataTypeKind.UInt16:
					return TypeCode.UInt16 == TheCode;
				case DataTypeKind.UInt32:
					return TypeCode.UInt32 == TheCode;
				case DataTypeKind.UInt64:
					return TypeCode.UInt64 == TheCode;
				// Float16 accepts a Single, since .NET Framework 4.6.1 has no 16-bit
				// floating-point TypeCode.
				case DataTypeKind.Float16:
					return TypeCode.Single == TheCode;
				case DataTypeKind.Float32:
					return TypeCode.Single == TheCode;
				case DataTypeKind.Float64:
					return TypeCode.Double == TheCode;
				case DataTypeKind.String:
				case DataTypeKind.UnicodeString:
				case DataTypeKind.IECDate:
				case DataTypeKind.IECTime:
				case DataTypeKind.IECTimeOfDay:
				case DataTypeKind.IECDateAndTime:
					// Strings and the IEC date and time kinds are carried as text, so only the
					// type is checked here, not the format.
					return TypeCode.String == TheCode;
				default:
					return false;
			}
		}

		/// <summary>
		/// Tests if the supplied values are equal when converted to the type specified.
		/// </summary>
		/// <param name="Value1">The value1.</param>
		/// <param name="Value2">The value2.</param>
		/// <param name="ForType">For type.</param>
		/// <returns>True if both values are identical. Conversion errors will be re-exported to the caller.</returns>
		public static bool		TypedValuesAreEqual(dynamic Value1, dynamic Value2, DataTypeKind ForType)
		{
			// The dynamic casts are run-time conversions. For example, an int 5 cast to SByte
			// succeeds, but a string cast to Int32 throws RuntimeBinderException, which reaches
			// the caller.
			switch (ForType)
			{
				case DataTypeKind.Bit:
					return ((bool) Value1) == ((bool) Value2);
				case DataTypeKind.BitField:
					return ((UInt64) Value1) == ((UInt64) Value2);
				case DataTypeKind.BitString:
					return ((UInt64) Value1) == ((UInt64) Value2);
				case DataTypeKind.Char:
					return ((char) Value1) == ((char) Value2);
				case DataTypeKind.SInt8:
					return ((SByte) Value1) == ((SByte) Value2);
				case DataTypeKind.SInt16:
					return ((Int16) Value1) == ((Int16) Value2);
				case DataTypeKind.SInt32:
					return ((Int32) Value1) == ((Int32) Value2);
				case DataTypeKind.SInt64:
					return ((Int64) Value1) == ((Int64) Value2);
				case DataTypeKind.UInt8:
					return ((byte) Value1) == (byte) Value2;
				case DataTypeKind.UInt16:
					return ((UInt16) Value1) == ((UInt16) Value2);
				case DataTypeKind.UInt32:
					return ((UInt32) Value1) == ((UInt32) Value2);
				case DataTypeKind.UInt64:
					return ((UInt64) Value1) == ((UInt64) Value2);
				case DataTypeKind.Float16:
					// Both operands are compared as 32-bit floats, so NaN is never equal to
					// itself, and exact equality is required.
					return ((float) Value1) == ((float) Value2);
				case DataTypeKind.Float32:
					return ((float) Value1) == ((float) Value2);
				case DataTypeKind.Float64:
					return ((double) Value1) == ((double) Value2);
				case DataTypeKind.String:
				case DataTypeKind.UnicodeString:
				case DataTypeKind.IECDate:
				case DataTypeKind.IECTime:
				case DataTypeKind.IECTimeOfDay:
				case DataTypeKind.IECDateAndTime:
					// String comparison is ordinal and case-sensitive, and two null strings count
					// as equal.
					return ((string) Value1) == ((string) Value2);
				default:
					// Unknown kinds always compare as unequal, even when the two values are the
					// same.
					return false;
			}
		}
	}
}
