using System.Windows;

namespace Bellero.Start
{
    /// <summary>
    /// The main window: the menu with the project commands, the explorer, editor and properties regions that the shell
    /// module's views go into, the status bar with the progress and notifications, and the start page.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
