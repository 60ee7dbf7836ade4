using System;
using System.Runtime.Serialization;

namespace Domain.Core.Common
{
    /// <summary>
    /// Implements IFreezable interface and declares a FreezeOverride method.
    /// This class is mainly used as a base type for declaring freezable entities or collections.
    /// </summary>
    public abstract class FreezableBase : IFreezable
    {
        /// <summary>
        /// When overriden in derived classes and if appropriate perform the freezing.
        /// </summary>
        protected abstract void FreezeOverride();

        /// <summary>
        /// Flag showing whether object has been frozen.
        /// </summary>
        [IgnoreDataMember]
        public bool IsFrozen { get; private set; }

        /// <summary>
        /// Freezes the object for future modification.
        /// </summary>
        public void Freeze()
        {
            // Freezing is idempotent, so FreezeOverride runs at most once. If it throws, the
            // object stays unfrozen.
            if (IsFrozen)
            {
                return;
            }

            FreezeOverride();

            IsFrozen = true;
        }

        /// <summary>
        /// Wrapper around setting a field. Checks IsFrozen.
        /// </summary>
        /// <typeparam name="T">Type of property.</typeparam>
        /// <param name="field">Reference to the field to set.</param>
        /// <param name="value">New value.</param>
        /// <returns>True if value changed else false.</returns>
        protected bool SetProperty<T>(ref T field, T value)
        {
            CheckFrozen();

            // Uses object.Equals, so value types are boxed and reference types compare by their
            // Equals override.
            if (Equals(field, value))
            {
                return false;
            }

            field = value;

            return true;
        }

        protected void CheckFrozen()
        {
            if (IsFrozen)
            {
                throw new InvalidOperationException(
                    string.Format(null, "Property cannot be set when object is frozen."));
            }
        }
    }
}
