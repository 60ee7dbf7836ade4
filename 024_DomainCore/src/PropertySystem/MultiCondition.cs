/*
 * Groups a list of conditions with the actions and the else actions that go with them. The three
 * collections are created with the object, have no setters, and are frozen together when it
 * freezes.
 */
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    public class MultiCondition : FreezableBase
    {
        protected override void FreezeOverride()
        {
            Conditions.Freeze();
            Actions.Freeze();
            ElseActions.Freeze();
        }

        [SerializationOrder(1)]
        public ConditionCollection Conditions { get; } = new ConditionCollection();

        [SerializationOrder(2)]
        public ConditionActionCollection Actions { get; } = new ConditionActionCollection();

        [SerializationOrder(3)]
        public ConditionActionCollection ElseActions { get; } = new ConditionActionCollection();
    }
}
