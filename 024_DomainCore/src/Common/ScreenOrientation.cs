namespace Domain.Core.Common
{
	/// <summary>
	/// Enumeration to define the direction of screen.
	/// </summary>
	public enum ScreenOrientation
	{
		/// <summary>
		/// Landscape is zero and so is the default.
		/// </summary>
		Landscape,
		Portrait
	}
}
