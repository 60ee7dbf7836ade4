// Stand-in for Microsoft.Xaml.Behaviors' TriggerBase and TriggerCollection: a trigger attached to one object
// through Interaction.GetTriggers (in XAML, Interaction.Triggers), holding the actions it invokes when it fires.
// The actions are its XAML content.
using System;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors
{
    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey = DependencyProperty.RegisterReadOnly(
            "Actions", typeof(TriggerActionCollection), typeof(TriggerBase), new FrameworkPropertyMetadata());

        public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

        internal TriggerBase()
        {
            // Kept in a dependency property, so the actions share the trigger's inheritance context (its object's
            // DataContext) for their bindings.
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

        internal DependencyObject AttachedTo { get; private set; }

        /// <summary>
        /// Invokes each action in order with the parameter.
        /// </summary>
        protected void InvokeActions(object parameter)
        {
            // This stub invokes every action with no PreviewInvoke event first;
            // Microsoft.Xaml.Behaviors raises PreviewInvoke before the actions and skips them all
            // when a handler sets Cancel.
            foreach (var action in Actions)
            {
                action.CallInvoke(parameter);
            }
        }

        internal virtual void OnAttached()
        {
        }

        internal virtual void OnDetaching()
        {
        }

        internal void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AttachedTo))
            {
                return;
            }

            if (AttachedTo != null)
            {
                throw new InvalidOperationException($"{GetType().Name} is already attached to another object.");
            }

            AttachedTo = dependencyObject;
            Actions.Attach(dependencyObject);
            OnAttached();
        }

        internal void Detach()
        {
            if (AttachedTo == null)
            {
                return;
            }

            OnDetaching();
            Actions.Detach();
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

    public sealed class TriggerCollection : FreezableCollection<TriggerBase>
    {
        private readonly AttachedItems<TriggerBase> _attachedItems;

        internal TriggerCollection()
        {
            _attachedItems = new AttachedItems<TriggerBase>(this, (trigger, target) => trigger.Attach(target), trigger => trigger.Detach());
        }

        internal void Attach(DependencyObject associatedObject)
        {
            _attachedItems.Attach(associatedObject);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new TriggerCollection();
        }

        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }
    }
}
