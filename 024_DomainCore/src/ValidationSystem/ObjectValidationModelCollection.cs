/*
 * Keyed collection that groups validation models by object, keying each ValidationModelCollection
 * by its ObjectUniqueId. Add(ValidationModel) finds the group for the model's object id, creates
 * it if missing, then appends the model. All models for the same object therefore end up in one
 * group.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    [Serializable]
    public class ObjectValidationModelCollection : KeyedFreezableCollection<Guid, ValidationModelCollection>
    {
        public ObjectValidationModelCollection(IEnumerable<ValidationModelCollection> modelCollection) :
            base(modelCollection) { }

        protected ObjectValidationModelCollection(SerializationInfo info, StreamingContext streamingContext) :
            base(info, streamingContext) { }

        public ObjectValidationModelCollection()
        {
        }

        public void Add(ValidationModel item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // A model without an object id has no key to group under, so it is rejected.
            if (!item.ObjectUniqueId.HasValue)
                throw new ArgumentException("'ObjectUniqueId' cannot be null.", nameof(item));

            if (!this.TryGetValue(item.ObjectUniqueId.Value, out var validationModelCollection))
            {
                validationModelCollection = new ValidationModelCollection(item.ObjectUniqueId.Value);
                // The new group is stored under the same id that GetKey returns for it.
                this[item.ObjectUniqueId.Value] = validationModelCollection;
            }

            validationModelCollection.Add(item);

        }

        protected override Guid GetKey(ValidationModelCollection value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            return value.ObjectUniqueId;
        }

        protected override IEqualityComparer<Guid> GetKeyComparer()
        {
            return null;
        }
    }
}
