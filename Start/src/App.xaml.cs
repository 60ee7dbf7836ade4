using System;
using System.Windows;
using Bellero.UI.Shared.Common;
using Bellero.UI.Shared.Interfaces;
using Prism.Modularity;

namespace Bellero.Start
{
    /// <summary>
    /// The WPF application. Main registers the domain and host services (HostServices), then the UI services
    /// (UIServices), lets the text-script editor's views follow the main window, loads the modules into the main window
    /// and runs it.
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        public static void Main()
        {
            var domain = HostServices.Register();
            var app = new App();
            app.InitializeComponent();
            var ui = UIServices.Register(domain);
            var mainWindow = new MainWindow();
            ui.Resolve<IScriptViewManager>().ConfigureMainWindow(mainWindow);
            LoadModules(ui, new ShellModule(ui, mainWindow));
            app.Run(mainWindow);
        }

        /// <summary>
        /// Prism's order: every module registers its types, then each is initialized.
        /// </summary>
        private static void LoadModules(IUIServiceProvider ui, params IModule[] modules)
        {
            var container = new ModuleContainer(ui);
            foreach (var module in modules)
            {
                module.RegisterTypes(container);
            }

            foreach (var module in modules)
            {
                module.OnInitialized(container);
            }
        }
    }
}
