namespace Domain.Core.Common
{
	/// <summary>
	/// Ascending: "A"
	/// Descending: "D"
	/// </summary>
	public enum SortDirection
	{
		/// <summary>
		/// Ascending is zero and so is the default.
		/// </summary>
		Ascending,
		Descending
	}
}
