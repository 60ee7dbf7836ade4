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
		OnValueChange,
		// The names the logging generator gives the three kinds: a script-triggered group gets no
		// generated trigger.
		None = Script,
		PeriodicTrigger = Periodic,
		ValueChangeTrigger = ValueChange
	}
}
