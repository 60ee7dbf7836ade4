// Stand-in for Microsoft.Xaml.Behaviors' BehaviorCollection: the behaviors of one object, as Interaction.GetBehaviors
// gives them. A behavior added is attached to the object at once; one removed is detached.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        private readonly AttachedItems<Behavior> _attachedItems;

        internal BehaviorCollection()
        {
            _attachedItems = new AttachedItems<Behavior>(this, (behavior, target) => behavior.Attach(target), behavior => behavior.Detach());
        }

        internal void Attach(DependencyObject associatedObject)
        {
            _attachedItems.Attach(associatedObject);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BehaviorCollection();
        }

        protected override bool FreezeCore(bool isChecking)
        {
            return false;
        }
    }
}
