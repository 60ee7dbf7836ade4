namespace Domain.Core.Common
{
	/// <summary>
	/// Specifies a set of predefined variable types.
	/// The descriptions are specified as "string <- datatype type in other source"
	/// used in driver tag addtessing.
	/// </summary>
	public enum VariableTypes
	{
		/// <summary>
		/// Values are explicit and NONE is zero, so an unset value reads as NONE; the names follow
		/// IEC 61131-3 elementary data types.
		/// </summary>
		NONE = 0,
		BOOL = 1,
		SINT = 2,
		USINT = 3,
		BYTE = 4,
		INT = 5,
		UINT = 6,
		WORD = 7,
		DINT = 8,
		UDINT = 9,
		DWORD = 10,
		LINT = 11,
		ULINT = 12,
		LWORD = 13,
		REAL = 14,
		LREAL = 15,
		STRING = 16,
		WSTRING = 17,
		TIME = 18,
		DATE = 19,
		TIME_OF_DAY = 20,
		DATE_AND_TIME = 21
	}

}
