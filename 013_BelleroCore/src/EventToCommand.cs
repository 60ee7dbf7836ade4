/*
 * A XAML behaviors trigger action that runs a bound ICommand when its trigger fires. Command and
 * CommandParameter are dependency properties, so both can be data-bound.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace Bellero.Core
{
    public class EventToCommand : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
                                                                       nameof(Command), typeof(ICommand), typeof(EventToCommand), new FrameworkPropertyMetadata(default));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
                                                                                nameof(CommandParameter), typeof(object), typeof(EventToCommand));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            // Nothing runs while the action is detached from an element.
            if (AssociatedObject == null)
            {
                return;
            }

            ICommand command = Command;
            // A non-null CommandParameter replaces the trigger's own argument; when it is null the
            // trigger argument, such as the event args, is passed on.
            parameter = CommandParameter ?? parameter;
            // Execution is skipped when no command is bound or CanExecute returns false for the
            // chosen parameter.
            if (command == null || !command.CanExecute(parameter))
            {
                return;
            }

            command.Execute(parameter);
        }
    }
}
