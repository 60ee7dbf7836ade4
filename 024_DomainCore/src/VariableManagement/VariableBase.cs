/*
 * Abstract base for variable-like property objects: most members read and write values through
 * PropertyObject's accessors, while Order and ParentId are plain serialized members. ParentId
 * resolves through the attached Parent object when there is one and otherwise falls back to a
 * stored id.
 */
using System;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.VariableManagement
{
    public abstract class VariableBase : PropertyObject
    {
        #region Properties with setter/getter that are backed by a PropertyObject value

        public string DataType
        {
            get => GetPropertyValue<string>();
            set => SetPropertyValue(value);
        }

        public bool IsArray
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }

        public string? Dimension
        {
            get => GetPropertyValue<string?>();
            set => SetPropertyValue(value);
        }

        public object? InitialValue
        {
            get => GetPropertyValue<object?>();
            set => SetPropertyValue(value);
        }

        public bool InputRange
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }

        public object? Min
        {
            get => GetPropertyValue<object?>();
            set => SetPropertyValue(value);
        }

        public object? Max
        {
            get => GetPropertyValue<object?>();
            set => SetPropertyValue(value);
        }

        public bool EnableVariableLength
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Read through the int overload and widened to int?, so the getter itself never yields
        /// null.
        /// </summary>
        public int? Size
        {
            get => GetPropertyValue<int>();
            set => SetPropertyValue(value);
        }

        public object? Value
        {
            get => GetPropertyValue<object?>();
            set => SetPropertyValue(value);
        }

        public string? Comments
        {
            get => GetPropertyValue<string?>();
            set => SetPropertyValue<string?>(value);
        }

        #endregion

        [DataMember] public long Order { get; set; }

        /// <summary>
        ///     Use this to store ParentId in the non-deserialized instances of Variable.
        /// </summary>
        private Guid? _parentId;

        [DataMember]
        public Guid? ParentId
        {
            // The attached Parent's UniqueId wins, and _parentId is returned only when Parent is
            // null. Setting ParentId while a Parent is attached stores the id, but the getter
            // keeps reporting the parent's id.
            get
            {
                var parent = Parent;
                return parent?.UniqueId ?? _parentId;
            }
            set => _parentId = value;
        }

        /// <summary>
        /// An array whose element type is primitive still returns false here, because IsArray must
        /// be false.
        /// </summary>
        public bool IsPrimitiveType => VariableType.IsPrimitiveType(DataType) && !IsArray;

        /// <summary>
        /// Forwards the object type and name to PropertyObject.
        /// </summary>
        protected VariableBase(ObjectType objectType, string name) : base(objectType, null, name)
        {
        }
    }
}
