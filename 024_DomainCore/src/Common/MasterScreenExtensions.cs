using System;
using System.Linq;
using Domain.Core.PropertySystem;
using Domain.Core.ScreenDesign;

namespace Domain.Core.Common
{
	/// <summary>
	/// Provides extension methods for <see cref="Domain.Core.ScreenDesign.MasterScreen" />.
	/// </summary>
	public static class MasterScreenExtensions
	{
		/// <summary>
		/// These are the child paths where each master screen layout keeps its navigation switches.
		/// </summary>
		private const string LeftNavigationSwitchStackPanel = "_MainScreen._LeftGrid._StackPanel";
		private const string IconScreenNavigationSwitchAbsolutePath = "_MainScreen.ScrollViewer1.Body1";
		private const string NavigationId = nameof(NavigationId);

		/// <summary>
		/// Finds a navigation switch on specified <paramref name="masterScreen" /> with specified id.
		/// </summary>
		/// <param name="masterScreen">Specify the master screen.</param>
		/// <param name="id">Specify the navigation id.</param>
		/// <returns>Returns the navigation switch; or <c>null</c> if not found.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="masterScreen" /> is <c>null</c>.</exception>
		public static PropertyObject GetNavigationSwitchById(this MasterScreen masterScreen, int id)
		{
			if (masterScreen == null)
				throw new ArgumentNullException(nameof(masterScreen));

            PropertyObject navigation;

			// Only Left and Icon layouts have navigation switches; any other type gives null.
			switch (masterScreen.MasterScreenType)
			{
				case NavigationType.Left:
					navigation = masterScreen.Children[LeftNavigationSwitchStackPanel];
					break;
				case NavigationType.Icon:
					navigation = masterScreen.Children[IconScreenNavigationSwitchAbsolutePath];
					break;
				default:
					navigation = null;
					break;
			}

			if (navigation == null)
				return null;

			// The first child whose NavigationId equals id is returned. Equals compares the boxed
			// value, so an id stored as another numeric type such as long does not match the int.
			return navigation.Children
				.Select(navigationSwitch => new
				{
					navigationSwitch,
					navigationId = navigationSwitch.GetValue(NavigationId)
				})
				.Where(b => b.navigationId != null && b.navigationId.Equals(id))
				.Select(b => b.navigationSwitch)
				.FirstOrDefault();
		}
	}
}
