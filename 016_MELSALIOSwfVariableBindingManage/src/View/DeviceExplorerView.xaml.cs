/*
 * Shows the device explorer by making a new DeviceExplorerViewModel, built from the shared holder,
 * its data context. It keeps no other reference to that view model.
 */
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableBindingManagementUI.ViewModel;
using System.Windows.Controls;

namespace MELSALIO.Swf.VariableBindingManagementUI.View
{
    /// <summary>
    /// Interaction logic for DeviceExplorerView.xaml
    /// </summary>
    public partial class DeviceExplorerView : UserControl
    {
        public DeviceExplorerView(CommonObjectHolder commonObjectHolder)
        {
            InitializeComponent();
            var vm = new DeviceExplorerViewModel(commonObjectHolder);
            DataContext = vm;
        }
    }
}
