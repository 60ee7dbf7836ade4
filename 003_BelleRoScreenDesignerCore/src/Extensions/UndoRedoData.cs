/*
 * Base for undo/redo records tied to one element by ElementId: ApplyData validates the element and
 * hands it to the subclass, and value equality plus hashing are delegated to subclass overrides.
 */
using System;
using System.Collections.Generic;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Extensions
{
    public abstract class UndoRedoData
    {
        public Guid ElementId { get; }

        protected UndoRedoData(Guid elementId)
        {
            ElementId = elementId;
        }

        public abstract IList<string> GetAffectedPropertyNames();

        protected abstract void OnApplyData(IElement element, out ICollection<string> changedProperties);

        public void ApplyData(IElement element, out ICollection<string> changedProperties)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            OnApplyData(element, out changedProperties);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Object reference comparison, a shortcut before the typed check.
            if (obj == this)
            {
                return true;
            }

            // An object that is not an UndoRedoData becomes null here; each subclass in this
            // namespace checks for null and returns false.
            return Equals(obj as UndoRedoData);
        }

        protected abstract bool Equals(UndoRedoData other);

        public override int GetHashCode()
        {
            return GetHashCodeInternal();
        }

        protected abstract int GetHashCodeInternal();
    }
}
