using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// These members are not part of the public IBindingService and take a validation context from
    /// the caller.
    /// </summary>
    internal interface IBindingServiceInternal : IBindingService
    {
        /// <summary>
        /// Sets bindings from the BindingInfo collection.
        /// </summary>
        /// <param name="bindingInfos">Binding information collection.</param>
        /// <param name="validationContext">The validation context.</param>
        /// <param name="options">Binding options.</param>
        /// <param name="cancellationToken">The processing cancellation token.</param>
        /// <returns>A Task for Binding setting process with the result of old and new Binding objects.</returns>
        Task<BindingChangeResult> SetBindingsAsync(
            IList<BindingInfo> bindingInfos,
            IValidationContext validationContext,
            SetBindingOptions options = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Removes bindings from a target objet ID.
        /// </summary>
        /// <param name="removeBindingArgs">Arguments describing the bindings to remove.</param>
        /// <param name="validationContext">The validation context.</param>
        /// <param name="options">Binding options.</param>
        /// <param name="cancellationToken">The processing cancellation token.</param>
        /// <returns>A Task for Binding removing process.</returns>
        Task<BindingChangeResult> RemoveBindingsAsync(
            RemoveBindingArgs removeBindingArgs,
            IValidationContext validationContext,
            BindingOptions options = null,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates the bindings with property changes including name, ID and language text information.
        /// </summary>
        /// <param name="changes">The change information. [0] = oldDatas, [1] = newDatas, [2] = ChangedPropertyInfo collection.</param>
        /// <param name="validationContext">The validation context.</param>
        /// <returns>A Task for Binding update process.</returns>
        Task<BindingChangeResult> UpdateBindingsAsync(
            ChangeInfoCollection changes,
            IValidationContext validationContext);

        /// <summary>
        /// Gets all bindings that match the target type.
        /// </summary>
        /// <param name="targetObjectType">Target object type.</param>
        /// <param name="propertyFilter">Target property names to leave out, or with <paramref name="isExcludeProperties"/> false the only ones to take; null takes all.</param>
        /// <param name="isExcludeProperties">Whether <paramref name="propertyFilter"/> names the properties to leave out.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A Task for get bindings process.</returns>
        IAsyncEnumerable<Binding> GetBindingsByTargetTypeAsync(
            ObjectType targetObjectType,
            ICollection<string> propertyFilter,
            bool isExcludeProperties = true,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Updates the property status of bindings that were loaded from older data.
        /// </summary>
        Task UpdateBindingPropertyStatusForCompatibilityAsync(
            IList<Binding> bindings,
            IValidationContext validationContext);
    }
}
