namespace BelleRo.ScreenDesigner.Core.Contracts
{
	/// <summary>
	/// The state of a drag of elements, told to their container.
	/// </summary>
	public enum DraggingState
	{
		/// <summary>The mouse has moved far enough for the press to be a drag.</summary>
		Started,

		/// <summary>The mouse was released or the capture was lost.</summary>
		Completed,
	}
}
