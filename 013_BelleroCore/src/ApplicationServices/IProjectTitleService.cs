namespace Bellero.Core.ApplicationServices
{
    /// <summary>
    /// Sets the project name shown in the title of the main window.
    /// </summary>
    public interface IProjectTitleService
    {
        /// <summary>
        /// Sets the project title.
        /// </summary>
        /// <param name="projectTitleName">Name of the project title.</param>
        void SetProjectTitle(string projectTitleName);
    }
}
