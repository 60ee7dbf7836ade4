namespace Domain.Core.ConverterManagement
{
	/// <summary>
	/// Define Converter Type
	/// </summary>
	public enum ConverterType
	{
		/// <summary>
		/// The values are explicit, so reordering does not change stored numbers.
		/// </summary>
		Unit = 0,
		Scale = 1,
		Range = 2,
		Expression = 3,
		BiState,
		Generic,
		Normal,
		RangeList,
		ThreeState,
		Format
	}
}
