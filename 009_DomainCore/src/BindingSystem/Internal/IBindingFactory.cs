using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.ValidationSystem;

namespace Domain.Core.BindingSystem
{
    /// <summary>
    /// Turns binding info, entities and binding text into binding objects, and checks them against
    /// the given validation context.
    /// </summary>
    internal interface IBindingFactory
    {
        /// <summary>
        /// Converts binding info objects to Binding objects with validation.
        /// </summary>
        /// <param name="bindingInfoCollection">Binding info objects.</param>
        /// <param name="validationContext">Validation context.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A collection of bindings.</returns>
        IAsyncEnumerable<Binding> CreateBindingsAsync(
            ICollection<BindingInfo> bindingInfoCollection,
            IValidationContext validationContext,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Converts a binding entity to the Binding object.
        /// </summary>
        /// <param name="entity">Binding entity.</param>
        /// <returns>Binding object.</returns>
        Binding CreateBindingFromEntity(BindingEntity entity);

        /// <summary>
        /// Creates binding sources from a text that is a normalized BindingString.
        /// </summary>
        /// <param name="bindingText">A text containing BindingStrings.</param>
        /// <param name="bindingType">Binding type for deduction of the BindingString if needed.</param>
        /// <param name="screenId">Screen ID. The screen variable source will set to this screen.</param>
        /// <param name="validationContext">The validation context.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A collection of new BindingSource objects.</returns>
        Task<IList<BindingSource>> CreateBindingSourcesAsync(
            string bindingText,
            BindingType bindingType,
            Guid? screenId,
            IValidationContext validationContext,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Gets BindingSourceInfo information of the bindingText.
        /// </summary>
        /// <param name="bindingType">Binding type.</param>
        /// <param name="bindingText">Binding text.</param>
        /// <param name="screenId">Screen object ID.</param>
        /// <param name="ignoreBindingTypeValidation">Specifies whether to ignore the validation of binding type and source.</param>
        /// <param name="validationContext">The validation context.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>A collection of new BindingSourceInfo objects.</returns>
        IAsyncEnumerable<(BindingSourceInfo bindingSourceInfo, ObjectMetadata objMetaData)> ParseTextAndGetSourceInfo(
            BindingType bindingType,
            string bindingText,
            Guid? screenId,
            bool ignoreBindingTypeValidation,
            IValidationContext validationContext,
            CancellationToken cancellationToken);

        /// <summary>
        /// Determines whether the binding source does in the project.
        /// </summary>
        /// <param name="bindingText">A text that is a normalized BindingString in BindingText format.</param>
        /// <param name="bindingType">Binding type for deduction of the BindingString if needed.</param>
        /// <param name="validationContext">The validation context.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>True if the binding source does exist otherwise false.</returns>
        Task<bool> DoesBindingSourceExist(
            string bindingText,
            BindingType bindingType,
            IValidationContext validationContext,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// This batch overload needs a screen ID and returns each input text with its result, so
        /// the caller can match results to texts when the results come back in another order.
        /// </summary>
        IAsyncEnumerable<(string bindingText, BindingSourceInfo bindingSourceInfo, ObjectMetadata objMetaData)> ParseTextAndGetSourceInfo(
            BindingType bindingType,
            ISet<string> bindingTexts,
            Guid screenId,
            bool ignoreBindingTypeValidation,
            IValidationContext validationContext,
            CancellationToken cancellationToken);
    }
}
