/*
 * Fluent helpers that check their arguments, build a PatchOperation through its factory methods
 * and append it to the patch. Each returns the same patch, so calls chain and the operations keep
 * call order. Example: patch.Replace("/a", 1).Remove("/b") adds a replace and then a remove.
 */
namespace Domain.Core.Common
{
    using System;

    public static class PatchExtensions
    {
        /// <summary>
        /// Only patch and path are checked; a null value is passed through as the operation's
        /// Value.
        /// </summary>
        public static IPatch Replace(this IPatch patch, string path, object value)
        {
            if (patch == null)
            {
                throw new ArgumentNullException(nameof(patch));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            patch.AddOperation(PatchOperation.CreateReplace(path, value));

            return patch;
        }

        public static IPatch Add(this IPatch patch, string path, object value)
        {
            if (patch == null)
            {
                throw new ArgumentNullException(nameof(patch));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            patch.AddOperation(PatchOperation.CreateAdd(path, value));

            return patch;
        }

        /// <summary>
        /// A remove carries no value, so the created operation's Value is null.
        /// </summary>
        public static IPatch Remove(this IPatch patch, string path)
        {
            if (patch == null)
            {
                throw new ArgumentNullException(nameof(patch));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            patch.AddOperation(PatchOperation.CreateRemove(path));

            return patch;
        }

        /// <summary>
        /// Both paths must be non-null; toPath becomes the operation's Path and fromPath its From.
        /// </summary>
        public static IPatch Move(this IPatch patch, string fromPath, string toPath)
        {
            if (patch == null)
            {
                throw new ArgumentNullException(nameof(patch));
            }

            if (fromPath == null)
            {
                throw new ArgumentNullException(nameof(fromPath));
            }

            if (toPath == null)
            {
                throw new ArgumentNullException(nameof(toPath));
            }

            patch.AddOperation(PatchOperation.CreateMove(fromPath, toPath));

            return patch;
        }
    }
}
