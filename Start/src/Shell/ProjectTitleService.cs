using System.Configuration;
using Bellero.Core;
using Bellero.Core.ApplicationServices;

namespace Bellero.Start.Shell
{
    /// <summary>
    /// The main window's title: the application's name (AppName setting), then the open project's.
    /// </summary>
    public sealed class ProjectTitleService : BindableBase, IProjectTitleService
    {
        private static readonly string AppName = ConfigurationManager.AppSettings["AppName"];

        private string _title = AppName;

        public string Title
        {
            get => _title;
            private set => SetProperty(ref _title, value);
        }

        public void SetProjectTitle(string projectTitleName)
        {
            Title = string.IsNullOrEmpty(projectTitleName) ? AppName : projectTitleName + " - " + AppName;
        }
    }
}
