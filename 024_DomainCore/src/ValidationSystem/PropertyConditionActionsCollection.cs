/*
 * Per-object collection of PropertyConditionActions, keyed by property full name with
 * case-insensitive comparison. Add(propertyName, action) finds the entry for the name, creates it
 * if missing, and appends the action. Repeated calls for one property therefore build up a single
 * list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    [Serializable]
    public class PropertyConditionActionsCollection : KeyedFreezableCollection<string, PropertyConditionActions>
    {
        public Guid ObjectId { get; }

        public PropertyConditionActionsCollection(Guid objectId)
        {
            ObjectId = objectId;
        }

        protected override string GetKey(PropertyConditionActions value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            return value.PropertyFullName;
        }

        protected PropertyConditionActionsCollection(SerializationInfo info, StreamingContext streamingContext) 
            : base(info, streamingContext)
        {
        }

        protected override IEqualityComparer<string> GetKeyComparer()
        {
            // For example, "Motor.Speed" and "motor.speed" map to the same entry.
            return StringComparer.OrdinalIgnoreCase;
        }

        public void Add(string propertyName, PropertySystem.ConditionAction action)
        {
            if (propertyName == null)
                throw new ArgumentNullException(nameof(propertyName));

            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (!this.TryGetValue(propertyName, out var propValidationModels))
            {
                propValidationModels = new PropertyConditionActions(propertyName);
                // Added through the base collection, so GetKey files the new entry under
                // propertyName.
                this.Add(propValidationModels);
            }

            propValidationModels.Add(action);
        }
    }
}
