namespace Bellero.Core.ViewManagement
{
    /// <summary>
    /// Views of the shell that exist once, outside any document.
    /// </summary>
    public enum GlobalView
    {
        Properties
    }

    /// <summary>
    /// Shows a global view of the shell.
    /// </summary>
    public interface IGlobalViewNavigationService
    {
        void ShowGlobalView(GlobalView globalView);
    }
}
