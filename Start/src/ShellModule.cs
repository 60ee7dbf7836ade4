using Bellero.Core.ViewManagement;
using Bellero.UI.Shared.Common;

namespace Bellero.Start
{
    /// <summary>
    /// The shell's module: its configuration file (the app setting ShellConfiguration, Shell.config) registers the
    /// views and view models by the names of their composition keys; the main window gets its view model (the project
    /// commands), and the screen controller puts the views into it.
    /// </summary>
    public sealed class ShellModule : ModuleBase
    {
        private readonly ShellScreenController _screenController;
        private readonly MainWindow _mainWindow;

        public ShellModule(IUIServiceProvider uiServiceProvider, MainWindow mainWindow) : base(uiServiceProvider)
        {
            _mainWindow = mainWindow;
            _screenController = new ShellScreenController(uiServiceProvider, mainWindow);
        }

        protected override ScreenControllerBase ScreenController => _screenController;

        protected override string ConfigurationFileMapSettingName() => "ShellConfiguration";

        protected override void InitializeDependencies()
        {
            _mainWindow.DataContext = UiServiceProvider.Resolve<MainWindowViewModel>();
        }
    }
}
