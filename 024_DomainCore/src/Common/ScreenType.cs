namespace Domain.Core.Common
{
	/// <summary>
	/// Define the screen type
	/// </summary>
	public enum ScreenType
	{
		/// <summary>
		/// The values are explicit, so reordering does not change stored numbers.
		/// </summary>
		Screen = 0,
		MasterScreen = 1,
		Content = 2,
	}
}
