/*
 * Horizontal alignment codes; Stretch's 3 equals Left | Right.
 */
namespace Domain.Core.ScreenDesign.Internals
{
	internal enum ObjectAlignmentH
	{
		Left = 1,
		Right = 2,
		Center = 4,
		Stretch = 3
	}
}
