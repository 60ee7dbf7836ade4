/*
 * Applies patch operations to a target that must be an IStructProperty, addressing values by path.
 * Add and Replace both set the value at the path, Remove resets it to its default, and Get reads
 * it. Every operation first rejects a null target, a null path or an empty path, then rejects any
 * target that is not an IStructProperty.
 */
using Bellero.Shared;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem
{
    internal class StructPropertyPatcher : IPatcher
    {
        private const string Message = "The target must be an IStructProperty.";

        public void Add(object target, string path, object value)
        {
            AddOrReplace(target, path, value);
        }

        public void Remove(object target, string path)
        {
            if (target == null)
            {
                throw Exceptions.ArgumentNull("target");
            }

            if (path == null)
            {
                throw Exceptions.ArgumentNull("path");
            }

            if (path.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty("path");
            }

            // Remove does not clear the value to null; it asks the target to reset that path to
            // its default.
            Replace(ValidateTarget(target), path, null, setToDefault: true);
        }

        public void Replace(object target, string path, object value)
        {
            AddOrReplace(target, path, value);
        }

        public object Get(object target, string path)
        {
            if (target == null)
            {
                throw Exceptions.ArgumentNull("target");
            }

            if (path == null)
            {
                throw Exceptions.ArgumentNull("path");
            }

            if (path.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty("path");
            }

            var validTarget = ValidateTarget(target);
            return validTarget.GetValue(path);
        }

        private static IStructProperty ValidateTarget(object target)
        {
            // Any non-IStructProperty target, including a boxed value of another type, fails here
            // with the shared message.
            if (!(target is IStructProperty validTarget))
            {
                throw Exceptions.ArgumentInvalid("target", Message);
            }

            return validTarget;
        }

        /// <summary>
        /// setToDefault chooses between ResetValue and SetValue; when it is true, value is ignored.
        /// </summary>
        private static void Replace(IStructProperty target, string path, object value, bool setToDefault)
        {
            if (setToDefault)
            {
                target.ResetValue(path);
            }
            else
            {
                target.SetValue(path, value);
            }
        }

        /// <summary>
        /// Add and Replace share this path, so adding to a path that already has a value overwrites
        /// it.
        /// </summary>
        private static void AddOrReplace(object target, string path, object value)
        {
            if (target == null)
            {
                throw Exceptions.ArgumentNull("target");
            }

            if (path == null)
            {
                throw Exceptions.ArgumentNull("path");
            }

            if (path.Length == 0)
            {
                throw Exceptions.ArgumentCannotBeEmpty("path");
            }

            Replace(ValidateTarget(target), path, value, setToDefault: false);
        }
    }
}
