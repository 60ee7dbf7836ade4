/*
 * Property statuses; Available comes first, so it is the default value 0.
 */
namespace Domain.Core.ValidationSystem
{
	public enum PropertyStatus
    {
        Available,
        Disabled,
        ShowInstanceSetToFalse,
        Hidden,
        Default,
        Enabled,
        Inherited,
        None,
        Own,
        ReadOnly,
        Unavailable
    }
}
