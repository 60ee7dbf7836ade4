namespace Domain.Core.DataLoggingManagement
{
	/// <summary>
	/// Specifies the condition of logging.
	/// </summary>
	public enum Condition
	{
		/// <summary>
		/// When the value of variable is TRUE or NOT EMPTY or NOT ZERO or like.
		/// </summary>
		On,
		/// <summary>
		/// When the value of variable is FALSE or EMPTY or ZERO or like.
		/// </summary>
		Off,
		/// <summary>
		/// When the value of variable change
		/// </summary>
		OnChange
	}
}
