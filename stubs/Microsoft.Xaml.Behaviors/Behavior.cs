// Stand-in for Microsoft.Xaml.Behaviors' Behavior and Behavior<T>: a piece of behaviour that is attached to one
// object (its AssociatedObject) through Interaction.GetBehaviors. A derived class hooks the object in OnAttached
// and unhooks it in OnDetaching. Being a Freezable kept in the object's behavior collection, a behavior shares the
// object's DataContext for its bindings.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : Freezable
    {
        private readonly Type _associatedType;

        internal Behavior(Type associatedType)
        {
            _associatedType = associatedType;
        }

        internal DependencyObject AttachedTo { get; private set; }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// A behavior serves one object at a time, of the type it was written for.
        /// </summary>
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

            if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            {
                throw new InvalidOperationException(
                    $"{GetType().Name} can only be attached to a {_associatedType.Name}, not to a {dependencyObject.GetType().Name}.");
            }

            AttachedTo = dependencyObject;
            OnAttached();
        }

        internal void Detach()
        {
            if (AttachedTo == null)
            {
                return;
            }

            OnDetaching();
            AttachedTo = null;
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        /// <summary>
        /// A behavior holds live hooks into its object, so it never freezes.
        /// </summary>
        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// The object the behavior is attached to, or null before OnAttached and after OnDetaching.
        /// </summary>
        protected T AssociatedObject => (T)AttachedTo;
    }
}
