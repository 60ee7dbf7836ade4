/*
 * ICommand that forwards Execute to a required delegate and CanExecute to an optional predicate.
 * Bound controls re-query only when InvalidateCanExecute raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace Bellero.Core
{
  public class DelegateCommand : ICommand
  {
    private readonly Func<object, bool> _canExecute;
    private readonly Action<object> _execute;

    public DelegateCommand(Action<object> execute)
    {
      _execute = execute ?? throw new ArgumentNullException(nameof(execute));
    }

    public DelegateCommand(Action<object> execute, Func<object, bool> canExecute)
    {
      _execute = execute ?? throw new ArgumentNullException(nameof(execute));
      _canExecute = canExecute;
    }
    
    public event EventHandler CanExecuteChanged;

    public bool CanExecute(object parameter)
    {
      // Without a predicate the command can always execute. The parameter is passed to the
      // predicate unchanged.
      return _canExecute?.Invoke(parameter) ?? true;
    }

    public void Execute(object parameter)
    {
      _execute.Invoke(parameter);
    }

    public void InvalidateCanExecute()
    {
      CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
  }
}
