namespace Domain.Core.DataLoggingManagement
{
	/// <summary>
	/// Specifies the method of logging trigger.
	/// </summary>
	public enum ConditionType
	{
		/// <summary>
		/// When the value is changed.
		/// </summary>
		ValueChange,
		/// <summary>
		/// When the interval of time is occurred.
		/// </summary>
		Periodic,
		/// <summary>
		/// When the script section expression evaluated TRUE.
		/// </summary>
		Script,
		None,
		OnValueChange,
		PeriodicTrigger,
		ValueChangeTrigger
	}
}
