/*
 * Shows the variable binding level, backed by a VariableBindingViewModel built from the shared
 * holder and the chosen binding model. Clicking a target-instance text block opens one shared
 * popup anchored to that block. Closing the popup clears the view model's selected instances. The
 * back button raises a Back click through EventsManager, which the hosting window turns into a
 * step back to the device binding view.
 */
using MELSALIO.Swf.VariableBindingManagementUI.Models;
using MELSALIO.Swf.VariableBindingManagementUI.Utilities;
using MELSALIO.Swf.VariableBindingManagementUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Clipboard = System.Windows.Clipboard;

namespace MELSALIO.Swf.VariableBindingManagementUI.View
{
    /// <summary>
    /// Interaction logic for VariableBindingView.xaml
    /// </summary>
    public partial class VariableBindingView : UserControl
    {
        private readonly VariableBindingViewModel _vm;

        public VariableBindingView(CommonObjectHolder commonObjectHolder, VariableBindingModel variableBindingModel)
        {
            InitializeComponent();
            _vm = new VariableBindingViewModel(commonObjectHolder, variableBindingModel);
            DataContext = _vm;
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReopenPopup(sender);
        }

        private void ReopenPopup(object sender)
        {
            // An open popup is closed first so that it re-anchors to the new text block. Closing
            // it also raises Closed, which resets the selected instances before the popup reopens.
            if (PopupMenuForTargetInstance.IsOpen == true)
            {
                PopupMenuForTargetInstance.IsOpen = false;
            }

            // The sender is cast to TextBlock, so these handlers must be attached only to text
            // blocks.
            PopupMenuForTargetInstance.PlacementTarget = (TextBlock)sender;
            // The handler is removed before it is added, so it stays attached exactly once however
            // often the popup is reopened.
            PopupMenuForTargetInstance.Closed -= PopupMenuForTargetInstance_Closed;
            PopupMenuForTargetInstance.Closed += PopupMenuForTargetInstance_Closed;
            PopupMenuForTargetInstance.IsOpen = true;
        }

        private void PopupMenuForTargetInstance_Closed(object sender, EventArgs e)
        {
            (DataContext as VariableBindingViewModel)?.ResetSelectedInstances();
        }

        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ReopenPopup(sender);
        }

        /// <summary>
        /// Preview mouse-down tunnels before the row's children see the click, so clicking anywhere
        /// in a row, including its text blocks, selects that row.
        /// </summary>
        private void ListViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ((ListViewItem)sender).IsSelected = true;
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            EventsManager.InvokeButtonClickEvent(nameof(Enums.Views.VariableBindingView), "Back");

        }

        internal void UnsubscribeEvents()
        {
            _vm.UnsubscribeEvents();
        }
    }
}
