namespace Bellero.Core.BindingManagement
{
    /// <summary>
    /// Chooses the screen and content a binding refers to when a project holds more than one
    /// screen.
    /// </summary>
    public interface IMultipleScreenBindingSelector
    {
        /// <summary>
        /// For multipe screen screen id and content id is combined and stored as 32 bit integer where initial 16 bit holds screen id and rest 16 bit is for content id
        /// for single screen this will be combination of screen id and zero
        /// </summary>
        int ScreenOrContentId { get; set; }

        /// <summary>
        /// For multiple screen this will be Single or Multiple
        /// for single screen this will be Current Screen Only
        /// </summary>
        string SelectedScreenOption { get; set; }
    }
}
