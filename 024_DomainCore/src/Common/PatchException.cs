namespace Domain.Core.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Carries the patched object and the failing operation; neither is restored by the
    /// serialization constructor.
    /// </summary>
    [Serializable]
    public class PatchException : Exception
    {
        /// <summary>
        /// Exception base type for JsonPatch.
        /// </summary>
        public PatchException(object @object, PatchOperation operation, string errorMessage)
            : base(errorMessage)
        {
            Object = @object;
            Operation = operation;
        }

        /// <summary>
        /// Exception base type for JsonPatch.
        /// </summary>
        public PatchException(object @object, PatchOperation operation, string errorMessage, Exception innerException)
            : base(errorMessage, innerException)
        {
            Object = @object;
            Operation = operation;
        }

        /// <summary>
        /// Exception base type for JsonPatch.
        /// </summary>
        protected PatchException(SerializationInfo info, StreamingContext streamingContext) : base(info, streamingContext)
        {
        }

        public object Object { get; }

        public PatchOperation Operation { get; }
    }
}
