// Stand-in for Microsoft.Xaml.Behaviors' Interaction: gives each object its collection of behaviors and of
// triggers, made and attached to the object on first request (in XAML, Interaction.Triggers fills the triggers).
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        // The collections are kept as attached values, so behaviors and triggers share their object's inheritance
        // context (its DataContext) for their bindings.
        private static readonly DependencyProperty BehaviorsStoreProperty = DependencyProperty.RegisterAttached(
            "BehaviorsStore", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata());

        private static readonly DependencyProperty TriggersStoreProperty = DependencyProperty.RegisterAttached(
            "TriggersStore", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata());

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (!(obj.GetValue(BehaviorsStoreProperty) is BehaviorCollection behaviors))
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsStoreProperty, behaviors);
                behaviors.Attach(obj);
            }

            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (!(obj.GetValue(TriggersStoreProperty) is TriggerCollection triggers))
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersStoreProperty, triggers);
                triggers.Attach(obj);
            }

            return triggers;
        }
    }
}
