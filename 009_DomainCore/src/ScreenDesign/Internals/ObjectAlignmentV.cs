/*
 * Vertical codes 32, 64 and 128 avoid the horizontal bits; Stretch reuses 3.
 */
namespace Domain.Core.ScreenDesign.Internals
{
	internal enum ObjectAlignmentV
	{
		Top = 32,
		Bottom = 64,
		Middle = 0x80,
		Stretch = 3
	}
}
