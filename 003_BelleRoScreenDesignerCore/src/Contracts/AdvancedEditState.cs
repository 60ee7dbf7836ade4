namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// The state of an advanced edit executor after a mouse event. The manager commits an Edited
	/// executor and clears a Canceled one; any other state keeps the executor active.
	/// </summary>
	public enum AdvancedEditState
	{
		/// <summary>Nothing has been edited yet.</summary>
		None,

		/// <summary>The edit is in progress.</summary>
		Editing,

		/// <summary>The edit is finished and is committed.</summary>
		Edited,

		/// <summary>The edit is given up and rolled back.</summary>
		Canceled,

		/// <summary>A step of the edit ended; the executor stays active.</summary>
		End,
	}
}
