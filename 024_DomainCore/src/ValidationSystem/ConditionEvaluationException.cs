/*
 * Exception for a condition that cannot be evaluated; it carries the object type, the type name
 * and the Condition itself. Every constructor builds the same fixed message prefix, and appends
 * the caller's message after a newline when one is given. For binary serialization, GetObjectData
 * writes the three extra properties under fixed keys and the protected constructor reads the same
 * keys back. The key names and the byte form of ObjectType must therefore match on both sides.
 */
using System;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ValidationSystem
{
    [Serializable]
    public class ConditionEvaluationException : Exception
    {
        public ObjectType ObjectType { get; }

        public string TypeName { get; }

        public Condition Condition { get; }

        public ConditionEvaluationException(ObjectType objectType, string typeName, Condition condition) :
            base($"Unable to evaluate condition for the Object Type '{objectType}' with Type Name '{typeName}'.")
        {
            ObjectType = objectType;
            TypeName = typeName;
            Condition = condition;
        }

        public ConditionEvaluationException(ObjectType objectType, string typeName, Condition condition, string message) :
            base($"Unable to evaluate condition for the Object Type '{objectType}' with Type Name '{typeName}'. {Environment.NewLine}{message}")
        {
            ObjectType = objectType;
            TypeName = typeName;
            Condition = condition;
        }

        public ConditionEvaluationException(ObjectType objectType, string typeName, Condition condition,
            string message, Exception innerException) :
            base($"Unable to evaluate condition for the Object Type '{objectType}' with Type Name '{typeName}'. {Environment.NewLine}{message}",
                innerException)
        {
            ObjectType = objectType;
            TypeName = typeName;
            Condition = condition;
        }

        protected ConditionEvaluationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            // Read as a byte to match the (byte) cast in GetObjectData, then cast back to the
            // enum.
            ObjectType = (ObjectType) info.GetByte("ObjectType");
            TypeName = info.GetString("TypeName");
            // The 'as' cast yields null instead of throwing if the stored value is not a
            // Condition.
            Condition = info.GetValue("Condition", typeof(Condition)) as Condition;

        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            info.AddValue("ObjectType", (byte) ObjectType);
            info.AddValue("TypeName", TypeName);
            info.AddValue("Condition", this.Condition);


            // The base data, such as the message and inner exception, is added after the custom
            // keys.
            base.GetObjectData(info, context);
        }


    }
}
