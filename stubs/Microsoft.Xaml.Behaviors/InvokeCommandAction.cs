// Stand-in for Microsoft.Xaml.Behaviors' InvokeCommandAction: runs Command with the trigger's parameter (for an
// EventTrigger, the event's arguments) when the trigger fires and the command can execute with it.
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Xaml.Behaviors
{
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            var command = Command;
            if (AssociatedObject == null || command == null || !command.CanExecute(parameter))
            {
                return;
            }

            command.Execute(parameter);
        }
    }
}
