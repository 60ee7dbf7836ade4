/*
 * Shows the device binding level. It builds a DeviceBindingViewModel from the shared holder and
 * the chosen binding model, makes it the data context, and has it fill the tree. The hosting
 * window calls ReloadData when returning from the variable binding view and UnsubscribeEvents when
 * leaving this view.
 */
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableBindingManagementUI.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MELSALIO.Swf.VariableBindingManagementUI.View
{
    /// <summary>
    /// Interaction logic for DeviceBindingView.xaml
    /// </summary>
    public partial class DeviceBindingView : UserControl
    {
        private readonly DeviceBindingViewModel _vm;

        public DeviceBindingView(CommonObjectHolder commonObjectHolder, VariableBindingModel variableBindingModel)
        {
            InitializeComponent();
            _vm = new DeviceBindingViewModel(commonObjectHolder, variableBindingModel);
            DataContext = _vm;
            // Hands the tree to the view model, which fills it with the devices to link.
            _vm.LoadProject.Execute(Tree);
        }

        private void ListBox_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the mouse over the list hides it through the view model's ShowListView
            // flag.
            _vm.ShowListView = false;
        }

        public void ReloadData()
        {
            if (_vm != null)
            {
                _vm.LoadProjectsData();
                _vm.LoadProjectsAndDevices();
            }

        }

        internal void UnsubscribeEvents()
        {
            _vm.UnsubscribeEvents();
        }
    }
}
