namespace Domain.Core.ConverterManagement
{
	/// <summary>
	/// Represent the data type of range value of a range element
	/// </summary>
	public enum RangeDataType
	{
		/// <summary>
		/// The values are explicit, so reordering does not change stored numbers.
		/// </summary>
		Boolean = 0,
		Numeric = 1,
		String = 2,
		Datetime = 3,
		ColorId = 4,
		ColorCode = 5,
		LanguageText = 6,
		Int32,
		Int64,
		Number,
		Percent,
		Text,
		Time
	}
}
