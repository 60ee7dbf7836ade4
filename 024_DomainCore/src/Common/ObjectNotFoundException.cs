/*
 * Exception for a lookup that found no object, carrying whichever of id, type and name the
 * throwing code knew. Each constructor fills only its own subset of those properties and builds
 * the message from them; the rest stay null. GetObjectData writes only the non-null properties,
 * and the serialization constructor reads them back by the same names, assigning a value only when
 * it comes back with the expected type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Domain.Core.Common
{
    /// <summary>
    /// The exception that is thrown when an object is not found.
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : Exception
    {
        public Guid? ObjectId { get; }

        public ObjectType? ObjectType { get; }

        public string? ObjectName { get; }

        #region constructors

        public ObjectNotFoundException()
            : base()
        {
        }

        public ObjectNotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The type name is used only in the message; ObjectType stays null.
        /// </summary>
        public ObjectNotFoundException(Guid objectId, string typeName)
            : base($"'{typeName}' with id '{objectId}' not found.")
        {
            ObjectId = objectId;
        }

        public ObjectNotFoundException(Guid objectId, ObjectType objectType)
            : base($"'{objectType}' with Id '{objectId}' not found.")
        {
            ObjectId = objectId;
            ObjectType = objectType;
        }

        /// <summary>
        /// Lookups by name set ObjectName and ObjectType but leave ObjectId null.
        /// </summary>
        public ObjectNotFoundException(string objectName, ObjectType objectType)
            : base($"'{objectType}' with Name '{objectName}' not found.")
        {
            ObjectName = objectName;
            ObjectType = objectType;
        }

        [ExcludeFromCodeCoverage]
        protected ObjectNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            // Get the ObjectId.
            object? storedObject = info.GetValueOrNull(nameof(ObjectId), typeof(Guid));
            // The type test leaves ObjectId null when no Guid was stored, which matches
            // GetObjectData skipping a null id.
            if (storedObject is Guid)
            {
                var id = (Guid)storedObject;
                ObjectId = id;
            }

            ObjectName = info.GetValueOrNull(nameof(ObjectName), typeof(string)) as string;

            storedObject = info.GetValueOrNull(nameof(ObjectType), typeof(ObjectType));
            if (storedObject is ObjectType)
            {
                var id = (ObjectType) storedObject;
                ObjectType = id;
            }
        }
        #endregion

        [ExcludeFromCodeCoverage]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(("info"));

            if (ObjectId != null)
                info.AddValue(nameof(ObjectId), ObjectId.Value);

            if (ObjectName != null)
                info.AddValue(nameof(ObjectName), ObjectName);

            if (ObjectType != null)
                info.AddValue(nameof(ObjectType), ObjectType.Value);

            // The base call adds the standard exception data after the custom values.
            base.GetObjectData(info, context);
        }
    }
}
