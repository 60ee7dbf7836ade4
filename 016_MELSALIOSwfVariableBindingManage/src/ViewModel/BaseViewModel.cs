/*
 * Base for the view models. OnPropertyChanged raises PropertyChanged with the given name and does
 * nothing when no handler is attached. The class also carries the shared object holder for derived
 * view models.
 */
using System.ComponentModel;
using System.Windows;
using MELSALIO.Swf.VariableBindingManagementUI.Models;

namespace MELSALIO.Swf.VariableBindingManagementUI.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        internal CommonObjectHolder ObjectHolder;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
