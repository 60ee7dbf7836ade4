/*
 * Replaces the values of bound properties on property objects with binding values, getting the
 * bindings either from a binding service (for one object or for a set of object ids) or directly
 * from the caller. The public methods check their arguments and then hand off to private async
 * cores. For each binding, the target property's current value is read, and any BindingValue
 * already there is unwrapped to its fallback. The new binding value is then built from that
 * fallback and written back. The service-driven paths check the cancellation token before each
 * object and each binding, so a cancelled fill can leave some properties already replaced.
 */
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using static Bellero.Shared.Extensions.LinqExtensions;

namespace Domain.Core.Common
{
    internal static class ServiceHelper
    {
        /// <summary>
        /// Fetches the bindings for this object's UniqueId from the service and applies each one to
        /// the matching property.
        /// </summary>
        public static Task FillBindingValuesAsync(IBindingService bindingService, PropertyObject @object, CancellationToken cancellationToken = default)
        {
            if (bindingService is null)
                throw new ArgumentNullException(nameof(bindingService));

            if (@object is null)
                throw new ArgumentNullException(nameof(@object));

            // Because the checks run here, outside the async method, a null argument throws at the
            // call rather than surfacing later in the returned task.
            return FillBindingValuesCoreAsync(bindingService, @object, cancellationToken);
        }

        private static async Task FillBindingValuesCoreAsync(IBindingService bindingService, PropertyObject @object, CancellationToken cancellationToken)
        {
            var bindings = await bindingService.GetBindingsByObjectIdAsync(@object.UniqueId, cancellationToken).ConfigureAwait(false);
            FillBindingValuesCore(@object, bindings, cancellationToken);
        }

        public static Task FillBindingValuesAsync(IBindingService bindingService, ICollection<Guid> objectIds, Func<Guid, PropertyObject> modelLookup, CancellationToken cancellationToken = default)
        {
            if (bindingService is null)
                throw new ArgumentNullException(nameof(bindingService));

            if (objectIds is null)
                throw new ArgumentNullException(nameof(objectIds));

            if (modelLookup is null)
                throw new ArgumentNullException(nameof(modelLookup));

            return FillBindingValuesCoreAsync(bindingService, objectIds, modelLookup, cancellationToken);
        }

        /// <summary>
        /// A single service call fetches bindings for all ids, grouped by object id, and each group
        /// is then applied to the model that modelLookup returns for that id.
        /// </summary>
        private static async Task FillBindingValuesCoreAsync(IBindingService bindingService, ICollection<Guid> modelIds, Func<Guid, PropertyObject> modelLookup, CancellationToken cancellationToken)
        {
            var bindingsByObjectId = await bindingService.GetBindingsByObjectIdsAsync(modelIds, cancellationToken).ConfigureAwait(false);
            // A null or empty result means there is nothing to fill, so modelLookup is never
            // called.
            if (bindingsByObjectId is null || bindingsByObjectId.Count == 0)
                return;

            bindingsByObjectId.ForEach(bindings =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                var model = modelLookup(bindings.Key);
                // Ids that modelLookup cannot resolve are skipped silently instead of failing the
                // whole batch.
                if (model is null)
                    return;

                FillBindingValuesCore(model, bindings.Value, cancellationToken);
            });
        }

        /// <summary>
        /// Runs the same unwrap-and-replace step as the async paths, but synchronously and without
        /// a cancellation token.
        /// </summary>
        public static void FillBindingValues(PropertyObject @object, IEnumerable<Binding> bindings)
        {
            if (@object is null)
                throw new ArgumentNullException(nameof(@object));

            if (bindings is null)
                throw new ArgumentNullException(nameof(bindings));

            bindings.ForEach(b =>
            {
                var value = @object.GetValue(b.BindingTarget.PropertyFullName);
                // Unwrapping keeps repeated fills from stacking one binding value on another: a
                // property holding a BindingValue with fallback 5 and one holding a plain 5 both
                // pass 5 to ToBindingValue.
                var fallback = value is BindingValue bindingValue ? bindingValue.FallbackValue : value;
                var newValue = b.ToBindingValue(fallback);
                @object.SetValue(b.BindingTarget.PropertyFullName, newValue);
            });
        }

        /// <summary>
        /// Puts the binding values onto a model that is a property object; models of other kinds
        /// carry no bound properties and are left as they are.
        /// </summary>
        public static void ApplyBindings(this object model, IEnumerable<Binding> bindings)
        {
            if (model is PropertyObject propertyObject)
            {
                FillBindingValues(propertyObject, bindings);
            }
        }

        /// <summary>
        /// Shared by both async paths. It does no null checks of its own and throws
        /// OperationCanceledException between bindings once cancellation is requested.
        /// </summary>
        private static void FillBindingValuesCore(PropertyObject @object, IEnumerable<Binding> bindings, CancellationToken cancellationToken)
        {
            bindings.ForEach(b =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                var value = @object.GetValue(b.BindingTarget.PropertyFullName);
                var fallback = value is BindingValue bindingValue ? bindingValue.FallbackValue : value;
                var newValue = b.ToBindingValue(fallback);
                @object.SetValue(b.BindingTarget.PropertyFullName, newValue);
            });
        }
    }
}
