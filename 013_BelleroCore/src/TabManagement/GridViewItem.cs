/*
 * Narrows the property-object grid row to model type T: the stored object is cast back to T,
 * models of other types are rejected, and each model update reaches a typed hook.
 */
using Domain.Core.PropertySystem;

namespace Bellero.Core.TabManagement
{
    public abstract class GridViewItem<T> : PropertyObjectGridViewItem where T : PropertyObject
    {
        public T Model => (T) PropertyObject;

        protected GridViewItem(T propertyObject) : base(propertyObject)
        {
        }

        protected override bool IsModelValid(PropertyObject model) => model is T;

        public void UpdateModel(T model) => base.UpdateModel(model);

        protected sealed override void UpdateItemOverride(PropertyObject model) 
        {
            base.UpdateItemOverride(model);
            // The cast holds because UpdateModel calls this only after IsModelValid has accepted a
            // T.
            UpdateModelOverride((T)model);
        }

        protected virtual void UpdateModelOverride(T model)
        {
        }
    }
}
