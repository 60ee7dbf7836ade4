// Stand-in for Prism's DelegateCommand<T>: a command that runs a delegate with its parameter typed as T. Its
// CanExecuteChanged is raised only by RaiseCanExecuteChanged, which callers invoke after their state changes.
using System;
using System.Windows.Input;

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// A command made from an action alone can always run, with any parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The parameter is handed on as T; a null parameter becomes T's default.
        /// </summary>
        public void Execute(object parameter)
        {
            _execute(parameter == null ? default : (T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
