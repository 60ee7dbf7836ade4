/*
 * A window with no logic beyond loading its XAML.
 */
using System.Windows;

namespace MELSALIO.Swf.VariableBindingManagementUI.View
{
    /// <summary>
    /// Interaction logic for ViewBindingResultView.xaml
    /// </summary>
    public partial class ViewBindingResultView : Window
    {
        public ViewBindingResultView()
        {
            InitializeComponent();
        }
    }
}
