// Stand-in for Microsoft.Xaml.Behaviors' TriggerAction and TriggerAction<T>: what a trigger does when it fires. The
// action is attached to the trigger's object and its Invoke gets the trigger's parameter (for an EventTrigger, the
// event's arguments).
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class TriggerAction : Freezable
    {
        private readonly Type _associatedType;

        internal TriggerAction(Type associatedType)
        {
            _associatedType = associatedType;
        }

        internal DependencyObject AttachedTo { get; private set; }

        protected abstract void Invoke(object parameter);

        internal void CallInvoke(object parameter)
        {
            Invoke(parameter);
        }

        internal void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(
                    $"{GetType().Name} can only be attached to a {_associatedType.Name}, not to a {dependencyObject.GetType().Name}.");
            }

            AttachedTo = dependencyObject;
        }

        internal void Detach()
        {
            AttachedTo = null;
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }
    }

    public abstract class TriggerAction<T> : TriggerAction where T : DependencyObject
    {
        protected TriggerAction()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// The object of the trigger that holds this action, or null while the action is not attached.
        /// </summary>
        protected T AssociatedObject => (T)AttachedTo;
    }

    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        private readonly AttachedItems<TriggerAction> _attachedItems;

        internal TriggerActionCollection()
        {
            _attachedItems = new AttachedItems<TriggerAction>(this, (action, target) => action.Attach(target), action => action.Detach());
        }

        internal void Attach(DependencyObject associatedObject)
        {
            _attachedItems.Attach(associatedObject);
        }

        internal void Detach()
        {
            _attachedItems.Detach();
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }

        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }
    }
}
