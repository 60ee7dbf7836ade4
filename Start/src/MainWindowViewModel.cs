using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using Bellero.Core;
using Bellero.Core.ApplicationServices;
using Bellero.Core.Events;
using Bellero.Core.Password;
using Bellero.Start.Shell;
using Bellero.Start.Views;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Helpers;
using BelleRo.ScreenDesigner.Core.Editor;
using Domain.Core.Common;
using Domain.Core.ProjectManagement;

namespace Bellero.Start
{
    /// <summary>
    /// The main window's commands: create a project from the first template, open a project file, save it (under a
    /// new name with Save As or when it has none yet), pick the screen editor's tool. The explorer is reloaded whenever a
    /// project opens.
    /// </summary>
    public sealed class MainWindowViewModel : BindableBase
    {
        private readonly IUIServiceProvider _uiServiceProvider;
        private readonly IProjectService _projectService;
        private readonly IEventManager _eventManager;
        private readonly IDialogService _dialogService;
        private readonly IMessageDialogService _messageDialogService;
        private string _projectPath;
        private bool _isProjectOpen;

        public MainWindowViewModel(IUIServiceProvider uiServiceProvider)
        {
            _uiServiceProvider = uiServiceProvider;
            var domain = uiServiceProvider.Resolve<IDomainServiceProvider>();
            _projectService = domain.GetService<IProjectService>();
            _eventManager = domain.GetService<IEventManager>();
            _dialogService = uiServiceProvider.Resolve<IDialogService>();
            _messageDialogService = uiServiceProvider.Resolve<IMessageDialogService>();
            Progress = uiServiceProvider.Resolve<ProgressService>();
            Notifications = uiServiceProvider.Resolve<StatusNotificationService>();
            StartPage = uiServiceProvider.Resolve<StartPageManager>();
            TitleService = uiServiceProvider.Resolve<ProjectTitleService>();
            Navigation = uiServiceProvider.Resolve<GlobalViewNavigationService>();

            NewProjectCommand = new DelegateCommand(_ => RunAsync(CreateProjectAsync));
            OpenProjectCommand = new DelegateCommand(_ => RunAsync(OpenProjectAsync));
            SaveProjectCommand = new DelegateCommand(_ => RunAsync(() => SaveProjectAsync(_projectPath)), _ => _isProjectOpen);
            SaveProjectAsCommand = new DelegateCommand(_ => RunAsync(() => SaveProjectAsync(null)), _ => _isProjectOpen);
            SelectToolCommand = new DelegateCommand(tool => AdvancedEditManager.Instance.ToolName = (string)tool);
            _eventManager.Subscribe<NavigateToViewEventArgs>(OnNavigateToView);
            StartPage.ShowStartPage();
        }

        public DelegateCommand NewProjectCommand { get; }

        public DelegateCommand OpenProjectCommand { get; }

        public DelegateCommand SaveProjectCommand { get; }

        public DelegateCommand SaveProjectAsCommand { get; }

        /// <summary>
        /// Sets the screen editor's tool: a click on the screen then draws an object of that type there.
        /// </summary>
        public DelegateCommand SelectToolCommand { get; }

        public IReadOnlyList<string> Tools => ScreenElementFactory.ToolNames;

        public ProgressService Progress { get; }

        public StatusNotificationService Notifications { get; }

        public StartPageManager StartPage { get; }

        public ProjectTitleService TitleService { get; }

        public GlobalViewNavigationService Navigation { get; }

        private ProjectExplorerViewModel Explorer => (ProjectExplorerViewModel)_uiServiceProvider.Resolve<object>(ShellScreenController.ExplorerKey.ViewModelKey);

        private ScreenEditorViewModel ScreenEditor => (ScreenEditorViewModel)_uiServiceProvider.Resolve<object>(ShellScreenController.ScreenEditorKey.ViewModelKey);

        private async Task CreateProjectAsync()
        {
            await CloseProjectAsync().ConfigureAwait(true);
            var template = _projectService.GetProjectTemplates(ResourceHelper.ApplicationLanguage).First();
            using (Progress.StartProgress(template.ProjectTemplateDisplayName, true))
            {
                await _projectService.CreateProjectAsync(template).ConfigureAwait(true);
            }

            _eventManager.Publish(new ProjectCreatedEventArgs());
            await OnProjectOpenedAsync(null, template.ProjectTemplateDisplayName).ConfigureAwait(true);
        }

        private async Task OpenProjectAsync()
        {
            var extension = _uiServiceProvider.Resolve<IDomainServiceProvider>().GetService<IAppEnvService>().ProjectFileExtension;
            var path = _dialogService.ShowOpenFileDialog(new OpenFileDialogOptions { Filter = $"Project (*{extension})|*{extension}" }).FirstOrDefault();
            if (path == null)
            {
                return;
            }

            await CloseProjectAsync().ConfigureAwait(true);
            OpenProjectResult result;
            using (Progress.StartProgress(Path.GetFileName(path)))
            {
                result = await _projectService.OpenProjectAsync(path, RequestPassword, ApproveMigration,
                    new ProgressReporter(e => Progress.UpdateProgress((int)e.Value, e.Message))).ConfigureAwait(true);
            }

            if (result.Status != ProjectOpenState.Opened)
            {
                _messageDialogService.ShowMessageDialog(MessageDialogInfo.Create(result.Status.ToString(), Path.GetFileName(path),
                    MessageDialogResult.OK, MessageDialogButtonGroup.OK, MessageDialogImage.Error));
                return;
            }

            await OnProjectOpenedAsync(path, Path.GetFileNameWithoutExtension(path)).ConfigureAwait(true);
        }

        private async Task SaveProjectAsync(string path)
        {
            if (path == null)
            {
                var extension = _uiServiceProvider.Resolve<IDomainServiceProvider>().GetService<IAppEnvService>().ProjectFileExtension;
                path = _dialogService.ShowSaveFileDialog(new FileDialogOptions { Filter = $"Project (*{extension})|*{extension}" });
                if (path == null)
                {
                    return;
                }
            }

            using (Progress.StartProgress(Path.GetFileName(path), true))
            {
                await _projectService.SaveProjectAsync(path).ConfigureAwait(true);
            }

            _projectPath = path;
            TitleService.SetProjectTitle(Path.GetFileNameWithoutExtension(path));
        }

        private async Task CloseProjectAsync()
        {
            if (!_isProjectOpen)
            {
                return;
            }

            AppContextProvider.SelectionContext.Clear();
            AppContextProvider.CurrentContext.SetCurrentEditor(null);
            ScreenEditor.Close();
            await _projectService.CloseProjectAsync().ConfigureAwait(true);
            SetProjectOpen(false);
            _projectPath = null;
            Explorer.Screens.Children.Clear();
            TitleService.SetProjectTitle(null);
            StartPage.ShowStartPage();
            _eventManager.Publish(new ProjectClosedEventArgs());
        }

        private async Task OnProjectOpenedAsync(string path, string title)
        {
            _projectPath = path;
            SetProjectOpen(true);
            TitleService.SetProjectTitle(title);
            StartPage.HideStartPage();
            await Explorer.Screens.LoadData().ConfigureAwait(true);
            await Explorer.Screens.AfterLoad().ConfigureAwait(true);
            AppContextProvider.CurrentContext.SetCurrentEditor(Explorer);
        }

        private void SetProjectOpen(bool isOpen)
        {
            _isProjectOpen = isOpen;
            SaveProjectCommand.InvalidateCanExecute();
            SaveProjectAsCommand.InvalidateCanExecute();
        }

        private void OnNavigateToView(NavigateToViewEventArgs e)
        {
            if (e.ViewKey == ShellScreenController.ScreenEditorKey.ViewKey && e.ScreenUniqueId is Guid screenId)
            {
                Application.Current.Dispatcher.InvokeAsync(() => RunAsync(() => ScreenEditor.OpenScreenAsync(screenId)));
            }
        }

        /// <summary>
        /// Asked while the project opens (possibly off the UI thread): the project's password, through the password
        /// dialog.
        /// </summary>
        private bool RequestPassword(ref SecureString password, ref string passwordHint, string errorMessage)
        {
            var hint = passwordHint;
            var context = Application.Current.Dispatcher.Invoke(() => _dialogService.ShowPasswordDialog(new PasswordDialogOptions(hint)
            {
                DialogType = PasswordDialogType.ProvidePassword,
                ErrorMessage = errorMessage,
                ShowHint = !string.IsNullOrEmpty(hint)
            }));
            if (context?.DialogResult != true)
            {
                return false;
            }

            password = context.Password;
            return true;
        }

        /// <summary>
        /// Asked before a project of an earlier version is converted.
        /// </summary>
        private bool ApproveMigration(Version fromVersion, Version toVersion)
        {
            return Application.Current.Dispatcher.Invoke(() => _messageDialogService.ShowMessageDialog(MessageDialogInfo.Create(
                $"The project was made with version {fromVersion}. Convert it to version {toVersion}?", TitleService.Title,
                MessageDialogResult.Yes, MessageDialogButtonGroup.YesNo, MessageDialogImage.Question))) == MessageDialogResult.Yes;
        }

        /// <summary>
        /// Runs a command's work; a failure is shown to the user.
        /// </summary>
        private async void RunAsync(Func<Task> work)
        {
            try
            {
                await work().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                _messageDialogService.ShowMessageDialog(MessageDialogInfo.Create(ex.Message, TitleService.Title,
                    MessageDialogResult.OK, MessageDialogButtonGroup.OK, MessageDialogImage.Error));
            }
        }
    }
}
