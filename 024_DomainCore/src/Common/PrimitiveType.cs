namespace Domain.Core.Common
{
	/// <summary>
	/// Specifies a set of predefined type codes.
	/// used for value type conversion
	/// </summary>
	public enum PrimitiveType
	{
		/// <summary>
		/// Values follow System.TypeCode numbering, so a cast from TypeCode gives the matching
		/// member; Date, Time, TimeOfDay and Guid start at 101 to stay clear of that range.
		/// </summary>
		None,
		Boolean = 3,
		SByte = 5,
		Byte = 6,
		Int16 = 7,
		Int32 = 9,
		Int64 = 11,
		UInt16 = 8,
		UInt32 = 10,
		UInt64 = 12,
		Single = 13, // float
		Double = 14,
		Decimal = 15,
		String = 18,
		DateTime = 16,
		// GUI audit tool custom datatype
		Date = 101,
		Time = 102,
		TimeOfDay = 103,
		Guid = 104,
		Any,
		Array,
		BOOLEAN,
		Bit,
		Bool,
		ByteArray,
		Char,
		DateAndTime,
		Dictionary,
		DoubleDecimal,
		DoubleFloat,
		ElapsedTime,
		Enum,
		Float,
		Int,
		Integer,
		InvalidUserType,
		Long,
		MultipleValue,
		NONETYPE,
		Null,
		Number,
		ObjectMetadata,
		RecipeTime,
		STRING,
		SignedInteger,
		SingleDecimal,
		SingleFloat,
		StringResource,
		Text,
		TimeOnly,
		TimeSpan,
		Timestamp,
		UDT,
		Undefined,
		UnicodeChar,
		Unknown,
		UnlimitedText,
		UserDefinedInt,
		UserDefinedString,
		Void,
		Word,
		YesNo,
		// A value kept encrypted (e.g. a password), edited as text.
		IsEncrypted
	}

}
