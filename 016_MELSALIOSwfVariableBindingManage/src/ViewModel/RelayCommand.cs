using System;
using System.Windows.Input;

namespace MELSALIO.Swf.VariableBindingManagementUI.ViewModel
{
    /// <summary>
    /// This class holds delegates
    /// </summary>
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RelayCommand"/> class.
        /// </summary>
        /// <param name="targetExecuteMethod">The parameter</param>
        public RelayCommand(Action<object> targetExecuteMethod)
        {
            TargetExecuteMethod = targetExecuteMethod;
        }

        public bool CanExecute(object parameter)
        {
            // With no predicate assigned, the command is always executable.
            return TargetCanExecuteMethod == null || TargetCanExecuteMethod();
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // A null execute delegate makes Execute do nothing.
            TargetExecuteMethod?.Invoke(parameter);
        }

        public Func<bool> TargetCanExecuteMethod { get; set; }

        public Action<object> TargetExecuteMethod { get; set; }
    }
}
