namespace Domain.Core.Common
{
	/// <summary>
	/// Define the level of change for a value of a property
	/// </summary>
	public enum PatchOperationType
	{
		/// <summary>
		/// Values are implicit, so any stored number depends on this order.
		/// </summary>
		Add,
		Remove,
		Replace,
		Move,
		Update
	}
}
