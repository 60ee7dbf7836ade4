/*
 * Resolves a dotted patch path on an object graph and carries out add, remove, replace and move by
 * handing work to an IPatcher chosen by type. Each public operation parses the path into segments.
 * Visit walks every segment but the last, picking a fresh IPatcher from the runtime type of each
 * intermediate object. The final segment then goes to the patcher of its parent. Move is made from
 * a read, a remove and an add over the same machinery.
 */
using System.Collections;
using System.Collections.Generic;
using Domain.Core.PropertySystem;

using static Bellero.Shared.Exceptions;

namespace Domain.Core.Common
{
    internal class Patcher
    {
        /// <summary>
        /// Patch uses the first entry when joining path segments.
        /// </summary>
        public static readonly string[] PathSeparator = new[] { "." };

        /// <summary>
        /// Switch arms are tested top to bottom, so an object that is both a PropertyObject and an
        /// IList gets the PropertyObject patcher; anything unmatched, null included, gets
        /// ObjectPatcher.
        /// </summary>
        private static IPatcher CreatePatcher(object target)
        {
            return target switch
            {
                PropertyObject => new PropertyObjectPatcher(),
                IStructProperty => new StructPropertyPatcher(),
                IListProperty => new ListPropertyPatcher(),
                IList => new ListPatcher(),
                _ => new ObjectPatcher(),
            };
        }

        /// <summary>
        /// Processes the apply operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="target">The target.</param>
        /// <exception cref="System.ArgumentNullException">operation</exception>
        /// <exception cref="ArgumentNullException">operation</exception>
        /// <exception cref="ArgumentNullException">target</exception>
        public void Add(PatchOperation operation, object target)
        {
            if (operation == null)
                throw ArgumentNull(nameof(operation));

            if (target == null)
                throw ArgumentNull(nameof(target));
            
            AddCore(operation.Path, operation.Value, target);
        }

        /// <summary>
        /// Removes the value.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="target">The target.</param>
        /// <exception cref="System.ArgumentNullException">operation</exception>
        /// <exception cref="ArgumentNullException">operation</exception>
        /// <exception cref="ArgumentNullException">target</exception>
        /// <exception cref="ArgumentNullException">target</exception>
        public void Remove(PatchOperation operation, object target)
        {
            if (operation == null)
                throw ArgumentNull(nameof(operation));

            if (target == null)
                throw ArgumentNull(nameof(target));
            
            // Calls the private static overload that takes a path string rather than an operation.
            Remove(operation.Path, target);
        }

        /// <summary>
        /// Replaces the specified target.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="target">The target.</param>
        /// <exception cref="System.ArgumentNullException">operation</exception>
        /// <exception cref="ArgumentNullException">operation</exception>
        /// <exception cref="ArgumentNullException">target</exception>
        /// <exception cref="ArgumentNullException">target</exception>
        public void Replace(PatchOperation operation, object target)
        {
            if (operation == null)
                throw ArgumentNull(nameof(operation));

            if (target == null)
                throw ArgumentNull(nameof(target));

            var segments = ParsePath(operation.Path);
            var sourceInstance = Visit(segments, target, out var patcher1);
            // The last segment names the member or position inside the parent returned by Visit.
            patcher1.Replace(sourceInstance, segments[segments.Length - 1], operation.Value);
        }

        /// <summary>
        /// Moves from target to target.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="target">The target.</param>
        /// <exception cref="System.ArgumentNullException">operation</exception>
        /// <exception cref="ArgumentNullException">operation</exception>
        /// <exception cref="ArgumentNullException">target</exception>
        /// <exception cref="ArgumentNullException">target</exception>
        public void Move(PatchOperation operation, object target)
        {
            if (operation == null)
                throw ArgumentNull(nameof(operation));

            if (target == null)
                throw ArgumentNull(nameof(target));

            // The value is read before removal, since after Remove the source location no longer
            // holds it.
            var value = GetValue(operation.From, target);
            Remove(operation.From, target);
            // The destination path is resolved only after removal, so its list position refers to
            // the shortened list; for [a,b,c,d], moving index 0 to index 2 applies index 2 to
            // [b,c,d].
            AddCore(operation.Path, value, target);
        }

        /// <summary>
        /// Shared by Add and Move; the value is passed on unchanged.
        /// </summary>
        private static void AddCore(string path, object value, object target)
        {
            var segments = ParsePath(path);
            var sourceInstance = Visit(segments, target, out var patcher1);
            patcher1.Add(sourceInstance, segments[segments.Length - 1], value);
        }

        private static object GetValue(string fromLocation, object target)
        {
            var segments = ParsePath(fromLocation);
            var sourceInstance = Visit(segments, target, out var patcher1);
            var obj = patcher1.Get(sourceInstance, segments[segments.Length - 1]);

            return obj;
        }

        private static void Remove(string path, object target)
        {
            var segments = ParsePath(path);
            var sourceInstance = Visit(segments, target, out var patcher1);
            patcher1.Remove(sourceInstance, segments[segments.Length - 1]);
        }

        private static string[] ParsePath(string path)
        {
            return path.SplitPropertyNames();
        }

        /// <summary>
        /// Returns the parent of the final segment. For "Child.Items.2" the loop reads Child from
        /// the source, then Items from Child, and returns the Items list with a patcher chosen for
        /// it, leaving "2" to the caller.
        /// </summary>
        private static object Visit(IList<string> pathSegments, object source, out IPatcher patcher)
        {
            // For a single-segment path the loop does not run, and the source itself is returned
            // with its own patcher.
            patcher = CreatePatcher(source);
            var instance = source;

            for (var i = 0; i < pathSegments.Count - 1; i++)
            {
                instance = patcher.Get(instance, pathSegments[i]);
                patcher = CreatePatcher(instance);
            }

            return instance;
        }
    }
}
