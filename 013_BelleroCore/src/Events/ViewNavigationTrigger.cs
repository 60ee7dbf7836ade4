namespace Bellero.Core.Events
{
    /// <summary>
    /// What caused a view to be shown or an object to be selected.
    /// </summary>
    public enum ViewNavigationTrigger
    {
        OnLoad,
        JumpToObject
    }
}
