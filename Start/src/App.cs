using System;
using System.Windows;

namespace Bellero.Start
{
    /// <summary>
    /// The WPF application: Main registers the services, then opens the main window.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            HostServices.Register();
            var app = new App();
            app.Run(new Window());
        }
    }
}
