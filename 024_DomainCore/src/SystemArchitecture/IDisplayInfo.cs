/*
 * Pairs an item's internal Name with the DisplayName shown for it.
 */
namespace Domain.Core.SystemArchitecture
{
	public interface IDisplayInfo
    {
        string DisplayName { get; }
        string Name { get; }
    }
}
