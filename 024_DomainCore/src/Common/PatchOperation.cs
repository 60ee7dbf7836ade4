namespace Domain.Core.Common
{
    using System;

    /// <summary>
    /// One step of a partial update: an operation type, a target path, an optional value and an
    /// optional second path.
    /// </summary>
    public class PatchOperation
    {
        /// <summary>
        /// Value (used in tests and add)
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Type of operation
        /// </summary>
        public PatchOperationType OperationType { get; }

        /// <summary>
        /// The path for the replace (or whatever)
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// From path (used in move and copy)
        /// </summary>
        public string From { get; }

        public PatchOperation(PatchOperationType operationType, string path, object value, string from)
            : this(operationType, path, value)
        {
            From = from;
        }

        public PatchOperation(PatchOperationType operationType, string path, object value)
        {
            // Path is required for every operation; Value and From may stay null.
            Path = path ?? throw new ArgumentNullException(nameof(path));
            OperationType = operationType;
            Value = value;
        }

        public static PatchOperation CreateAdd(string path, object value)
        {
            return new PatchOperation(PatchOperationType.Add, path, value);
        }

        public static PatchOperation CreateRemove(string path)
        {
            return new PatchOperation(PatchOperationType.Remove, path, null);
        }

        public static PatchOperation CreateReplace(string path, object value)
        {
            return new PatchOperation(PatchOperationType.Replace, path, value);
        }

        /// <summary>
        /// The destination path goes into Path and the source into From, as the Patcher reads them.
        /// </summary>
        public static PatchOperation CreateMove(string fromPath, string toPath)
        {
            return new PatchOperation(PatchOperationType.Move, toPath, null, fromPath);
        }

        /// <summary>
        /// Shallow copy: the Value reference is shared with the clone.
        /// </summary>
        public PatchOperation Clone() => new PatchOperation(OperationType, Path, Value, From);
    }
}
