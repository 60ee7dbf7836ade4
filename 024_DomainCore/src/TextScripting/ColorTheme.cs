/*
 * Light, with value 3, is a separate member from LightTheme, with value 0.
 */
namespace Domain.Core.TextScripting
{
	public enum ColorTheme
    {
        LightTheme,
        DarkTheme,
        HighContrast,
        Light
    }
}
