/*
 * Bundles what a validation function receives: the validation context, all property values, the
 * property under validation and optional arguments. Only code in this assembly can construct it.
 * The property under validation may be null. When no BindingValidationResult has been assigned,
 * the getter returns a shared, frozen, empty instance, so readers never get null.
 */
using System;
using Domain.Core.Common;

namespace Domain.Core.ValidationSystem
{
    public sealed class FunctionParameter
    {
        private BindingValidationResult _bindingValidationResult;
        internal IValidationContext ValidationContext { get; }

        public PropertyInfoCollection PropertyValues { get; }

        public PropertyInfo PropertyToBeValidated { get; }

        public object[] Args { get; }

        internal BindingValidationResult BindingValidationResult
        {
            get => _bindingValidationResult ?? DefaultBindingValidationResult;
            set => _bindingValidationResult = value;
        }

        internal FunctionParameter(IValidationContext validationContext, PropertyInfoCollection propertyValues, PropertyInfo propertyToBeValidated, object[] args = null)
        {
            ValidationContext = validationContext ?? throw new ArgumentNullException(nameof(validationContext));
            PropertyValues = propertyValues ?? throw new ArgumentNullException(nameof(propertyValues));
            // Not checked, so it may be null. The extension methods that need it throw
            // ArgumentException in that case.
            PropertyToBeValidated = propertyToBeValidated;
            Args = args;
        }
        /// <summary>
        /// Shared by every FunctionParameter that has no result of its own, so all of them return
        /// the same object.
        /// </summary>
        private static readonly BindingValidationResult DefaultBindingValidationResult = new BindingValidationResult().AsFrozen();
    }
}
