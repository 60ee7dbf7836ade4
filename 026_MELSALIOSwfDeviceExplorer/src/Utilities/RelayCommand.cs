using System;
using System.Windows.Input;

namespace MELSALIO.Swf.DeviceExplorer.Utilities
{
    /// <summary>
    /// This class provide mechanism to invoke the code based on user action
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        private readonly Action<object> _targetExecuteMethod;
        private readonly Func<bool> _targetCanExecuteMethod;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor based on target method
        /// </summary>
        /// <param name="targetExecuteMethod"></param>
        public RelayCommand(Action<object> targetExecuteMethod)
        {
            _targetExecuteMethod = targetExecuteMethod;
        }

        /// <summary>
        /// Constructor based on target and permission method
        /// </summary>
        /// <param name="targetExecuteMethod"></param>
        /// <param name="targetCanExecuteMethod"></param>
        public RelayCommand(Action<object> targetExecuteMethod, Func<bool> targetCanExecuteMethod)
        {
            _targetExecuteMethod = targetExecuteMethod;
            _targetCanExecuteMethod = targetCanExecuteMethod;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised only through RaiseCanExecuteChanged, since it is not hooked to WPF's command
        /// requery.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion

        #region Methods

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            // Without a can-execute delegate the command is enabled whenever an execute delegate
            // exists; the parameter is not passed on.
            return _targetCanExecuteMethod != null ? _targetCanExecuteMethod() : _targetExecuteMethod != null;
        }

        /// <summary>
        /// If ICommand instance supports command parameter, method Execute should be invoked with parameter filled in
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public void Execute(object parameter)
        {
            // With no execute delegate this does nothing.
            _targetExecuteMethod?.Invoke(parameter);
        }

        #endregion
    }
}
