namespace Bellero.Core.Events
{
    /// <summary>
    /// Navigates the editor to the object an identifier names.
    /// </summary>
    public interface IJumpToObjectNavigationManager
    {
        void NavigateToObject(NavigationObjectIdentifier objectIdentifier);
    }
}
