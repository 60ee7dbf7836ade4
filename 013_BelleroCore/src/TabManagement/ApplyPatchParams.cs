/*
 * Parameter objects that describe one property change, or one list change, on a set of property
 * objects, named by a full property path. The abstract base owns the property name and the target
 * object list, and its static factories validate arguments and build the three concrete kinds.
 * ApplyPatchParams carries new and old values through an UndoRedoValueSet.
 * ApplyListCountPatchParams records the old and new list length, where the old length is read from
 * the object at build time. RemoveListItemPatchParams records the index of the item to remove.
 */
namespace Bellero.Core.TabManagement
{
    using System;
    using System.Collections.Generic;
    using Domain.Core.Common;
    using Domain.Core.PropertySystem;
    using Shared.Extensions;

    /// <summary>
    /// The PatchType of each subclass tells a handler which concrete parameters to expect.
    /// </summary>
    public abstract class ApplyPatchParamsBase
    {
        protected ApplyPatchParamsBase(string propertyFullName)
        {
            PropertyFullName = propertyFullName ?? throw new ArgumentNullException(nameof(propertyFullName));
        }


        public string PropertyFullName { get; }

        /// <summary>
        /// Objects affected by the patch; SetObject keeps them unique by UniqueId, while SetObjects
        /// does not check for duplicates.
        /// </summary>
        public IList<PropertyObject> Objects { get; } = new List<PropertyObject>();
 
        public abstract PropertyChangeType PatchType { get; }

        public void SetObject(PropertyObject obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // Insert or replace: if an object with the same UniqueId sits at index 2, it is
            // overwritten there and the count stays the same; otherwise the object is appended.
            var index = Objects.IndexOf(o => o.UniqueId == obj.UniqueId);

            if (index < 0)
            {
                Objects.Add(obj);
            }
            else
            {
                Objects[index] = obj;
            }
        }

        public void SetObjects(IEnumerable<PropertyObject> objects)
        {
            if (objects == null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            // Replaces the whole target list, discarding any objects set earlier.
            Objects.Clear();
            Objects.AddRange(objects);
        }

        public static ApplyPatchParams Create(PropertyObject propertyObject, string propertyFullName, object value)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            var result = new ApplyPatchParams(propertyFullName);
            result.SetObject(propertyObject);
            // The value goes in without an object id, so it is not bound to one particular object.
            result.SetValue(value);

            return result;
        }

        public static ApplyPatchParams Create(IList<PropertyObject> propertyObjects, string propertyFullName, object value)
        {
            if (propertyObjects == null)
            {
                throw new ArgumentNullException(nameof(propertyObjects));
            }

            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            var result = new ApplyPatchParams(propertyFullName);
            // Copies the given objects, so later edits to the caller's list do not change the
            // patch.
            result.SetObjects(propertyObjects);
            result.SetValue(value);

            return result;
        }

        public static RemoveListItemPatchParams CreateRemoveListItemParams(PropertyObject propertyObject, string propertyFullName, int index)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            // Index is stored as given; no range check against the list happens here.
            var result = new RemoveListItemPatchParams(propertyFullName) { Index = index };
            result.SetObject(propertyObject);

            return result;
        }

        public static RemoveListItemPatchParams CreateRemoveListItemParams(IList<PropertyObject> propertyObjects, string propertyFullName, int index)
        {
            if (propertyObjects == null)
            {
                throw new ArgumentNullException(nameof(propertyObjects));
            }

            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            var result = new RemoveListItemPatchParams(propertyFullName) { Index = index };
            result.SetObjects(propertyObjects);

            return result;
        }

        public static ApplyListCountPatchParams CreateListCountChangeParams(PropertyObject propertyObject,
            string propertyFullName, int newCount)
        {
            if (propertyObject == null)
            {
                throw new ArgumentNullException(nameof(propertyObject));
            }

            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            // Only list properties can change count; any other property, or a missing one, raises
            // NotSupportedException.
            if (!(propertyObject.GetProperty(propertyFullName) is IListProperty listProperty))
            {
                throw new NotSupportedException("Property not supported");
            }

            // OldCount is captured now, before any change, so undo can restore the length; for
            // example, a list of 3 resized to 5 gives OldCount 3 and NewCount 5.
            var result = new ApplyListCountPatchParams(propertyFullName) { OldCount = listProperty.Count, NewCount = newCount };
            result.SetObject(propertyObject);

            return result;
        }

        public static ApplyListCountPatchParams CreateListCountChangeParams(IList<PropertyObject> propertyObjects,
            string propertyFullName, int newCount)
        {
            if (propertyObjects == null)
            {
                throw new ArgumentNullException(nameof(propertyObjects));
            }

            if (propertyFullName == null)
            {
                throw new ArgumentNullException(nameof(propertyFullName));
            }

            // OldCount is read from the first object only, so all objects are taken to share its
            // list length.
            if (!(propertyObjects[0].GetProperty(propertyFullName) is IListProperty listProperty))
            {
                throw new NotSupportedException("Property not supported");
            }

            var result = new ApplyListCountPatchParams(propertyFullName) { OldCount = listProperty.Count, NewCount = newCount };
            result.SetObjects(propertyObjects);

            return result;
        }
    }

    public class ApplyPatchParams : ApplyPatchParamsBase
    {
        /// <summary>
        /// SingleValueChange, whereas both list parameter kinds report ListChange.
        /// </summary>
        public override PropertyChangeType PatchType => PropertyChangeType.SingleValueChange;

        /// <summary>
        /// Holds both the values to apply and the previous values, so one parameter object can
        /// drive apply and undo.
        /// </summary>
        public UndoRedoValueSet UndoRedoValueSet { get; } = new UndoRedoValueSet();

        public ApplyPatchParams(string propertyFullName)
            : base(propertyFullName)
        { }

        public void SetValue(object value)
        {
            UndoRedoValueSet.NewValues.SetValue(value);
        }

        public void SetValues(UndoRedoValueCollection values)
        {
            UndoRedoValueSet.NewValues.SetValues(values);
        }

        public void SetOldValue(object value)
        {
            UndoRedoValueSet.OldValues.SetValue(value);
        }

        /// <summary>
        /// This overload and GetValue store and read the value per object id, for patches in which
        /// each object gets its own value.
        /// </summary>
        public void SetValue(Guid objectId, object value)
        {
            UndoRedoValueSet.NewValues.SetValue(objectId, value);
        }

        public void SetOldValue(Guid objectId, object value)
        {
            UndoRedoValueSet.OldValues.SetValue(objectId, value);
        }

        public object GetValue(Guid objectId)
        {
            return UndoRedoValueSet.NewValues.GetValue(objectId);
        }

        public object GetOldValue(Guid objectId)
        {
            return UndoRedoValueSet.OldValues.GetValue(objectId);
        }
    }

    public class ApplyListCountPatchParams: ApplyPatchParamsBase
    {
        public override PropertyChangeType PatchType => PropertyChangeType.ListChange;

        public int NewCount { get; set; }

        public int OldCount { get; set; }

        /// <summary>
        /// Further patch operations that belong with the count change, filled in by whoever builds
        /// or applies it.
        /// </summary>
        public IList<PatchOperation> AdditionalPatches { get; } = new List<PatchOperation>();

        public ApplyListCountPatchParams(string propertyFullName)
            : base(propertyFullName)
        {
        }
    }

    public class RemoveListItemPatchParams : ApplyPatchParamsBase
    {
        public override PropertyChangeType PatchType => PropertyChangeType.ListChange;

        /// <summary>
        /// Position within the list property of the item to remove.
        /// </summary>
        public int Index { get; set; }

        public RemoveListItemPatchParams(string propertyFullName)
            : base(propertyFullName)
        {
        }
    }
}
